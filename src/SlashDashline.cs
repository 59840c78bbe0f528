/*
 * A two-point Vectrosity line that blinks as a warning along a planned cut. The constructor builds
 * the line on the linePoints array and keeps its object and material. Warning shortens the segment
 * at both ends, redraws it, then blinks the material's alpha with a looping HOTween sequence. When
 * the sequence ends, the object is deactivated and the controller is told, so the line can be
 * handed out again.
 */
using UnityEngine;
using Holoville.HOTween;
using iSlash;
using Vectrosity;

public class SlashDashline
{
    private GameObject _gameObject;
    private Material _material;
    public GameObject gameObject
    {
        get { return _gameObject; }
    }

    const float zOffset = 0.15f;
    /// <summary>
    /// Length trimmed from each end of the warning line, in world units.
    /// </summary>
    const float cutRatio = 0.075f;

    VectorLine line;
    Vector3[] linePoints = new Vector3[2];

    SlashLineController slashLineController;

    public SlashDashline(SlashLineController controller, Material lineMaterial)
    {
        this.slashLineController    = controller;

        line                        = new VectorLine("Slash Dashline", linePoints, lineMaterial, iSlash.Config.dashlineThickness, LineType.Continuous);
        line.layer                  = LayerMask.NameToLayer(iSlash.Config.layerName3D);
		line.textureScale			= 1f;

        _gameObject                 = line.vectorObject;
        _material                   = _gameObject.GetComponent<Renderer>().material;
    }

    public void SetZ(float z)
    {
        // Both ends share one depth; SetZ(-0.01f) puts them at -0.16.
        linePoints[0].z = linePoints[1].z = z - zOffset;
    }

    public void Warning(Vector2 point1, Vector2 point2)
    {
        // For points (0,0) and (1,0), the line is drawn from (0.075,0) to (0.925,0); equal points
        // give a zero direction and no trim.
        Vector2 direction = (point2 - point1).normalized * cutRatio;

        linePoints[0].x     = point1.x + direction.x;
        linePoints[0].y     = point1.y + direction.y;

        linePoints[1].x     = point2.x - direction.x;
        linePoints[1].y     = point2.y - direction.y;

        line.Draw3D();

        PlayWarningAnimation();
    }

    void PlayWarningAnimation()
    {
        // Zero-duration tweens act as instant switches between opaque and transparent white.
        Tweener tween1 = HOTween.To(_material, 0f, new TweenParms().Prop("color", new Color(1, 1, 1, 1)));
        Tweener tween2 = HOTween.To(_material, 0f, new TweenParms().Prop("color", new Color(1, 1, 1, 0)));

		Sequence sequence = new Sequence(new SequenceParms().IntId(Config.tweenIdGame).OnComplete(OnAnimationDidFinish));

        sequence.Append(tween1);
        sequence.AppendInterval(0.035f);
        sequence.Append(tween2);
        sequence.AppendInterval(0.035f);

        // Each loop is two 0.035 s intervals, so 8 loops blink for about 0.56 s before the
        // completion callback.
        sequence.loops  = 8;
        sequence.loopType = LoopType.Restart;

        sequence.Play();
    }

    void OnAnimationDidFinish()
    {
        // Inactive is the state GetSlashDashline looks for when it picks a free line.
        _gameObject.SetActive(false);

        if(slashLineController != null)
        {
            slashLineController.OnDashlineAnimDidFinish(this);
        }
    }
}
