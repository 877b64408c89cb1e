// Part of the Unity engine stand-in: GameObject.CreatePrimitive and PrimitiveType. A primitive is a
// GameObject with a MeshFilter, a MeshRenderer with a blank default material, and the collider the
// engine gives that shape. Its mesh is blank (no vertices) but has the shape's bounds.
namespace UnityEngine
{
	public sealed partial class GameObject
	{
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			Mesh mesh = new Mesh();
			mesh.name = type.ToString();
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			switch (type) {
			case PrimitiveType.Sphere:
				mesh.bounds = new Bounds(Vector3.zero, Vector3.one);
				go.AddComponent<SphereCollider>();
				break;
			case PrimitiveType.Capsule:
			case PrimitiveType.Cylinder:
				mesh.bounds = new Bounds(Vector3.zero, new Vector3(1f, 2f, 1f));
				go.AddComponent<CapsuleCollider>();
				break;
			case PrimitiveType.Cube:
				mesh.bounds = new Bounds(Vector3.zero, Vector3.one);
				go.AddComponent<BoxCollider>();
				break;
			case PrimitiveType.Plane:
				mesh.bounds = new Bounds(Vector3.zero, new Vector3(10f, 0f, 10f));
				go.AddComponent<MeshCollider>().sharedMesh = mesh;
				break;
			case PrimitiveType.Quad:
				mesh.bounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f));
				go.AddComponent<MeshCollider>().sharedMesh = mesh;
				break;
			}
			Material material = new Material(Shader.Find("Standard"));
			material.name = "Default-Material";
			go.AddComponent<MeshRenderer>().sharedMaterial = material;
			return go;
		}
	}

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
