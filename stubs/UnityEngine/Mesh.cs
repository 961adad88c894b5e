// Stand-in for Unity's Mesh: it keeps its geometry; nothing draws or reads it,
// so the recalculations have nothing to update.
namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		public Vector3[] vertices;
		public int[] triangles;
		public Vector2[] uv;

		public void RecalculateNormals()
		{
		}

		public void RecalculateBounds()
		{
		}

		public void Optimize()
		{
		}
	}
}
