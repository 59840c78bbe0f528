using UnityEngine;

/// <summary>
/// Throws the pieces of a shattered object: each new root piece gets a Rigidbody and a Remover,
/// and the force and torque, plus a random part when one is enabled (each axis from zero up to the
/// given amount, its sign following the amount).
/// </summary>
public class SlicePiece : MonoBehaviour
{
    public Vector3 force;
    public Vector3 torque;

    private bool randomForce;
    private Vector3 randomForceAmount;
    private bool randomTorque;
    private Vector3 randomTorqueAmount;

    public void EnableRandomForce(Vector3 amount)
    {
        randomForce = true;
        randomForceAmount = amount;
    }

    public void EnableRandomTorque(Vector3 amount)
    {
        randomTorque = true;
        randomTorqueAmount = amount;
    }

    public void PostSplit(GameObject[] newGameObjects)
    {
        foreach (GameObject piece in newGameObjects)
        {
            if (piece.transform.parent != null)
            {
                continue;
            }

            Rigidbody rb = piece.GetComponent<Rigidbody>();
            if (rb == null)
            {
                rb = piece.AddComponent<Rigidbody>();
            }

            piece.AddComponent<Remover>();

            Vector3 pieceForce = force;
            if (randomForce)
            {
                pieceForce += RandomPart(randomForceAmount);
            }

            Vector3 pieceTorque = torque;
            if (randomTorque)
            {
                pieceTorque += RandomPart(randomTorqueAmount);
            }

            rb.AddForce(pieceForce, ForceMode.Impulse);
            rb.AddTorque(pieceTorque, ForceMode.Impulse);
        }
    }

    static Vector3 RandomPart(Vector3 amount)
    {
        return new Vector3(Random.Range(0f, amount.x), Random.Range(0f, amount.y), Random.Range(0f, amount.z));
    }
}
