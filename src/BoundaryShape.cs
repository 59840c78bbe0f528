using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using iSlash;

/// <summary>
/// The sliceable shape of a formation. Built from LevelShapeData: its outline (shape space is the
/// object's own space, the level data's offsets from the shape position), the stars, obstacles,
/// iron edges, electric pods, flamethrowers and wind blades on it (children of othersContainer,
/// placed in shape space), and the area bookkeeping of its slices. It drifts with the formation,
/// plus its own speed and rotation, and leaves the game when kicked off or when it has passed
/// below the screen.
/// </summary>
public class BoundaryShape : DynamicShape
{
    /// <summary>
    /// Base name of the shape materials in AssetManager; a quality suffix ("-Mid", "-Low") follows.
    /// </summary>
    public static readonly string defaultShapeMaterialName = "Shape";

    #region Slice State
    [System.NonSerialized]
    public IntersectionPoint lastIntersection;
    [System.NonSerialized]
    public bool firstIntOccured;
    [System.NonSerialized]
    public float firstIntersectionTime;
    [System.NonSerialized]
    public bool firstPointOnShapeExtendFlag;
    [System.NonSerialized]
    public float sliceTime;

    [System.NonSerialized]
    public bool isDebugMode;
    #endregion

    #region Private Variables
    // Tilt of the board for a full accelerometer orientation (1 or -1), in degrees.
    private const float maxTiltAngle = 10f;
    private const ShapeColliderType removedShapeColliderType = ShapeColliderType.BoxCollider;

    private GameController _gameController;
    private int _formationId;
    private MeshCreatorSettings _meshSettings;
    private BoundaryShapeHistory history;

    private float _originalArea;
    private float _currentArea;
    private float _targetPercentToDiscard;

    private Vector2 _speed;
    private float _rotationSpeed;
    private float _rotationAngle;
    // Kicked off or passed below the screen: out of play, and left to the game controller's list.
    private bool _isDetached;

    private Transform _othersContainer;
    private Transform _fxContainer;

    private List<Star> _stars = new List<Star>();
    private List<Obstacle> _obstacles = new List<Obstacle>();
    private List<IronEdge> _ironEdges = new List<IronEdge>();
    private List<ElectricPod> _electricPods = new List<ElectricPod>();
    private List<Flamethrower> _flamethrowers = new List<Flamethrower>();
    private List<WindBlade> _windBlades = new List<WindBlade>();

    // Each shake gets a number; an older shake still running stops when a newer one starts.
    private int shakeNumber;
    #endregion

    #region Properties
    public int formationId { get { return _formationId; } }

    public MeshCreatorSettings meshSettings { get { return _meshSettings; } }

    public float originalArea { get { return _originalArea; } }
    public float currentArea { get { return _currentArea; } }

    /// <summary>
    /// Share of the original area still on the shape: 1 before any slice.
    /// </summary>
    public float areaPercentage { get { return _currentArea / _originalArea; } }

    /// <summary>
    /// At or below this share the shape is kicked off: the level's minimum share, or its minimum
    /// area as a share, whichever is larger.
    /// </summary>
    public float targetPercentToDiscard { get { return _targetPercentToDiscard; } }

    public float rotationAngle { get { return _rotationAngle; } }

    /// <summary>
    /// Depth of the front face in the shape's space.
    /// </summary>
    public float frontZ { get { return meshCreator.frontZ; } }

    public Vector3 position { get { return transform.position; } }

    public Transform othersContainer { get { return _othersContainer; } }
    public Transform fxContainer { get { return _fxContainer; } }

    public List<Star> stars { get { return _stars; } }
    public List<Obstacle> obstacles { get { return _obstacles; } }
    public List<IronEdge> ironEdges { get { return _ironEdges; } }
    public List<ElectricPod> electricPods { get { return _electricPods; } }
    public List<Flamethrower> flamethrowers { get { return _flamethrowers; } }
    public List<WindBlade> windBlades { get { return _windBlades; } }

    /// <summary>
    /// World bounds of the outline, from the back (z 0) to the front face.
    /// </summary>
    public Bounds bounds
    {
        get
        {
            Vector3 min = ShapeToWorldPoint(new Vector3(_shapePoints[0].x, _shapePoints[0].y, 0));
            Vector3 max = min;

            for (int i = 0; i < _shapePoints.Length; i++)
            {
                for (int k = 0; k < 2; k++)
                {
                    Vector3 point = ShapeToWorldPoint(new Vector3(_shapePoints[i].x, _shapePoints[i].y, k == 0 ? 0 : frontZ));
                    min = new Vector3(Mathf.Min(min.x, point.x), Mathf.Min(min.y, point.y), Mathf.Min(min.z, point.z));
                    max = new Vector3(Mathf.Max(max.x, point.x), Mathf.Max(max.y, point.y), Mathf.Max(max.z, point.z));
                }
            }

            return new Bounds((min + max) * 0.5f, max - min);
        }
    }
    #endregion

    #region Init
    /// <summary>
    /// Places the shape at the data's position (in its parent), builds its mesh with the current
    /// theme's settings and the shape materials for the current quality, then the objects on it.
    /// </summary>
    public BoundaryShape Init(GameController gameController, LevelShapeData shapeData, int formationId, Texture2D texture)
    {
        _gameController = gameController;
        _formationId = formationId;

        transform.localPosition = new Vector3(shapeData.position.x, shapeData.position.y, 0);
        transform.localRotation = Quaternion.identity;

        _speed = shapeData.speed;
        _rotationSpeed = shapeData.rotationSpeed;

        _othersContainer = CreateContainer("Others");
        _fxContainer = CreateContainer("Fx");

        // Outline
        List<LevelShapePointData> pointsData = shapeData.boundaryShape.points;
        ShapePoint[] points = new ShapePoint[pointsData.Count];
        for (int i = 0; i < points.Length; i++)
        {
            points[i] = new ShapePoint(pointsData[i].point.x, pointsData[i].point.y, pointsData[i].type, i, 0);
        }

        ThemeData themeData = ThemeManager.Instance.currentThemeData;
        _meshSettings = themeData.meshSettings;

        Material material = AssetManager.Instance.GetMaterial(defaultShapeMaterialName + RemovedShapeAlphaController.GetTextureSubFixForQuailtySettings());

        Init(points, new Material[] { material, material, material }, _meshSettings);

        if (themeData.disableShapeShadows)
        {
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        if (texture != null)
        {
            ChangeTexture(texture);
        }

        _originalArea = _currentArea = iSlash.Math.ShapeArea(_shapePoints);
        _targetPercentToDiscard = Mathf.Max(shapeData.minPercentageToDiscardShape,
                                            _originalArea > 0 ? shapeData.minAreaToDiscardShape / _originalArea : 0);

        history = new BoundaryShapeHistory(_shapePoints, meshCreator.TakeSnapShot());

        AddObjects(shapeData);

        return this;
    }

    Transform CreateContainer(string containerName)
    {
        Transform container = new GameObject(containerName).transform;
        container.gameObject.layer = gameObject.layer;
        container.parent = transform;
        container.localPosition = Vector3.zero;
        container.localRotation = Quaternion.identity;

        return container;
    }

    /// <summary>
    /// Iron edges come first, in point order, taking the level's iron edge settings in turn; the
    /// other objects then stand on them.
    /// </summary>
    void AddObjects(LevelShapeData shapeData)
    {
        List<LevelObjectActionSettings> ironEdgeSettings = shapeData.boundaryShape.ironEdgeSettings;
        int ironEdgeIndex = 0;
        for (int i = 0; i < _shapePoints.Length; i++)
        {
            if (_shapePoints[i].type != ShapePointType.Iron)
                continue;

            IronEdge ironEdge = Instantiate(AssetManager.Instance.GetGameObject("Iron Edge")).GetComponent<IronEdge>();
            ironEdge.Init(_gameController, this, _othersContainer, i);

            if (ironEdgeSettings != null && ironEdgeIndex < ironEdgeSettings.Count)
            {
                ironEdge.SetObstacleSettings(ironEdgeSettings[ironEdgeIndex]);
            }

            ironEdgeIndex++;
            _ironEdges.Add(ironEdge);
        }

        if (shapeData.stars != null)
        {
            foreach (LevelStarData starData in shapeData.stars)
            {
                Star star = AddStar(starData.type, starData.position, GetStarVelocityAngle(starData), starData.pathData, starData.changing, starData.scale);
                star.name = starData.name;
            }
        }

        if (shapeData.obstacles != null)
        {
            foreach (LevelObstacleData obstacleData in shapeData.obstacles)
            {
                AddObstacle(obstacleData, shapeData);
            }
        }

        if (shapeData.electricPods != null)
        {
            foreach (LevelElectricPodData podData in shapeData.electricPods)
            {
                ElectricPod pod = Instantiate(AssetManager.Instance.GetGameObject("Electric Pod")).GetComponent<ElectricPod>();
                pod.Init(podData.id, podData.color, _gameController, this, _othersContainer, _formationId, podData.position,
                         podData.pathData, podData.unbinded, podData.moving, GetPodVelocityAngle(podData), podData.waitShapesToDiscard);

                // A connectId of -1 or lower means the pod has no electric link.
                if (podData.connectId > -1)
                {
                    pod.SetElectricity(podData.connectId, podData.electricityOn, podData.electricityDelay,
                                        podData.electricityDurationOn, podData.electricityDurationOff);
                }

                pod.name = podData.name;
                _electricPods.Add(pod);
            }
        }

        if (shapeData.flamethrowers != null)
        {
            foreach (LevelFlamethrowerData flamethrowerData in shapeData.flamethrowers)
            {
                Flamethrower flamethrower = Instantiate(AssetManager.Instance.GetGameObject("Flamethrower")).GetComponent<Flamethrower>();
                flamethrower.Init(_gameController, this, _othersContainer, _formationId, flamethrowerData.position,
                                  flamethrowerData.size, flamethrowerData.angle, flamethrowerData.rotateType, flamethrowerData.pathData);
                flamethrower.SetFlame(flamethrowerData.flameOn, flamethrowerData.flameDelay,
                                      flamethrowerData.flameDurationOn, flamethrowerData.flameDurationOff);

                flamethrower.name = flamethrowerData.name;
                _flamethrowers.Add(flamethrower);
            }
        }

        if (shapeData.windBlades != null)
        {
            foreach (LevelWindBladeData windBladeData in shapeData.windBlades)
            {
                WindBlade windBlade = Instantiate(AssetManager.Instance.GetGameObject("Wind Blade")).GetComponent<WindBlade>();
                windBlade.Init(_gameController, this, _othersContainer, _formationId, windBladeData.position, windBladeData.length,
                               windBladeData.angle, windBladeData.bladeCount, windBladeData.rotateType, windBladeData.pathData);

                windBlade.name = windBladeData.name;
                _windBlades.Add(windBlade);
            }
        }
    }

    void AddObstacle(LevelObstacleData obstacleData, LevelShapeData shapeData)
    {
        float speed = -1f, rotationSpeed = -1f;
        if (obstacleData.type == Obstacle.ObstacleType.Iron)
        {
            speed = shapeData.ironObstacleSpeed;
            rotationSpeed = shapeData.ironObstacleRotationSpeed;
        }
        else if (obstacleData.type == Obstacle.ObstacleType.FlatIron)
        {
            speed = shapeData.flatIronObstacleSpeed;
            rotationSpeed = shapeData.flatIronObstacleRotationSpeed;
        }
        else if (obstacleData.type == Obstacle.ObstacleType.Wood)
        {
            speed = shapeData.woodObstacleSpeed;
            rotationSpeed = shapeData.woodObstacleRotationSpeed;
        }

        Obstacle obstacle = Instantiate(AssetManager.Instance.GetObstaclePrefab(obstacleData.type)).GetComponent<Obstacle>();
        obstacle.Init(_gameController, this, _othersContainer, _formationId, obstacleData.points.ToArray(), obstacleData.position,
                      obstacleData.angle, obstacleData.rotateType, obstacleData.pathData, speed, rotationSpeed, obstacleData.unbinded);

        if (obstacleData.actionSettings != null)
        {
            obstacle.SetObstacleSettings(obstacleData.actionSettings);
        }

        obstacle.name = obstacleData.name;
        _obstacles.Add(obstacle);
    }

    /// <summary>
    /// Random picks any angle, Range one from angleStart to angleStart + angle, otherwise the angle
    /// itself.
    /// </summary>
    float GetStarVelocityAngle(LevelStarData starData)
    {
        if (starData.angleType == Star.StarAngleType.Random)
            return Random.Range(0f, 360f);
        else if (starData.angleType == Star.StarAngleType.Range)
            return Random.Range(starData.angleStart, starData.angleStart + starData.angle);
        else
            return starData.angle;
    }

    float GetPodVelocityAngle(LevelElectricPodData podData)
    {
        if (podData.angleType == ElectricPod.ElectricPodAngleType.Random)
            return Random.Range(0f, 360f);
        else if (podData.angleType == ElectricPod.ElectricPodAngleType.Range)
            return Random.Range(podData.angleStart, podData.angleStart + podData.angle);
        else
            return podData.angle;
    }
    #endregion

    #region Update
    protected override void Update()
    {
        if (_gameController == null)
        {
            return;
        }

        // A detached shape goes once the game controller has let it go and it is out of sight.
        if (_isDetached)
        {
            if (!_gameController.boundaryShapes.Contains(this) && IsBelowScreen())
            {
                Destroy();
            }

            return;
        }

        // The same capped step as the objects that drift with the formation, so they stay together.
        float delta = Mathf.Min(Time.deltaTime, 0.05f);

        Vector3 velocity = _gameController.formationVelocity + (Vector3)_speed;
        transform.localPosition += velocity * delta;

        if (_rotationSpeed != 0)
        {
            _rotationAngle += _rotationSpeed * delta;
            transform.localRotation = Quaternion.Euler(0, 0, _rotationAngle);
        }

        if (isDebugMode)
        {
            int count = _shapePoints.Length;
            for (int i = 0; i < count; i++)
            {
                ShapePoint point1 = _shapePoints[i];
                ShapePoint point2 = _shapePoints[(i + 1) % count];
                Debug.DrawLine(ShapeToWorldPoint(new Vector3(point1.x, point1.y, frontZ)), ShapeToWorldPoint(new Vector3(point2.x, point2.y, frontZ)), Color.green);
            }
        }

        if (IsBelowScreen())
        {
            _isDetached = true;
            _gameController.MarkAsDetached(this);
        }
    }

    bool IsBelowScreen()
    {
        return bounds.max.y < -Device.orthoScreenHeight * 0.5f / Device.contentScale;
    }
    #endregion

    #region Coordinates
    public Vector3 ShapeToWorldPoint(Vector3 point)
    {
        return transform.TransformPoint(point);
    }

    public Vector2 WorldToShapePoint(Vector3 point)
    {
        return transform.InverseTransformPoint(point);
    }

    /// <summary>
    /// The shape point under a screen point, on the plane of the front face, as the perspective
    /// camera (looking along +z) sees it.
    /// </summary>
    public Vector2 ScreenToShapePoint(Vector2 screenPoint)
    {
        Camera camera = GameController.cameraPerspective;
        float depth = ShapeToWorldPoint(new Vector3(0, 0, frontZ)).z - camera.transform.position.z;

        return WorldToShapePoint(camera.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, depth)));
    }

    /// <summary>
    /// True once any part of the shape is below the given world height.
    /// </summary>
    public bool IsPassedPositionY(float y)
    {
        return bounds.min.y < y;
    }
    #endregion

    #region Slice
    /// <summary>
    /// A shape out of play, or a cut of no length, makes no new mesh.
    /// </summary>
    public bool MeshDoesAllowCut(Vector2 slicePoint1, Vector2 slicePoint2, bool isRemainingPart1, bool switchLeftRight)
    {
        return !_isDetached && slicePoint1 != slicePoint2;
    }

    /// <summary>
    /// Keeps remainingShapePoints as the shape and sends removedShapePoints off as a RemovedShape,
    /// pushed by force and torque from positionOffset. Both outlines come from GetSlices; the mesh
    /// is cut, the areas updated and both states recorded in the history.
    /// </summary>
    public RemovedShape CreateSlice(Vector2 slicePoint1, Vector2 slicePoint2, ref ShapePoint[] remainingShapePoints, ref ShapePoint[] removedShapePoints,
                                    bool usingFirstShape, Vector3 force, Vector3 torque, Vector3 positionOffset, Plane[] slicePlanes,
                                    bool firstShapeRemaining, bool firstShapeIsToTheRightOfCut)
    {
        _shapePoints = remainingShapePoints;
        _currentArea = iSlash.Math.ShapeArea(_shapePoints);

        CutShape(remainingShapePoints, removedShapePoints, slicePoint1, slicePoint2, usingFirstShape, firstShapeIsToTheRightOfCut);

        history.AddBoundaryShapeHistory(_shapePoints, meshCreator.TakeSnapShot());
        history.AddRemovedShapeHistory(removedShapePoints, slicePoint1, slicePoint2, firstShapeRemaining, firstShapeIsToTheRightOfCut);

        GameObject removedObject = new GameObject(name + " - Removed");
        RemovedShape removedShape = removedObject.AddComponent<RemovedShape>().Init(_gameController, removedShapePoints, this, _meshSettings, meshCreator, removedShapeColliderType);
        removedShape.AddCollider(removedShapeColliderType, removedShape.meshFilter.sharedMesh);

        removedShape.transform.Translate(positionOffset);
        removedShape.rigidbody.AddForce(force, ForceMode.Impulse);
        removedShape.rigidbody.AddTorque(torque, ForceMode.Impulse);

        return removedShape;
    }

    /// <summary>
    /// Sparks of the game's slash particles along the cut, thrown a little with the piece.
    /// </summary>
    public void ShowSlashParticles(Vector2 slicePoint1, Vector2 slicePoint2, Vector3 force, Vector3 positionOffset)
    {
        ParticleSystem particles = _gameController.slashParticles;
        if (particles == null)
        {
            return;
        }

        Vector3 worldPoint1 = ShapeToWorldPoint(new Vector3(slicePoint1.x, slicePoint1.y, frontZ)) + positionOffset;
        Vector3 worldPoint2 = ShapeToWorldPoint(new Vector3(slicePoint2.x, slicePoint2.y, frontZ)) + positionOffset;

        int count = Mathf.Max(5, (int)(Vector3.Distance(worldPoint1, worldPoint2) * 20f));
        for (int i = 0; i < count; i++)
        {
            var emitParams = new ParticleSystem.EmitParams();
            emitParams.position = Vector3.Lerp(worldPoint1, worldPoint2, (float)i / count);
            emitParams.velocity = force * Random.Range(0.05f, 0.15f);
            particles.Emit(emitParams, 1);
        }
    }
    #endregion

    #region Actions
    /// <summary>
    /// Sends the whole shape off with the objects still on it; it leaves the game controller's
    /// list after its current loop and is destroyed once it has fallen out of sight.
    /// </summary>
    public void Kick(Vector3 force, Vector3 torque)
    {
        if (_isDetached)
        {
            return;
        }

        _isDetached = true;

        _gameController.MarkAsDetached(this);

        Rigidbody rb = gameObject.AddComponent<Rigidbody>();
        rb.AddForce(force, ForceMode.Impulse);
        rb.AddTorque(torque, ForceMode.Impulse);
    }

    /// <summary>
    /// Shakes the board (mesh and objects, not the shape's place) for time seconds: full magnitude
    /// for maxMagnitudeTime, then fading out. With shakeAll the game shakes every shape and the
    /// background instead.
    /// </summary>
    public void Shake(float magnitude, float time, float maxMagnitudeTime = 0f, bool shakeAll = false, bool useUnscaledTime = false)
    {
        if (shakeAll)
        {
            _gameController.ShakeAllShapes(magnitude, time, maxMagnitudeTime, useUnscaledTime);
            return;
        }

        StartCoroutine(ShakeAnimation(++shakeNumber, magnitude, time, maxMagnitudeTime, useUnscaledTime));
    }

    IEnumerator ShakeAnimation(int number, float magnitude, float time, float maxMagnitudeTime, bool useUnscaledTime)
    {
        float elapsed = 0;
        while (elapsed < time)
        {
            if (number != shakeNumber)
            {
                yield break;
            }

            float strength = elapsed <= maxMagnitudeTime ? magnitude :
                             magnitude * (1f - (elapsed - maxMagnitudeTime) / (time - maxMagnitudeTime));

            SetBoardOffset(new Vector3(Random.Range(-strength, strength), Random.Range(-strength, strength), 0));

            yield return null;

            elapsed += useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        }

        SetBoardOffset(Vector3.zero);
    }

    void SetBoardOffset(Vector3 offset)
    {
        Vector3 meshPosition = shape.transform.localPosition;
        shape.transform.localPosition = new Vector3(offset.x, offset.y, meshPosition.z);
        _othersContainer.localPosition = offset;
        _fxContainer.localPosition = offset;
    }

    /// <summary>
    /// Tilts the board with the device: orientation -1..1 turns the mesh up to maxTiltAngle about
    /// the vertical axis.
    /// </summary>
    public void Rotate(float orientation)
    {
        shape.transform.localRotation = Quaternion.Euler(0, orientation * maxTiltAngle, 0);
    }

    /// <summary>
    /// Puts the texture on the front face.
    /// </summary>
    public void ChangeTexture(Texture2D texture)
    {
        int index = meshCreator.materialTypes.IndexOf(MeshCreator.MCMaterialType.Top);
        if (index < 0)
        {
            return;
        }

        Material[] materials = meshRenderer.materials;
        materials[index].mainTexture = texture;
        meshRenderer.materials = materials;
    }

    public void Destroy()
    {
        Destroy(gameObject);
    }
    #endregion

    #region Objects
    /// <summary>
    /// A star of the type on this shape at a shape point, moving at velocityAngle.
    /// </summary>
    public Star AddStar(Star.StarType type, Vector2 position, float velocityAngle, PathData pathData, bool changing, float scale = 1f)
    {
        Star star = Instantiate(AssetManager.Instance.GetStarPrefab(type)).GetComponent<Star>();
        star.Init(_gameController, this, _othersContainer, _formationId, position, velocityAngle, pathData, changing, scale);

        _stars.Add(star);

        return star;
    }

    public void RemoveStar(Star star)
    {
        _stars.Remove(star);
        star.Destroy();
    }

    public void DetachObject(Star star)
    {
        _stars.Remove(star);
    }

    /// <summary>
    /// Obstacles and iron edges.
    /// </summary>
    public void DetachObject(BaseObstacle obstacle)
    {
        if (obstacle is IronEdge)
        {
            _ironEdges.Remove((IronEdge)obstacle);
        }
        else if (obstacle is Obstacle)
        {
            _obstacles.Remove((Obstacle)obstacle);
        }
    }

    public void DetachObject(ElectricPod electricPod)
    {
        _electricPods.Remove(electricPod);
    }

    public void DetachObject(Flamethrower flamethrower)
    {
        _flamethrowers.Remove(flamethrower);
    }

    public void DetachObject(WindBlade windBlade)
    {
        _windBlades.Remove(windBlade);
    }

    /// <summary>
    /// A decal leaving the shape drops its link to it.
    /// </summary>
    public void DetachObject(Decal decal)
    {
        decal.boundaryShape = null;
    }
    #endregion
}
