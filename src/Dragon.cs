/*
 * Builds a segmented creature and makes it breathe fire. The head initialises itself, spawns seven
 * body segments and a tail from prefabs, and links them into a chain from head to tail. On each
 * logic update it toggles its flame particle emitters on a random timer. CreateBody and CreateTail
 * read gameController and _boundaryShape, so they run after base.Init.
 */
using UnityEngine;

public class Dragon : BaseChainStar
{
	[Header("Dragon - Linked Objects")]
	public ParticleSystem[] flames;

	[Header("Dragon - Prefabs")]
	public GameObject prefabBody;
	public GameObject prefabTail;

	private bool isFlameOn;
	private float nextFlameActionTime;

	public void Init(GameController controller, BoundaryShape shape, Transform parent, int formationId, Vector2 position,
		float velocityAngle, PathData pathData)
	{
		// Set before base.Init so the angle is already in place when the base initialisation runs.
		_rotationAngle = velocityAngle;

		base.Init(controller, shape, parent, formationId, position, velocityAngle, pathData, false, 1f, true);

		// Scales shrink from 1.1 for the segment behind the head down to 0.6; the tail reuses 0.6.
		DragonChild child1 = CreateBody(position, velocityAngle, 1.1f);
		DragonChild child2 = CreateBody(position, velocityAngle, 1f);
		DragonChild child3 = CreateBody(position, velocityAngle, 0.9f);
		DragonChild child4 = CreateBody(position, velocityAngle, 0.8f);
		DragonChild child5 = CreateBody(position, velocityAngle, 0.725f);
		DragonChild child6 = CreateBody(position, velocityAngle, 0.65f);
		DragonChild child7 = CreateBody(position, velocityAngle, 0.6f);
		DragonChild tail = CreateTail(position, velocityAngle, 0.6f);

		// Each segment gets its predecessor, its successor and a spacing value. Spacing narrows
		// from 0.45 behind the head to 0.22 before the tail, and the tail's null successor ends
		// the chain.
		child1.InitChild(this, child2, 0.45f);
		child2.InitChild(child1, child3, 0.38f);
		child3.InitChild(child2, child4, 0.34f);
		child4.InitChild(child3, child5, 0.325f);
		child5.InitChild(child4, child6, 0.285f);
		child6.InitChild(child5, child7, 0.25f);
		child7.InitChild(child6, tail, 0.22f);
		tail.InitChild(child7, null, 0.3f);

		child = child1;
		// Flames start off, so the first interval uses the long 3 to 5 second range before the
		// first burst.
		nextFlameActionTime = this.GetNextFlameActionTime(true);
		this.SetFlames(false);
	}

	private DragonChild CreateBody(Vector2 position, float angle, float scale)
	{
		GameObject instance = GameObject.Instantiate(prefabBody) as GameObject;
		DragonChild dragonChild = instance.GetComponent<DragonChild>();
		dragonChild.Init(gameController, _boundaryShape, _boundaryShape.othersContainer, _formationId, position,
			angle, scale);

		if (_isDebugMode)
			dragonChild.isDebugMode = true;

		instance.name = name + " - Body";

		return dragonChild;
	}

	private DragonChild CreateTail(Vector2 position, float angle, float scale)
	{
		GameObject instance = GameObject.Instantiate(prefabTail) as GameObject;
		DragonChild dragonChild = instance.GetComponent<DragonChild>();
		dragonChild.Init(gameController, _boundaryShape, _boundaryShape.othersContainer, _formationId, position, angle,
			scale);

		if (_isDebugMode)
			dragonChild.isDebugMode = true;

		instance.name = name + " - Tail";

		return dragonChild;
	}

	protected override void UpdateLogic(float delta)
	{
		base.UpdateLogic(delta);

		// SetFlames flips isFlameOn first, so the negation picks the next range: flames just
		// turned on stay on for 0.15 to 0.25 seconds, and flames just turned off wait 3 to 5
		// seconds.
		nextFlameActionTime -= delta;
		if (nextFlameActionTime <= 0f)
		{
			this.SetFlames(!isFlameOn);
			nextFlameActionTime = this.GetNextFlameActionTime(!isFlameOn);
		}
	}

	private void SetFlames(bool status)
	{
		foreach(ParticleSystem flame in flames)
		{
			// EmissionModule is a struct view onto the particle system, so setting enabled on the
			// local copy still affects the system.
			ParticleSystem.EmissionModule emissionModule = flame.emission;
			emissionModule.enabled = status;
		}
		isFlameOn = status;
	}

	private float GetNextFlameActionTime(bool forTurnOn)
	{
		return forTurnOn ? Random.Range(3f, 5f) : Random.Range(0.15f, 0.25f);
	}

	protected override void OnDetached()
	{
		base.OnDetached();

		// Only the head is deregistered from the controller here; segments are not touched.
		gameController.DetachObject(this);
	}
}
