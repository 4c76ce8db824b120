using System.Collections.Generic;

namespace RepoTV.Model {
  // Vertex streams and one triangle index list per submesh, ready to copy into an engine mesh.
  public sealed class MeshData {
    public readonly List<V3> Positions = new List<V3>();
    public readonly List<V3> Normals = new List<V3>();
    public readonly List<V2> Uvs = new List<V2>();
    public readonly List<int>[] Submeshes;

    public MeshData(int submeshCount) {
      Submeshes = new List<int>[submeshCount];
      for (int i = 0; i < submeshCount; i++) Submeshes[i] = new List<int>();
    }

    // Returns the new vertex's index.
    public int AddVertex(V3 position, V3 normal, V2 uv) {
      Positions.Add(position);
      Normals.Add(normal);
      Uvs.Add(uv);
      return Positions.Count - 1;
    }

    public void Tri(int submesh, int a, int b, int c) {
      Submeshes[submesh].Add(a);
      Submeshes[submesh].Add(b);
      Submeshes[submesh].Add(c);
    }

    // Two triangles, a-b-c and a-c-d.
    public void Quad(int submesh, int a, int b, int c, int d) {
      Tri(submesh, a, b, c);
      Tri(submesh, a, c, d);
    }
  }
}
