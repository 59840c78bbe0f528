/*
 * Plays one-shot game clips through the base SoundManager's Play and runs one looping, quiet
 * electricity sound shared by all active electric pods. Pods join and leave a list through
 * OnPodElectricityStart and OnPodElectricityStop. Each frame, Update starts the loop if sound is
 * enabled, the game is not paused and any listed pod is at or below half of
 * Device.orthoScreenHeight. EnablePodElectricitySound creates the AudioSource, so it must run
 * before any pod registers, because Update and OnPodElectricityStop use that source whenever the
 * list has entries. Pause, resume and start events from EventManager pause or restart the loop.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameSoundManager : SoundManager
{
    private AudioSource _podElectricitySource;
    /// <summary>
    /// Time.time when the iron-collide clip last played, used by PlayIronCollide to drop repeats.
    /// </summary>
    private float _lastIronCollideTime;

    [Header("Slash")]
    public AudioClip[] slashSounds;
    public AudioClip slashWrong;
    public AudioClip slashMiss;
    public AudioClip ironCollide;

    [Header("Others")]
    public AudioClip podElectricity;
    public AudioClip stageClearSwoosh;

    private List<ElectricPod> _workingPods = new List<ElectricPod>();

    private bool isGamePaused = false;

    void Update()
    {
        // Checking isPlaying means Play is only called to start the loop; once started it keeps
        // looping until Stop or Pause.
        if (isEnabled && !isGamePaused && _workingPods.Count > 0 && !_podElectricitySource.isPlaying)
        {
            // A pod's world y must be at or below half the orthographic screen height before the
            // hum is heard.
            float yThreshold = Device.orthoScreenHeight * 0.5f;
            bool hasPodBelowY = false;
            foreach (ElectricPod pod in _workingPods)
            {
                if (pod.transform.position.y <= yThreshold)
                {
                    hasPodBelowY = true;
                    break;
                }
            }

            if (hasPodBelowY)
            {
                _podElectricitySource.Play();
            }
        }
    }

    public void PlaySlashSound(int soundIndex)
    {
        Play(slashSounds[soundIndex]);
    }

    public void PlaySlashWrong()
    {
        Play(slashWrong);
    }

    public void PlaySlashMiss()
    {
        Play(slashMiss);
    }

    public void PlayIronCollide()
    {
        float currentTime = Time.time;
        // Calls within 0.1 s of the last accepted one are dropped and do not move the timer:
        // played at 1.00, a call at 1.05 is ignored and a call at 1.11 plays.
        if (currentTime - _lastIronCollideTime > 0.1f)
        {
            _lastIronCollideTime = currentTime;
            Play(ironCollide);
        }
    }
    
    public void EnablePodElectricitySound()
    {
        // The source is created once and reused; it never starts by itself, and Update or
        // OnGameResume/OnGameStart start it at volume 0.3.
        if (_podElectricitySource == null)
        {
            _podElectricitySource = gameObject.AddComponent<AudioSource>();
            _podElectricitySource.loop = true;
            _podElectricitySource.volume = 0.3f;
            _podElectricitySource.clip = podElectricity;
            _podElectricitySource.playOnAwake = false;
        }
    }
    
    public void OnPodElectricityStart(ElectricPod pod)
    {
        // No duplicate entries, so a single Stop call fully removes a pod.
        if (!_workingPods.Contains(pod))
        {
            _workingPods.Add(pod);
        }
    }
    
    public void OnPodElectricityStop(ElectricPod pod)
    {
        _workingPods.Remove(pod);
        // The loop stops only when the last working pod stops.
        if (_workingPods.Count == 0)
        {
            _podElectricitySource.Stop();
        }
    }

    public void PlayStageClearSwoosh()
    {
        Play(stageClearSwoosh, 0.35f);
    }

    protected override void OnSoundStatusChanged(bool enabled)
    {
        base.OnSoundStatusChanged(enabled);
        // The Unity object check covers a source that EnablePodElectricitySound has not created
        // yet.
        if (!enabled && _podElectricitySource)
        {
            _podElectricitySource.Stop();
        }
    }

    private void OnGamePause()
    {
        // Pause, not Stop, so that resuming continues the loop where it was.
        if (_podElectricitySource && _workingPods.Count > 0)
        {
            _podElectricitySource.Pause();
        }

        // This flag keeps Update from restarting the loop while the game is paused.
        isGamePaused = true;
    }

    private void OnGameResume()
    {
        // Resume plays only when sound is enabled and pods are still working.
        if (isEnabled && _podElectricitySource && _workingPods.Count > 0)
        {
            _podElectricitySource.Play();
        }

        isGamePaused = false;
    }

    private void OnGameStart()
    {
        if (isEnabled && _podElectricitySource && _workingPods.Count > 0)
        {
            _podElectricitySource.Play();
        }

        isGamePaused = false;
    }

    protected override void RegisterEvents()
    {
        // The base registrations are kept, and the game-state handlers are added alongside them.
        base.RegisterEvents();
        EventManager.OnGamePause += OnGamePause;
        EventManager.OnGameResume += OnGameResume;
        EventManager.OnGameStart += OnGameStart;
    }

    protected override void UnregisterEvents()
    {
        base.UnregisterEvents();
        EventManager.OnGamePause -= OnGamePause;
        EventManager.OnGameResume -= OnGameResume;
        EventManager.OnGameStart -= OnGameStart;
    }
}
