/*
 * Plays named sound effects as one-shots on the AudioSource of the same object, looking clips up
 * in the inspector list. The enabled flag is read from DataManager in Awake and updated afterwards
 * by the sound-status event. The most recently awakened instance becomes Instance.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour {
	protected AudioSource source;

	[System.Serializable]
	public struct SoundItem {
		public string name;
		public AudioClip sound;
	}

	public SoundItem[] sounds;

	private static SoundManager _instance;
	public static SoundManager Instance {
		get {
			return _instance;
		}
	}

	protected bool isEnabled = true;

	void Awake () {
		_instance = this;

		source = GetComponent<AudioSource>();
		
		isEnabled = DataManager.Instance.isSoundEnabled;
	}

	public void Play(string name, float volume = 1) {
		if (!isEnabled)
			return;
		
		Play(GetSound(name), volume);
	}

	public void Play(AudioClip audio, float volume = 1) {
		if (!isEnabled || audio == null)
			return;
		
		source.PlayOneShot(audio, volume);
	}

	public void Play(AudioClip audio, float pitch, float volume) {
		if (!isEnabled || audio == null)
			return;
		source.PlayOneShot(audio, volume);
		// The pitch stays set on the shared source, so it also applies to every later Play call.
		source.pitch = pitch;
	}

	public AudioClip GetSound(string name) {
		// The first matching name wins; an unknown name gives null, which Play ignores.
		foreach (SoundItem soundItem in sounds) {
			if (soundItem.name == name) {
				return soundItem.sound;
			}
		}
		
		return null;
	}


	protected virtual void OnSoundStatusChanged(bool enabled) {
		isEnabled = enabled;
	}

	#region Event Listeners

	void OnEnable() {
		RegisterEvents();
	}

	void OnDisable() {
		UnregisterEvents();
	}

	void OnDestroy() {
		UnregisterEvents();
	}

	protected virtual void RegisterEvents() {
		EventManager.OnSoundStatusChanged += OnSoundStatusChanged;
	}

	protected virtual void UnregisterEvents() {
		EventManager.OnSoundStatusChanged -= OnSoundStatusChanged;
	}

	#endregion // Event Listeners
}
