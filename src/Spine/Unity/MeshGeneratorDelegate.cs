using UnityEngine;

namespace Spine.Unity {
	public delegate void MeshGeneratorDelegate (MeshGeneratorBuffers buffers);

	/// <summary>
	/// A struct holding array references: copying it shares the buffers, while vertexCount is
	/// copied by value.
	/// </summary>
	public struct MeshGeneratorBuffers {
		/// <summary>Number of vertices in .vertexBuffer</summary>
		public int vertexCount;
		/// <summary>Processed position buffer of the mesh. UV Z is rotation sign.</summary>
		public Vector3[] vertexBuffer;
		/// <summary>Processed UV buffer of the mesh.</summary>
		public Vector2[] uvBuffer;
		/// <summary>Processed color buffer of the mesh (unless VertexColorType.ignore).</summary>
		public Color32[] colorBuffer;
		public MeshGenerator meshGenerator;
	}
}
