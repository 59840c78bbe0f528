using UnityEngine;

/// <summary>
/// Plays the particle system on its object on unscaled time, stepping it by hand each frame, so
/// the particles move while the game is paused or slowed down.
/// </summary>
public class ParticleUnscaledUpdater : MonoBehaviour
{
	private ParticleSystem _particleSystem;
	private bool _isPlaying;

	/// <summary>
	/// Looked up on first use, since it may be asked for before this object has woken.
	/// </summary>
	public ParticleSystem particleSystem
	{
		get
		{
			if (_particleSystem == null)
			{
				_particleSystem = GetComponent<ParticleSystem>();
			}
			return _particleSystem;
		}
	}

	/// <summary>
	/// Restarts the system from its beginning.
	/// </summary>
	public void Play()
	{
		particleSystem.Simulate(0f, true, true);
		_isPlaying = true;
	}

	public void Stop()
	{
		_isPlaying = false;
		particleSystem.Stop();
	}

	private void Update()
	{
		if (_isPlaying)
		{
			particleSystem.Simulate(Time.unscaledDeltaTime, true, false);
		}
	}
}
