// Stand-in for the EasyTouch plug-in (EasyTouch, Gesture, ECamera; global namespace). A working
// replacement: the EasyTouch component, once in the scene, reads the touches of the engine stand-in's
// Input (Input.SetTouches) in its Update and raises the gesture events the game subscribes to:
// - On_TouchStart when a finger comes down, On_TouchDown every later frame it stays down, On_TouchUp
//   when it lifts (phase Ended or Canceled, or its touch is no longer reported);
// - once the finger has moved from where it came down: On_DragStart / On_Drag / On_DragEnd when it came
//   down on an object (picked through the touch cameras), else On_SwipeStart / On_Swipe / On_SwipeEnd.
//   The start and each frame's move come in the frame the finger moves, the end when it lifts.
// A Gesture holds the finger's screen position, where it came down and the move since the last frame.
// Picking casts a ray from each touch camera (Camera.main when none is listed) through the point and
// takes the nearest enabled collider of an active object it meets: BoxCollider, MeshCollider (its
// triangles) or BoxCollider2D (its rectangle in the object's x-y plane).
using System.Collections.Generic;
using UnityEngine;

// A camera touches are picked through (EasyTouch.AddCamera makes one).
public class ECamera
{
    public Camera camera;
    public bool guiCamera;

    public ECamera(Camera cam, bool guiCam)
    {
        camera = cam;
        guiCamera = guiCam;
    }
}

public class Gesture
{
    // Screen position of the finger, in pixels.
    public Vector2 position;
    // Screen position where the finger came down.
    public Vector2 startPosition;
    // Move of the finger since the last frame, in pixels.
    public Vector2 deltaPosition;

    internal EasyTouch easyTouch;

    // The object under the finger now, or null.
    public GameObject GetCurrentPickedObject()
    {
        return easyTouch != null ? easyTouch.PickObject(position) : null;
    }
}

public class EasyTouch : MonoBehaviour
{
    #region Events

    public delegate void TouchStartHandler(Gesture gesture);
    public delegate void TouchDownHandler(Gesture gesture);
    public delegate void TouchUpHandler(Gesture gesture);
    public delegate void SwipeStartHandler(Gesture gesture);
    public delegate void SwipeHandler(Gesture gesture);
    public delegate void SwipeEndHandler(Gesture gesture);
    public delegate void DragStartHandler(Gesture gesture);
    public delegate void DragHandler(Gesture gesture);
    public delegate void DragEndHandler(Gesture gesture);

    public static event TouchStartHandler On_TouchStart;
    public static event TouchDownHandler On_TouchDown;
    public static event TouchUpHandler On_TouchUp;
    public static event SwipeStartHandler On_SwipeStart;
    public static event SwipeHandler On_Swipe;
    public static event SwipeEndHandler On_SwipeEnd;
    public static event DragStartHandler On_DragStart;
    public static event DragHandler On_Drag;
    public static event DragEndHandler On_DragEnd;

    #endregion

    // The cameras touches are picked through.
    public List<ECamera> touchCameras = new List<ECamera>();

    static EasyTouch _instance;

    // A finger being followed between frames.
    class Finger
    {
        public Vector2 startPosition;
        public Vector2 lastPosition;
        // Came down on an object: its moves are drags, not swipes.
        public bool onObject;
        public bool moving;
    }

    readonly Dictionary<int, Finger> _fingers = new Dictionary<int, Finger>();

    // Adds a camera to the touch cameras of the EasyTouch in the scene.
    public static void AddCamera(Camera cam, bool guiCam)
    {
        if (_instance != null)
            _instance.touchCameras.Add(new ECamera(cam, guiCam));
    }

    void Awake()
    {
        _instance = this;
    }

    void OnDestroy()
    {
        if (_instance == this)
            _instance = null;
    }

    #region Touches

    void Update()
    {
        Touch[] touches = Input.touches;
        HashSet<int> seen = new HashSet<int>();

        foreach (Touch touch in touches)
        {
            seen.Add(touch.fingerId);
            bool lifted = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
            Finger finger;
            if (!_fingers.TryGetValue(touch.fingerId, out finger))
            {
                // A finger already lifted before it was followed is not a touch.
                if (lifted)
                    continue;
                FingerStart(touch.fingerId, touch.position);
            }
            else if (lifted)
            {
                FingerEnd(touch.fingerId, finger, touch.position);
            }
            else
            {
                FingerHeld(finger, touch.position);
            }
        }

        // A finger whose touch is no longer reported has lifted where it was last seen.
        foreach (int fingerId in new List<int>(_fingers.Keys))
        {
            if (!seen.Contains(fingerId))
                FingerEnd(fingerId, _fingers[fingerId], _fingers[fingerId].lastPosition);
        }
    }

    void FingerStart(int fingerId, Vector2 position)
    {
        Finger finger = new Finger();
        finger.startPosition = finger.lastPosition = position;
        finger.onObject = PickObject(position) != null;
        _fingers[fingerId] = finger;

        TouchStartHandler handler = On_TouchStart;
        if (handler != null)
            handler(MakeGesture(finger, position));
    }

    void FingerHeld(Finger finger, Vector2 position)
    {
        Gesture gesture = MakeGesture(finger, position);
        TouchDownHandler handler = On_TouchDown;
        if (handler != null)
            handler(gesture);

        Move(finger, gesture);
        finger.lastPosition = position;
    }

    void FingerEnd(int fingerId, Finger finger, Vector2 position)
    {
        _fingers.Remove(fingerId);
        Gesture gesture = MakeGesture(finger, position);
        Move(finger, gesture);
        finger.lastPosition = position;

        if (finger.moving)
        {
            if (finger.onObject)
            {
                DragEndHandler handler = On_DragEnd;
                if (handler != null) handler(gesture);
            }
            else
            {
                SwipeEndHandler handler = On_SwipeEnd;
                if (handler != null) handler(gesture);
            }
        }

        TouchUpHandler upHandler = On_TouchUp;
        if (upHandler != null)
            upHandler(gesture);
    }

    // Raises the start of a drag or swipe on the finger's first move, then the move itself.
    void Move(Finger finger, Gesture gesture)
    {
        if (gesture.deltaPosition == Vector2.zero)
            return;

        if (finger.onObject)
        {
            if (!finger.moving)
            {
                finger.moving = true;
                DragStartHandler startHandler = On_DragStart;
                if (startHandler != null) startHandler(gesture);
            }
            DragHandler handler = On_Drag;
            if (handler != null) handler(gesture);
        }
        else
        {
            if (!finger.moving)
            {
                finger.moving = true;
                SwipeStartHandler startHandler = On_SwipeStart;
                if (startHandler != null) startHandler(gesture);
            }
            SwipeHandler handler = On_Swipe;
            if (handler != null) handler(gesture);
        }
    }

    Gesture MakeGesture(Finger finger, Vector2 position)
    {
        Gesture gesture = new Gesture();
        gesture.position = position;
        gesture.startPosition = finger.startPosition;
        gesture.deltaPosition = position - finger.lastPosition;
        gesture.easyTouch = this;
        return gesture;
    }

    #endregion

    #region Picking

    // The object whose collider is nearest along a ray from a touch camera through the screen point.
    internal GameObject PickObject(Vector2 screenPosition)
    {
        List<Camera> cameras = new List<Camera>();
        foreach (ECamera eCamera in touchCameras)
        {
            if (eCamera != null && eCamera.camera != null && eCamera.camera.isActiveAndEnabled)
                cameras.Add(eCamera.camera);
        }
        if (touchCameras.Count == 0 && Camera.main != null)
            cameras.Add(Camera.main);

        foreach (Camera cam in cameras)
        {
            Vector3 origin = cam.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, 0f));
            Vector3 direction = cam.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, 1f)) - origin;

            GameObject nearest = null;
            float nearestDistance = float.MaxValue;
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (go == null || !go.activeInHierarchy)
                    continue;
                float distance = HitDistance(go, origin, direction);
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearest = go;
                }
            }
            if (nearest != null)
                return nearest;
        }
        return null;
    }

    // Ray parameter of the nearest hit on the object's colliders (float.MaxValue when none).
    static float HitDistance(GameObject go, Vector3 worldOrigin, Vector3 worldDirection)
    {
        Transform t = go.transform;
        Vector3 scale = t.lossyScale;
        if (scale.x == 0f || scale.y == 0f || scale.z == 0f)
            return float.MaxValue;

        // The ray in the object's local space keeps the same parameter along it.
        Quaternion inverse = Quaternion.Inverse(t.rotation);
        Vector3 origin = Divide(inverse * (worldOrigin - t.position), scale);
        Vector3 direction = Divide(inverse * worldDirection, scale);

        float best = float.MaxValue;
        foreach (Collider collider in go.GetComponents<Collider>())
        {
            if (!collider.enabled)
                continue;
            float distance = float.MaxValue;
            BoxCollider box = collider as BoxCollider;
            MeshCollider meshCollider = collider as MeshCollider;
            if (box != null)
                distance = RayBox(origin, direction, box.center - box.size * 0.5f, box.center + box.size * 0.5f);
            else if (meshCollider != null && meshCollider.sharedMesh != null)
                distance = RayMesh(origin, direction, meshCollider.sharedMesh);
            if (distance < best)
                best = distance;
        }

        foreach (BoxCollider2D box2D in go.GetComponents<BoxCollider2D>())
        {
            // A 2D collider is a rectangle in the object's x-y plane, whatever the depth.
            if (!box2D.enabled || worldDirection.z == 0f)
                continue;
            float distance = (t.position.z - worldOrigin.z) / worldDirection.z;
            if (distance < 0f)
                continue;
            Vector3 local = Divide(inverse * (worldOrigin + worldDirection * distance - t.position), scale);
            if (Mathf.Abs(local.x) <= box2D.size.x * 0.5f && Mathf.Abs(local.y) <= box2D.size.y * 0.5f && distance < best)
                best = distance;
        }
        return best;
    }

    static Vector3 Divide(Vector3 v, Vector3 by)
    {
        return new Vector3(v.x / by.x, v.y / by.y, v.z / by.z);
    }

    // Slab test against an axis-aligned box; 0 when the ray starts inside.
    static float RayBox(Vector3 origin, Vector3 direction, Vector3 min, Vector3 max)
    {
        float tMin = 0f;
        float tMax = float.MaxValue;
        for (int axis = 0; axis < 3; axis++)
        {
            float o = axis == 0 ? origin.x : axis == 1 ? origin.y : origin.z;
            float d = axis == 0 ? direction.x : axis == 1 ? direction.y : direction.z;
            float lo = axis == 0 ? min.x : axis == 1 ? min.y : min.z;
            float hi = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
            if (d == 0f)
            {
                if (o < lo || o > hi)
                    return float.MaxValue;
                continue;
            }
            float t1 = (lo - o) / d;
            float t2 = (hi - o) / d;
            if (t1 > t2) { float swap = t1; t1 = t2; t2 = swap; }
            if (t1 > tMin) tMin = t1;
            if (t2 < tMax) tMax = t2;
            if (tMin > tMax)
                return float.MaxValue;
        }
        return tMin;
    }

    // Nearest hit on the mesh's triangles, either side facing.
    static float RayMesh(Vector3 origin, Vector3 direction, Mesh mesh)
    {
        Vector3[] vertices = mesh.vertices;
        int[] triangles = mesh.triangles;
        float best = float.MaxValue;
        for (int i = 0; i + 2 < triangles.Length; i += 3)
        {
            Vector3 a = vertices[triangles[i]];
            Vector3 edge1 = vertices[triangles[i + 1]] - a;
            Vector3 edge2 = vertices[triangles[i + 2]] - a;
            Vector3 p = Vector3.Cross(direction, edge2);
            float det = Vector3.Dot(edge1, p);
            if (Mathf.Abs(det) < 1e-12f)
                continue;
            Vector3 s = origin - a;
            float u = Vector3.Dot(s, p) / det;
            if (u < 0f || u > 1f)
                continue;
            Vector3 q = Vector3.Cross(s, edge1);
            float v = Vector3.Dot(direction, q) / det;
            if (v < 0f || u + v > 1f)
                continue;
            float distance = Vector3.Dot(edge2, q) / det;
            if (distance >= 0f && distance < best)
                best = distance;
        }
        return best;
    }

    #endregion
}
