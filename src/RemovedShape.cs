/*
 * A piece cut off a boundary shape that falls away under physics. Init makes it a sibling of the
 * parent with the same local transform, builds the mesh through DynamicShape.Init, then adds a
 * Rigidbody. A ShapeRemover on the child is pointed at the root, so the whole piece goes when it
 * fires. An alpha controller is added when the game controller asks for it. EnableCollider sets
 * the collider state now and can schedule the opposite state after a delay.
 */
using UnityEngine;
using System.Collections;

public class RemovedShape : DynamicShape
{
    private Rigidbody _rigidbody;
    public Rigidbody rigidbody
    {
        get { return _rigidbody; }
    }

    #region Init
    public RemovedShape Init(GameController gameController, iSlash.ShapePoint[] points, BoundaryShape parentShape, MeshCreatorSettings meshSettings, MeshCreator mainMeshCreator, ShapeColliderType shapeCollider)
    {
        gameObject.layer    = parentShape.gameObject.layer;

        Transform parentTransform = parentShape.transform;
        transform.parent        = parentTransform.parent;
        transform.localPosition = parentTransform.localPosition;
        transform.localScale    = parentTransform.localScale;
        transform.localRotation = parentTransform.localRotation;

        // Runs after the transform copy so the child Shape object is created under an already
        // placed root.
        Init(points, parentShape.shapeMaterials, meshSettings, mainMeshCreator);

        _rigidbody                  = gameObject.AddComponent<Rigidbody>();
        ShapeRemover shapeRemover   = shape.AddComponent<ShapeRemover>();
        shapeRemover.gameObjectWillDestroy = gameObject;

        if(gameController.reduceAlphaForRemovingPiece)
        {
            RemovedShapeAlphaController shapeTransparency  = gameObject.AddComponent<RemovedShapeAlphaController>();
            shapeTransparency.Init(gameController, this);        
        }
        
        return this;
    }
    #endregion

    #region Actions
    public void EnableCollider(bool enable, float duration)
    {
        if (currentShapeCollider != null)
        {
            currentShapeCollider.enabled = enable;
        }

        // EnableCollider(false, 0.5f) disables the collider now and re-enables it after 0.5 s; a
        // duration of 0 or less makes the change last.
        if (duration > 0)
        {
            StartCoroutine(EnableColliderWithDelay(!enable, duration));
        }
    }

    IEnumerator EnableColliderWithDelay(bool enable, float delay)
    {
        yield return StartCoroutine(Ixtefen.Utils.WaitForSecondsIgnoreTimeScale(delay));

        // Checked again after the wait because no collider may exist; a destroyed Unity object
        // also compares equal to null.
        if (currentShapeCollider != null)
        {
            currentShapeCollider.enabled = enable;
        }
    }
    #endregion
}
