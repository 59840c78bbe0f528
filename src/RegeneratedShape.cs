/*
 * A copy of a boundary shape's outline that animates into place and then reports back to its
 * parent. Init makes it a sibling of the parent with the same local transform and materials, then
 * runs the base Init. StartAnimation uses HOTween.From over 0.125 s, so the object starts at
 * startPosition and eases back to where it was placed. When the tween finishes, the stored method
 * name is sent to the parent with SendMessage and the object destroys itself. While enabled, it
 * also destroys itself on game reset, and OnDestroy kills any pending tween.
 */
using UnityEngine;
using Holoville.HOTween;

public class RegeneratedShape : DynamicShape
{
    BoundaryShape boundaryShape;
    string completeFunctionName;

    #region Init
    public RegeneratedShape Init(iSlash.ShapePoint[] points, BoundaryShape parent, MeshCreatorSettings meshSettings, MeshCreator mainMeshCreator)
    {
        boundaryShape       = parent;
        gameObject.layer    = parent.gameObject.layer;

        Transform parentTransform = parent.transform;
        // Being a sibling, copying the parent's local position, scale and rotation gives the same
        // placement.
        transform.parent        = parentTransform.parent;
        transform.localPosition = parentTransform.localPosition;
        transform.localScale    = parentTransform.localScale;
        transform.localRotation = parentTransform.localRotation;
        
        Init(points, parent.shapeMaterials, meshSettings, mainMeshCreator);

        return this;
    }
    #endregion

    public void StartAnimation(Vector3 startPosition, string onCompleteFunc)
    {
        completeFunctionName = onCompleteFunc;

        HOTween.From(transform, 0.125f, new TweenParms().Prop("position", startPosition).Ease(EaseType.EaseInQuad).OnComplete(OnAnimDidFinish));
    }

    void OnAnimDidFinish()
    {
        boundaryShape.SendMessage(completeFunctionName);
        DestroyGameObject();
    }

    void DestroyGameObject()
    {
        Destroy(gameObject);
    }

    void KillTweens()
    {
        HOTween.Kill(transform);
    }
    #region Events
    void OnEnable()
    {
        RegisterEvents();
    }

    void OnDisable()
    {
        UnregisterEvents();
    }

    void OnDestroy()
    {
        KillTweens();
        // Unsubscribes here as well as in OnDisable so the static event keeps no handler pointing
        // at a destroyed object.
        UnregisterEvents();
    }

    protected virtual void RegisterEvents()
    {
        EventManager.OnGameReset            += DestroyGameObject;
    }

    protected virtual void UnregisterEvents()
    {
        EventManager.OnGameReset            -= DestroyGameObject;
    }
    #endregion
}
