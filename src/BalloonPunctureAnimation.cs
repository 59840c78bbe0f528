/*
 * Plays a balloon's puncture effect. The object hides itself on Awake, and Init must supply the
 * owning Balloon and cache the Animator before PlayAnimation runs. PlayAnimation shows the object,
 * moves the sparks and circles to the hit point, starts both particle systems and fires the
 * animator trigger. OnAnimationDidFinished stops the particles and notifies the balloon.
 */
using UnityEngine;

public class BalloonPunctureAnimation : MonoBehaviour
{

    private Balloon _balloon;

    private Animator _animator;

    [Header("Linked Objects")]
    public GameObject sparksContainer;
    public ParticleUnscaledUpdater pieceParticle;
    public ParticleUnscaledUpdater sparksParticle;
    public Transform circles;

    private void Awake()
    {
        gameObject.SetActive(false);
    }

    #region Public Methods

    public void Init(Balloon balloon)
    {
        _balloon = balloon;
        _animator = GetComponent<Animator>();
    }

    public void SetParticleColor(Color32 color)
    {
        // Color32 channels are 0–255 bytes, so dividing by 255f maps them to Color's 0–1 range;
        // 128 becomes about 0.502.
        pieceParticle.particleSystem.startColor = new Color(color.r / 255f, color.g / 255f, color.b / 255f, color.a / 255f);
    }

    public void PlayAnimation(Vector2 collidePosition)
    {
        gameObject.SetActive(true);

        // Only x and y take the hit point, so each object keeps its own z depth.
        var v3 = sparksContainer.transform.position;
        v3.x = collidePosition.x;
        v3.y = collidePosition.y;
        sparksContainer.transform.position = v3;

        v3 = circles.position;
        v3.x = collidePosition.x;
        v3.y = collidePosition.y;
        circles.position = v3;

        pieceParticle.Play();
        sparksParticle.Play();

        _animator.SetTrigger("Pow");
    }

    #endregion

    #region Events

    private void OnAnimationDidFinished()
    {
        pieceParticle.Stop();
        sparksParticle.Stop();

        _balloon.OnPunctureAnimDidFinish();
    }

    #endregion

    /// <summary>
    /// Hides the effect without notifying the balloon, unlike OnAnimationDidFinished.
    /// </summary>
    public void Reset()
    {
        pieceParticle.Stop();
        sparksParticle.Stop();

        gameObject.SetActive(false);
    }

}
