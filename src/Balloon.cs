/*
 * Shows a balloon that shape outlines can pop, and brings it back afterwards. Each Update checks,
 * at most 20 times a second, whether any of the game controller's boundary shapes has an edge
 * touching a fixed hit circle, and reports the first hit to the controller. Pop then hides the
 * sprite, starts the puncture animation and sets a flag that stops the checks until Inflate tweens
 * the balloon back. Init must run first, because it supplies the controller and places the hit
 * circle in world space.
 */
using Holoville.HOTween;
using UnityEngine;
using Vectrosity;
using iSlash;

public class Balloon : MonoBehaviour
{
    GameController	    _gameController;
    Vector3			    _originalPosition;
    float			    _scale;
    bool			    _isPunctured;

    // references
    [Header("Linked Objects")]
    public SpriteRenderer               rendererBalloon;
    public SpriteRenderer               rendererBalloonBg;
    public BalloonPunctureAnimation     punctureAnimation;

	[Header("Sounds")]
	public AudioClip					balloonAppearSound;
	public AudioClip					balloonReturnSound;

    /// <summary>
    /// Hit circle radius and centre. Init adds the spawn position to the centre, and Pan keeps it
    /// moving with the balloon.
    /// </summary>
    float                               hitRadius = 4f;
    Vector2                             hitCenter = new Vector2(0f, -3.4f);
    float                               collideIterationTime;

    void Awake() {
		gameObject.SetActive(false);
	}

	public void Init(GameController gameController, Vector3 position) {
		_gameController = gameController;
		_originalPosition = transform.position = position;

        // Turns the local offset into a world position. With a spawn at (2, 1), the centre becomes
        // (2, -2.4).
        hitCenter.x += position.x;
        hitCenter.y += position.y;

		// The scale only ever grows, never shrinks. A contentScale of 0.5 gives a scale of 2,
		// while 1.5 gives 1.
		_scale = Device.contentScale < 1f ? 1f / Device.contentScale : 1f;
		transform.localScale = new Vector3(_scale, _scale, 1f);

		// Awake left the object inactive, so OnEnable, and with it the theme subscription, first
		// runs here.
		gameObject.SetActive(true);

		punctureAnimation.Init(this);

        // If the theme is not ready yet, OnThemeAssetsReady applies the sprites once its assets
        // arrive.
        if (ThemeManager.Instance.isCurrentThemeReady) {
            ApplyThemeSettings();
        }
	}

    void Update() {
        if (!_isPunctured) {
            // limit to 20fps
            collideIterationTime += Time.deltaTime;
            // The threshold is 0.05 s. The timer resets to zero instead of carrying over the
            // excess, so checks can fall slightly below 20 per second.
            if (collideIterationTime > 1f / 20f) {
				collideIterationTime = 0f;
                BoundaryShape collidedShape = null;
                Vector2 point = Vector2.zero;
				// Only the first colliding shape in list order is reported on each check.
				foreach (var boundaryShape in _gameController.boundaryShapes) {
					if (IsShapeCollided(boundaryShape, out point)) {
                        collidedShape = boundaryShape;
                        break;
					}
				}

				if (collidedShape != null) {
					_gameController.OnShapeCollidedBalloon(collidedShape, point);
				}
			}
		}
	}

    /// <summary>
    /// Walks every edge of the closed outline. The hit centre is moved into shape space for the
    /// test, and the hit point is moved back to world space.
    /// </summary>
    bool IsShapeCollided(BoundaryShape boundaryShape, out Vector2 intersectionPoint) {
        intersectionPoint = Vector2.zero;

        if (boundaryShape == null) {
            return false;
        }

		ShapePoint[] shapePoints = boundaryShape.shapePoints;
        if (shapePoints == null) {
            return false;
        }

        bool collided = false;

		int shapePointCount = shapePoints.Length;
        for (int i = 0; i < shapePointCount; i++) {
			Vector2 p1 = shapePoints[i].ToVector2();
			// The modulo joins the last point back to the first. An empty array skips the loop and
			// returns false.
			Vector2 p2 = shapePoints[(i + 1) % shapePointCount].ToVector2();

            collided = Math.CircleCollidesSegment(boundaryShape.WorldToShapePoint(hitCenter), hitRadius, p1, p2, out intersectionPoint);
            if (collided) {
                intersectionPoint = boundaryShape.ShapeToWorldPoint(intersectionPoint);
                break;
			}
        }

		return collided;
    }

    /// <summary>
    /// Draws the hit circle as a 64-point outline. The radius uses the mean of the x and y scale,
    /// so a scale of 2 draws radius 8.
    /// </summary>
    void DrawHitBox() {
		Material mat = AssetManager.Instance.GetMaterial("DebugLine");
        VectorLine line = new VectorLine("_debug", new Vector3[64], Color.green, mat, Screen.width / 450f, LineType.Continuous);

        Transform t = line.vectorObject.transform;
        t.parent = this.transform;
        t.position = hitCenter;

		Vector3 localScale = this.transform.localScale;
        line.MakeCircle(Vector3.zero, hitRadius * ((localScale.x + localScale.y) * 0.5f));
		line.Draw3DAuto();
    }

	public void Pop(Vector2 collidePoint) {
		// Setting the flag first stops Update from reporting more collisions during the puncture.
		_isPunctured = true;

        _gameController.cameraFade.FadeFrom(0.6f, 0.1f);
		punctureAnimation.PlayAnimation(collidePoint);

		rendererBalloon.gameObject.SetActive(false);

		_gameController.ShakeAllShapes(0.15f, 0.6f, 0f, true);

		SoundManager.Instance.Play("Balloon Pop", 1f);
	}

	public void OnPunctureAnimDidFinish() {
		_gameController.OnBalloonPunctureAnimDidFinish();
	}

	/// <summary>
	/// Does nothing unless the balloon is punctured. Otherwise, after the delay the balloon grows
	/// from zero to 1.25, drops to 0.9, then settles at 1, taking 0.55 s after the delay.
	/// </summary>
	public void Inflate(float delay) {
        if (!_isPunctured) {
            return;
        }

		_isPunctured = false;

		rendererBalloon.gameObject.SetActive(true);
		rendererBalloon.transform.localScale = new Vector3(0f, 0f, 1f);

        Tweener t1 = HOTween.To(rendererBalloon.transform, 0.25f, new TweenParms().Prop("localScale", new Vector3(1.25f, 1.25f, 1f)));
        Tweener t2 = HOTween.To(rendererBalloon.transform, 0.15f, new TweenParms().Prop("localScale", new Vector3(0.9f, 0.9f, 1f)));
        Tweener t3 = HOTween.To(rendererBalloon.transform, 0.15f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)));
        var seq = new Holoville.HOTween.Sequence();
        seq.AppendInterval(delay);
        seq.Append(t1);
        seq.Append(t2);
        seq.Append(t3);
        seq.Play();

		punctureAnimation.Reset();

		SoundManager.Instance.Play(balloonReturnSound, 1f);
    }

    public void Pan(float ratio) {
        // Only x follows the pan, and the hit centre moves with it. A ratio of 0.5 puts it at
        // minus half of MAX_PAN_POSITION.
        hitCenter.x += -GameBackground.MAX_PAN_POSITION * ratio - _originalPosition.x;
        _originalPosition.x = -GameBackground.MAX_PAN_POSITION * ratio;
		this.transform.position = _originalPosition;
    }

	public void ShowUpFromBottom() {
        Show();
		
		Vector3 defPos = rendererBalloon.transform.localPosition;
        defPos.y -= 1f;

		// From tweens move from the given values back to the current pose. The balloon starts 1
		// unit lower and tilted -10 degrees, then springs into place.
		HOTween.From(rendererBalloon.transform, 1f, new TweenParms().Prop("localPosition", defPos).Ease(EaseType.EaseOutBack));
		HOTween.From(rendererBalloon.transform, 1f, new TweenParms().Prop("rotation", Quaternion.Euler(0f, 0f, -10f)).Ease(EaseType.EaseOutBack));
        SoundManager.Instance.Play(balloonAppearSound, 1f);
	}

    public void Show() {
		rendererBalloon.gameObject.SetActive(true);
    }

    public void Hide() {
		rendererBalloon.gameObject.SetActive(false);
    }

    /// <summary>
    /// Swaps both sprites and the particle colour to the current theme.
    /// </summary>
    void ApplyThemeSettings() {
        ThemeData themeData = ThemeManager.Instance.currentThemeData;

        rendererBalloon.sprite = (Sprite)themeData.GameAsset("balloon_sprite");
        rendererBalloonBg.sprite = (Sprite)themeData.GameAsset("balloon_bg_sprite");

        punctureAnimation.SetParticleColor(themeData.gameBalloonColor);
    }

    void OnThemeAssetsReady(string themeId) {
        ApplyThemeSettings();
    }

    void OnEnable() {
        EventManager.OnThemeAssetsReady += OnThemeAssetsReady;
    }

    /// <summary>
    /// OnDisable and OnDestroy both unsubscribe. Removing a handler that is not attached leaves a
    /// C# event unchanged.
    /// </summary>
    void OnDisable() {
        UnregisterEvents();
    }

    void OnDestroy() {
        UnregisterEvents();
    }

    void UnregisterEvents() {
        EventManager.OnThemeAssetsReady -= OnThemeAssetsReady;
    }
}
