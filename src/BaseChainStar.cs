using UnityEngine;

/// <summary>
/// A star that can lead or follow in a chain: the head moves as a star does, and each linked
/// segment keeps its spacing behind the one ahead of it, turned to face it. Detaching a segment
/// detaches the rest of the chain behind it.
/// </summary>
public class BaseChainStar : Star
{
	// The segment behind this one, null for the tail
	protected BaseChainStar child;

	// The segment ahead of this one, null for the head
	private BaseChainStar _leader;
	private float _spacing;

	public void InitChild(BaseChainStar leader, BaseChainStar follower, float spacing)
	{
		_leader = leader;
		child = follower;
		_spacing = spacing;
	}

	protected override void UpdateLogic(float delta)
	{
		if (_leader == null)
		{
			base.UpdateLogic(delta);
			return;
		}

		if (!_isMoving)
			return;

		Vector3 leaderPosition = _leader.position;
		Vector2 toLeader = leaderPosition - _position;
		if (toLeader.sqrMagnitude > _spacing * _spacing)
		{
			Vector2 direction = toLeader.normalized;
			_position.x = leaderPosition.x - direction.x * _spacing;
			_position.y = leaderPosition.y - direction.y * _spacing;
		}

		if (toLeader.sqrMagnitude > 0f)
		{
			_rotationAngle = Mathf.Atan2(toLeader.y, toLeader.x) * Mathf.Rad2Deg;
			_rotation = Quaternion.Euler(0, 0, _rotationAngle);
		}
	}

	protected override void OnDetached()
	{
		base.OnDetached();

		if (child != null)
		{
			child.Detach();
		}
	}
}
