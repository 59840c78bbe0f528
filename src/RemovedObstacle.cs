/*
 * A cut-off obstacle piece that, when kicked, gains a Remover, a collider and a rigidbody, then is
 * launched with force and torque.
 */
using UnityEngine;
using iSlash;
using Ixtefen;

public class RemovedObstacle : DynamicShape {

	public ShapeColliderType shapeColliderType = ShapeColliderType.MeshCollider;

	public void Kick(Vector3 force, Vector3 torque) {
		Remover remover = gameObject.AddComponent<Remover>();
		remover.model = _shape;

		// Because of Cut2d change meshSharedMesh, _meshFilter.sharedMesh will return null.
		AddCollider(shapeColliderType, shapeColliderType == ShapeColliderType.MeshCollider ? _meshFilter.mesh : null, false);

		// Impulse mode applies the force and torque in a single step, so the piece moves off at
		// once.
		Rigidbody rigidbody = gameObject.AddComponent<Rigidbody>();
		rigidbody.AddForce(force, ForceMode.Impulse);
		rigidbody.AddTorque(torque, ForceMode.Impulse);
	}
}
