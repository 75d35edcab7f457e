// Stand-in for UnityEngine's PrimitiveType: the shapes GameObject.CreatePrimitive builds.
namespace UnityEngine
{
	public enum PrimitiveType
	{
		Sphere,
		Capsule,
		Cylinder,
		Cube,
		Plane,
		Quad
	}
}
