/*
 * A star that gives birth to up to three child stars and periodically calls them back. In Normal
 * it waits 10–18 s and then births children in quick succession until the slots run out. It then
 * waits 15–25 s and starts a call (StartCalling, then Calling), which recalls each child with a
 * staggered delay. Each child that comes within its radius is removed and returns a slot. The
 * animation-finished handlers reset to Normal and schedule the next cycle. Birthing and calling
 * stop while frozen, detached or during a tutorial.
 */
using UnityEngine;
using System.Collections.Generic;

public class MotherStar : Star
{
    private enum MotherStarStatus
    {
        Normal,
        WaitingForCall,
        StartCalling,
        Calling
    }

    public Transform ringContainer;

    private MotherStarStatus status;

    private float nextBornTime;
    private float elapsedBornTime;

    private float childerenCallTime;

    private const int maxChildCount = 3;

    private List<MotherChildStar> childeren;

    private Animator anim;

    /// <summary>
    /// A slot is consumed by each birth and returned only when a child comes back. A destroyed
    /// child does not return its slot.
    /// </summary>
    private int availableChildSlot = maxChildCount;

    private bool isActionsEnable = true;

    [Header("Mother Star Sounds")]
    [SerializeField]
    private AudioClip soundBirth;
    [SerializeField]
    private AudioClip soundChildBack;
    [SerializeField]
    private AudioClip soundChildCall;
    
    protected override void Awake()
    {
        base.Awake();

        _type = StarType.Mother;

        childeren = new List<MotherChildStar>(maxChildCount);

        anim = GetComponent<Animator>();

        // The first birth comes 10–18 seconds after Awake.
        SetNextBornTime(10f, 18f);
    }

    protected override void UpdateLogic(float delta)
    {
        base.UpdateLogic(delta);

        // A frozen or disabled mother still runs the base update but takes no mother actions.
        if(_starCoreStatus == StarStatus.Frozen || !isActionsEnable)
            return;

        if(status == MotherStarStatus.Normal)
        {
            if(availableChildSlot > 0 && childeren.Count < maxChildCount)
            {
                elapsedBornTime += delta;
                if(elapsedBornTime >= nextBornTime)
                {
                    Born();
                    // With three slots, the first birth comes after 10–18 s and the other two each
                    // follow 0.5–0.75 s later. When the slots are used up, the call is scheduled
                    // 15–25 s ahead.
                    if(availableChildSlot > 0)
                    {
                        SetNextBornTime(0.5f, 0.75f);
                    }
                    else
                    {
                        status = MotherStarStatus.WaitingForCall;
                        childerenCallTime = Random.Range(15f, 25f);
                    }
                }
            }
        }
        else if(status == MotherStarStatus.WaitingForCall)
        {
            childerenCallTime -= delta;
            if(childerenCallTime < 0f)
            {
                // StartChilderenCall leaves WaitingForCall, so this branch fires once per cycle.
                StartChilderenCall();
            }
        }
        else if(status == MotherStarStatus.Calling)
        {
            MotherChildStar child;
            for(int index = 0; index < childeren.Count; index++)
            {
                child = childeren[index];
                // A child counts as home when it is returning and within its own radius of the
                // mother's position.
                if(child.status == MotherChildStar.MotherChildStarStatus.GoingBack && Vector3.Distance(_position, child.position) < child.radius)
                {
                    GetBackChild(child);
                }
            }
        }
    }

    private void Born()
    {
        // The child spawns at the mother's position, heading opposite to the mother's velocity
        // (Atan2 in degrees minus 180).
        var star = (MotherChildStar)_boundaryShape.AddStar(StarType.MotherChild, _position, Mathf.Atan2(_velocity.y, _velocity.x) * Mathf.Rad2Deg - 180f, null, false, 1f);
        AddChild(star);

        availableChildSlot --;

        anim.Play("Born", -1, 0f);
        _soundManager.Play(soundBirth, 1f);
    }

    private void StartChilderenCall()
    {
        if(status == MotherStarStatus.StartCalling || status == MotherStarStatus.Calling)
            return;

        status = MotherStarStatus.StartCalling;
        // The ring container is shown for the whole call and hidden again in
        // OnChilderenCallStopAnimDidFinish.
        ringContainer.gameObject.SetActive(true);
        anim.Play("Child Call Start");
        _soundManager.Play(soundChildCall, 1f);
    }

    private void StopChilderenCall()
    {
        anim.Play("Child Call End");
    }

    void PlayRingAnimation()
    {
        foreach(Transform child in ringContainer)
        {
            child.GetComponent<InnerRingAnimation>().Play();
        }
    }

    void StopRingAnimation()
    {
        foreach(Transform child in ringContainer)
        {
            child.GetComponent<InnerRingAnimation>().Stop(false);
        }
    }

    void OnChilderenCallStartAnimDidFinish()
    {
        // With no children left, status stays StartCalling and no child is recalled.
        if(childeren.Count > 0)
        {
            CallAllChilderen();
        }
    }

    void OnChilderenCallStopAnimDidFinish()
    {
        status = MotherStarStatus.Normal;
        ringContainer.gameObject.SetActive(false);

		// This clears the last-child flag for the next cycle.
		anim.SetBool("isLastChildBack", false);

        // When no slot is free, no birth is scheduled, and the Normal branch's slot check keeps it
        // idle.
        if(availableChildSlot > 0)
        {
            SetNextBornTime(10f, 18f);
        }
    }

    private void CallAllChilderen()
    {
        status = MotherStarStatus.Calling;

        float delay = 0f;
        foreach(MotherChildStar child in childeren)
        {
            child.GoBack(delay);
            // Staggered recall: three children get delays of 0, 0.5 and 1.0 seconds.
            delay += 0.5f;
        }
    }

    private void GetBackChild(MotherChildStar child)
    {
        // The returned slot lets the mother give birth again after the call ends.
        availableChildSlot ++;
        RemoveChild(child);
        _boundaryShape.RemoveStar(child);

        anim.Play("Child Back", -1, 0f);

        if(childeren.Count == 0)
        {
            anim.SetBool("isLastChildBack", true);
        }

        _soundManager.Play(soundChildBack, 1f);
    }

    private void AddChild(MotherChildStar child)
    {
        child.mother = this;
        childeren.Add(child);
    }

    private void RemoveChild(MotherChildStar child)
    {
        child.mother = null;
        childeren.Remove(child);
    }

    private void SetNextBornTime(float min, float max)
    {
        nextBornTime = Random.Range(min, max);
        elapsedBornTime = 0f;
    }

    public void ChildDestroyed(MotherChildStar child)
    {
        RemoveChild(child);

        // If the last child dies before the call, the mother drops back to Normal. During a call,
        // the NoChilderen trigger is set on the animator instead.
        if(childeren.Count == 0 && status == MotherStarStatus.WaitingForCall)
        {
            status = MotherStarStatus.Normal;
        }
        else if(childeren.Count == 0)
        {
            if(status == MotherStarStatus.StartCalling || status == MotherStarStatus.Calling)
            {
                anim.SetTrigger("NoChilderen");
            }
        }
    }

    protected override void OnDetached()
    {
        base.OnDetached();

        // A detached mother stops birthing and calling and releases every child, so returning
        // children are destroyed and waiting ones reset.
        isActionsEnable = false;
        // Reset all childeren
        foreach(MotherChildStar child in childeren)
        {
            child.MotherDetached();
        }
    }

    void OnTutorialStart(string tutorialName)
    {
        isActionsEnable = false;
    }

    void OnTutorialComplete(string tutorialName)
    {
        isActionsEnable = true;
    }

    protected override void PrepareForDestroy(bool triggeredByGame)
    {
        if(triggeredByGame)
        {
            // Each child clears its mother reference. Only MotherDestroyed is sent, and children
            // do not call ChildDestroyed back here.
            foreach(MotherChildStar child in childeren)
            {
                child.MotherDestroyed();
            }
        }
        base.PrepareForDestroy(triggeredByGame);
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
        UnregisterEvents();
    }

    protected override void OnDestroy()
    {
        UnregisterEvents();
    }

    void UnregisterEvents()
    {
    }
}
