/// <summary>
/// Collider a DynamicShape gets: none, a box fitted to the mesh bounds, or a mesh collider.
/// </summary>
public enum ShapeColliderType
{
	None,
	BoxCollider,
	MeshCollider
}
