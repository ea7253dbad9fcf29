/*
 * Plain data: a contour's vertex arrays with region and area, and a mesh.
 */
namespace Pathfinding.Voxels {
	public struct VoxelContour {
		public int nverts;
		public int[] verts;
		public int[] rverts;
		public int reg;
		public int area;
	}

	public struct VoxelMesh {
		public Int3[] verts;
		public int[] tris;
	}
}
