/*
 * Handles the split callbacks of a shattering object. PreSplit does nothing. PostSplit first
 * passes the new objects to any listener. It then gives each top-level piece a Rigidbody, a
 * collider if it lacks one, and a Remover wired to onObjectDestroyed. Finally it pushes the piece
 * with a jittered impulse whose x direction alternates from piece to piece.
 */
using UnityEngine;

public class ShatteredObjectPiece : MonoBehaviour
{
    public delegate void ActionDelegate(GameObject[] objs);
    public ActionDelegate onObjectsCreated;

    public Remover.ActionDelegate onObjectDestroyed;

    public Vector3 force = new Vector3(-2f, 1.5f, 1f);
    public Vector3 torque = new Vector3(0f, 0f, 15f);

    public void PreSplit(Plane[] planes)
    {
    }

    public void PostSplit(GameObject[] newGameObjects)
    {
        if(onObjectsCreated != null)
        {
            onObjectsCreated(newGameObjects);
        }

        // The starting sign is random and flips after each piece, so neighbouring pieces fly in
        // opposite x directions.
        int flag = Random.Range(0, 2) == 0 ? 1 : -1;
        foreach(GameObject go in newGameObjects)
        {
            // Pieces that have a parent get no physics or Remover.
            if(go.transform.parent != null)
                continue;

            var rb = go.GetComponent<Rigidbody>();
            if(rb == null)
            {
                rb = go.AddComponent<Rigidbody>();
            }
            if(go.GetComponent<Collider>() == null)
            {
                go.AddComponent<BoxCollider>();
            }

            Remover remover = go.AddComponent<Remover>();
            remover.onDestroyed = this.onObjectDestroyed;

            // Each piece jitters a copy of force, so nothing builds up across pieces or calls.
            Vector3 pieceForce = force;
            pieceForce.x *= Random.Range(0.8f, 1.2f);
            pieceForce.y *= Random.Range(0.8f, 1.2f);
            pieceForce.x *= flag;
            flag *= -1;

            rb.AddForce(pieceForce, ForceMode.Impulse);
            // Every piece gets the same torque; only the force is jittered.
            rb.AddTorque(torque, ForceMode.Impulse);
        }
    }

}
