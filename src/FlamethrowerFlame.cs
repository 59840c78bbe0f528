using UnityEngine;
using iSlash;
using Vectrosity;
using System;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class FlamethrowerFlame : MonoBehaviour {
	private Flamethrower flamethrower;
	private ParticleSystem ps;
	private FlameStatus status = FlameStatus.Stopped;
	private float startAnimTime;
	private float size = 1.5f;
	private int emitCount = 60;
	private float emitCarry;
	private float speed = 3.0f;
	private bool _isFlameOn;
	private Vector2[] oHitPoints;
	private Vector2[] _hitPoints;

	private enum FlameStatus {
		WillStart,
		Started,
		WillStop,
		Stopped
	}

	private bool isThrowerRotating;
	private Vector2 throwerPosition;
	private float throwerRotationAngle;

	private const float particleImageSizeHitRatio = 0.75f;
	private const float totalStartAnimTime = 1.0f;

	public bool isFlameOn {
		get {
			return _isFlameOn;
		}
	}

	public Vector2[] hitPoints {
		get {
			return _hitPoints;
		}
	}

	void Awake () {
		ps = GetComponent<ParticleSystem>();
	}

	public void Init (Flamethrower aFlamethrower, float aSize) {
		flamethrower = aFlamethrower;
		size = aSize;
		emitCount = (Mathf.Max(1, (int)size) * 60);

		isThrowerRotating = flamethrower.isRotating;

		// Add hit zones - Start
		oHitPoints = new Vector2[5];
		if (!isThrowerRotating) {
			oHitPoints[0] = new Vector2(0.0f, -0.15f);
			oHitPoints[1] = new Vector2(size, -0.15f);
			oHitPoints[2] = new Vector2(size, 0.15f);
			oHitPoints[3] = new Vector2(0.0f, 0.15f);
			oHitPoints[4] = new Vector2(0.0f, -0.15f);
		} else {
			float timeToMaxSize = 45f / flamethrower.rotationSpeed;
			float tempSize = speed * timeToMaxSize;
			oHitPoints[0] = new Vector2(0.0f, -0.05f);
			oHitPoints[1] = new Vector2(tempSize, -0.05f);
			oHitPoints[2] = new Vector2(tempSize, size);
			oHitPoints[3] = new Vector2(0.0f, size);
			oHitPoints[4] = new Vector2(0.0f, -0.05f);
		}
		
		_hitPoints = new Vector2[5];
		// No pose is cached yet, so UpdateHitPoints computes them even for a thrower at the
		// origin with no rotation.
		throwerRotationAngle = float.NaN;
		UpdateHitPoints();
		// Add hit zones - End
	}
	
	void Update () {
		float deltaTime = Time.deltaTime;

		if (status == FlameStatus.WillStart) {
			// The fraction of a particle left over carries to the next frame, so fast frames
			// still emit.
			emitCarry += 120 * deltaTime;
			EmitFlame((int)emitCarry, 0.1f, 0.2f, 1.0f);
			emitCarry %= 1f;

			startAnimTime += deltaTime;
			if (startAnimTime >= totalStartAnimTime) {
				StartFlame();
			}
		} else if (status == FlameStatus.Started) {
			emitCarry += emitCount * deltaTime;
			EmitFlame((int)emitCarry, 0.4f, size * 0.28f, speed);
			emitCarry %= 1f;
		} else if (status == FlameStatus.WillStop) {
			if (ps.particleCount <= 0) {
				StopFlame();
			}
		}
	}

	private void EmitFlame (int count, float size, float lifetime, float speed) {
		Vector3 localPosition = transform.localPosition;
		
		for (int i = 0; i < count; i ++) {
			ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
			emitParams.startColor = Color.white;
			emitParams.position = localPosition;
			emitParams.rotation = UnityEngine.Random.Range(0.0f, 360.0f);
			emitParams.startSize = UnityEngine.Random.Range(size * 0.85f, size * 1.15f);
			float startLifetime = UnityEngine.Random.Range(lifetime * 0.75f, lifetime * 1.25f);
			emitParams.startLifetime = startLifetime;
			emitParams.velocity = new Vector3(speed, 0.0f, 0.0f);
			ps.Emit(emitParams, 1);
		}
	}

	public void Play (bool withStartAnimation = true) {
		if (status == FlameStatus.Started || status == FlameStatus.WillStart) {
			return;
		}

		if (withStartAnimation) {
			status = FlameStatus.WillStart;
			startAnimTime = 0;
		} else {
			StartFlame();
		}
	}

	private void StartFlame () {
		_isFlameOn = true;
		status = FlameStatus.Started;
	}

	public void Stop () {
		if (status == FlameStatus.Stopped || status == FlameStatus.WillStop) {
			return;
		}

		status = FlameStatus.WillStop;
	}
	
	private void StopFlame () {
		_isFlameOn = false;
		status = FlameStatus.Stopped;
	}

	public bool CollideWithSegment (Vector2 point1, Vector2 point2, out Vector3 worldCollidePoint) {
		if (_isFlameOn && CollideWithHitPoints(point1, point2)) {
			ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ps.particleCount];
			int count = ps.GetParticles(particles);

			if (count > 0) {
				if (flamethrower.boundaryShape != null) {
					point1 = flamethrower.boundaryShape.ShapeToWorldPoint(point1);
					point2 = flamethrower.boundaryShape.ShapeToWorldPoint(point2);
				}
				
				for (int i = 0; i < count; i ++) {
					ParticleSystem.Particle particle = particles[i];
					
					// particleElapsedTimeRatio
					float particleElapsedTimeRatio = 1.0f - particle.remainingLifetime / particle.startLifetime;
					// scaleRatio
					float scaleRatio = (particleElapsedTimeRatio < 0.3f ? particleElapsedTimeRatio / 0.3f : 1.0f - (particleElapsedTimeRatio - 0.3f) / 0.7f);

					float particleSize = particle.GetCurrentSize(ps) * scaleRatio * particleImageSizeHitRatio;
					Vector3 worldParticlePosition = transform.localToWorldMatrix.MultiplyPoint(particle.position);
					if (particleElapsedTimeRatio >= 0.75f) {
						continue;
					}

					if (iSlash.Math.CircleCollidesSegment(worldParticlePosition, particleSize, point1, point2)) {
						worldCollidePoint = worldParticlePosition;
						return true;
					}
				}
			}
		}

		worldCollidePoint = Vector3.zero;
		return false;
	}

	public bool CollideWithHitPoints (Vector2 point1, Vector2 point2) {
		// Make segment real
		UpdateHitPoints();

		// Check hit points
		int hitPointCount = _hitPoints.Length;
		for (int i = 0; i < hitPointCount; i ++) {
			Vector2 mPoint1 = _hitPoints[i];
			Vector2 mPoint2 = _hitPoints[(i + 1) % hitPointCount];

			Vector2 intersection;
			if (iSlash.Math.SegmentsIntersection(point1, point2, mPoint1, mPoint2, out intersection)) {
				return true;
			}
		}

		return false;
	}
	
	public void UpdateHitPoints () {
		Vector3 currentThrowerPosition = flamethrower.position;
		float currentThrowerRotationAngle = flamethrower.rotationAngle;
		if (currentThrowerPosition.x == throwerPosition.x && currentThrowerPosition.y == throwerPosition.y && currentThrowerRotationAngle == throwerRotationAngle) {
			return;
		} else {
			throwerPosition = currentThrowerPosition;
			throwerRotationAngle = currentThrowerRotationAngle;
		}
		
		_hitPoints[0] = (RotatePoint(oHitPoints[0], throwerRotationAngle) + throwerPosition);
		_hitPoints[1] = (RotatePoint(oHitPoints[1], throwerRotationAngle) + throwerPosition);
		_hitPoints[2] = (RotatePoint(oHitPoints[2], throwerRotationAngle) + throwerPosition);
		_hitPoints[3] = (RotatePoint(oHitPoints[3], throwerRotationAngle) + throwerPosition);
		_hitPoints[4] = (RotatePoint(oHitPoints[4], throwerRotationAngle) + throwerPosition);
	}
	
	private Vector2 RotatePoint (Vector2 point, float angle) {
		float radianAngle = -angle * Mathf.Deg2Rad;
		float angleCos = Mathf.Cos(radianAngle);
		float angleSin = Mathf.Sin(radianAngle);
		
		return new Vector2(point.x * angleCos + point.y * angleSin, -point.x * angleSin + point.y * angleCos);
	}
	
	public bool isDebugMode {
		set {
			if (value) {
				Vector3[] points = new Vector3[oHitPoints.Length];
				for (int i = 0; i < points.Length; i ++) {
					points[i] = oHitPoints[i];
				}
				
				VectorLine line = new VectorLine("HitBound", points, Color.red, null, 1f, LineType.Continuous);
				line.vectorObject.transform.parent = transform;
				line.vectorObject.transform.localPosition = Vector3.zero;
				line.layer = gameObject.layer;
				line.Draw3DAuto();
			}
		}
	}
}
