/*
 * Plays a one-shot banner: the background sprite swipes across the screen twice while the labels
 * slide in, drift and slide out, then the object destroys itself. The background and label tweens
 * share only the start and end positions computed in Play. The label sequence lasts 2.8 s, the
 * same as the background's two 0.4 s passes with a 2 s pause between them.
 */
using UnityEngine;
using Holoville.HOTween;

public class HighScoreAnimation : MonoBehaviour {

	// Public Linked Objects
	[Header("Linked Objects")]
	public Transform labels;
	public Transform bg;

	public TMPro.TextMeshPro label1;
	public TMPro.TextMeshPro label2;

	[Header("Sounds")]
	public AudioClip highScoreSound;

	// Public properties
	public Vector2 size { get { return bg.GetComponent<SpriteRenderer>().bounds.size; } }

	public void Play()
	{
		float hw = Device.orthoScreenWidth;
		float bw = bg.GetComponent<SpriteRenderer>().bounds.size.x;

		// Both ends lie half of hw plus half the background width from the centre, so hw 10 and bw
		// 4 give x -7 and 7.
		Vector3 start = new Vector3(-(hw * 0.5f + bw * 0.5f), 0f, -0.1f);
		Vector3 end = new Vector3(hw * 0.5f + bw * 0.5f, 0f, -0.1f);

		// Move background in
		bg.localPosition = start;
		// When the first pass ends, SwipeBg receives start, end and 2 as parms 0, 1 and 2.
		HOTween.To (bg, 0.4f, new TweenParms ().Prop ("localPosition", end).Ease(EaseType.Linear).OnComplete(SwipeBg, start, end, 2f));

		// Move label in
		labels.localPosition = new Vector3(start.x, 0f, 0f);

		// Labels arrive fast (0.2 s), drift slowly across the middle (2.4 s), then leave fast (0.2
		// s).
		Tweener t1 = HOTween.To (labels, 0.200f, new TweenParms().Prop("localPosition", new Vector3(-0.25f, 0f, 0f)).Ease(EaseType.EaseOutSine));
		Tweener t2 = HOTween.To (labels, 2.400f, new TweenParms().Prop("localPosition", new Vector3(0.25f, 0f, 0f)).Ease(EaseType.Linear));
		Tweener t3 = HOTween.To (labels, 0.200f, new TweenParms().Prop("localPosition", new Vector3(end.x, 0f, 0f)).Ease(EaseType.EaseInSine));

		Sequence s = new Sequence (new SequenceParms ().OnComplete (OnAnimComplete));
		s.Append (t1);
		s.Append (t2);
		s.Append (t3);
		s.Play ();

		SoundManager.Instance.Play (highScoreSound, 1f);
	}

	private void SwipeBg (TweenEvent e)
	{
		// Snaps back to the left and repeats the swipe after the 2 s delay; the parms order must
		// match the OnComplete call in Play.
		bg.localPosition = (Vector3)e.parms [0];
		HOTween.To (bg, 0.4f, new TweenParms ().Delay ((float)e.parms [2]).Prop ("localPosition", (Vector3)e.parms [1]).Ease (EaseType.Linear));
	}

	// INTERNAL
	private void OnAnimComplete()
	{
		Destroy (gameObject);
	}

}
