using UnityEngine;

/// <summary>
/// Picks the slash sounds: a slice plays a slash sound chosen by its length, and a swipe that ends
/// without slicing anything plays the miss sound.
/// </summary>
public class SlashSoundHelper
{
    // A swipe shorter than this, in screen pixels, is a tap and makes no miss sound
    private const float minSwipeDistance = 50f;
    // Slice length, in world units, covered by each slash sound, from the shortest up
    private const float sliceDistancePerSound = 1f;

    private GameSoundManager _soundManager;

    private Vector2 _lastTouchPosition;
    private float _swipeDistance;
    private bool _isOnShape;
    private bool _didSlice;
    private bool _isInterrupted;

    public SlashSoundHelper(GameSoundManager soundManager)
    {
        _soundManager = soundManager;
    }

    public void OnTouchStart(Vector2 position)
    {
        _lastTouchPosition = position;
        _swipeDistance = 0f;
        _isOnShape = false;
        _didSlice = false;
        _isInterrupted = false;
    }

    public void OnTouchMove(Vector2 position)
    {
        _swipeDistance += Vector2.Distance(_lastTouchPosition, position);
        _lastTouchPosition = position;
    }

    public void OnTouchEnd(Vector2 position)
    {
        // A cut begun on a shape and left unfinished is a miss however short the swipe.
        if (!_didSlice && !_isInterrupted && (_isOnShape || _swipeDistance >= minSwipeDistance))
        {
            _soundManager.PlaySlashMiss();
        }
    }

    public void OnShapeIntersectionStart()
    {
        _isOnShape = true;
    }

    public void OnShapeIntersectionEnd()
    {
        _isOnShape = false;
    }

    public void OnShapeSliced(float sliceDistance)
    {
        _didSlice = true;
        _isOnShape = false;

        int soundCount = _soundManager.slashSounds.Length;
        if (soundCount > 0)
        {
            int index = Mathf.Clamp((int)(sliceDistance / sliceDistancePerSound), 0, soundCount - 1);
            _soundManager.PlaySlashSound(index);
        }
    }

    public void OnSlashInteruppted()
    {
        _isInterrupted = true;
    }
}
