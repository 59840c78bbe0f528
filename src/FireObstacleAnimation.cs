using UnityEngine;

/// <summary>
/// The flames of a burning obstacle: placed on the obstacle's shape with an offset, they burn on
/// Play and die down over the given time on Stop.
/// </summary>
public class FireObstacleAnimation : MonoBehaviour
{
    [Header("Linked Objects")]
    public ParticleSystem[] flames;

    private Coroutine _stopCoroutine;

    public void Init(ObstacleShape shape, Vector3 offset)
    {
        transform.localPosition += offset;
    }

    public void Play()
    {
        if (_stopCoroutine != null)
        {
            StopCoroutine(_stopCoroutine);
            _stopCoroutine = null;
        }

        gameObject.SetActive(true);
        foreach (ParticleSystem flame in flames)
        {
            flame.Play();
        }
    }

    public void Stop(float time)
    {
        foreach (ParticleSystem flame in flames)
        {
            flame.Stop();
        }

        if (time > 0f && gameObject.activeInHierarchy)
        {
            _stopCoroutine = StartCoroutine(Hide(time));
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private System.Collections.IEnumerator Hide(float time)
    {
        yield return new WaitForSeconds(time);

        _stopCoroutine = null;
        gameObject.SetActive(false);
    }
}
