/*
 * Builds the CRT mesh with and without its controls and prints its vertex count, the triangles in
 * each submesh and its bounding box. It then prints, for layouts 0 and 1, each control's position,
 * hit radius and vertex count, plus the LED and speaker positions.
 */
using System;
using RepoTV.Model;

// A caller of the RepoTV model: builds the CRT mesh and reads both control layouts.
static class Program {
  static string F(V3 v) => $"({v.x:0.000}, {v.y:0.000}, {v.z:0.000})";

  static void Main() {
    foreach (bool controls in new[] { true, false }) {
      MeshData m = TvGeometry.Build(controls);
      Console.WriteLine($"CRT mesh, controls {(controls ? "on" : "off")}: {m.Positions.Count} vertices");
      // Each submesh is a flat index list with three indices per triangle, so the count divided by
      // 3 gives its triangles.
      for (int s = 0; s < m.Submeshes.Length; s++)
        Console.WriteLine($"  submesh {s}: {m.Submeshes[s].Count / 3} triangles");
      // Both corners start from the first vertex, so the mesh must have at least one position or
      // this index throws.
      V3 lo = m.Positions[0], hi = m.Positions[0];
      foreach (V3 p in m.Positions) {
        lo = new V3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
        hi = new V3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
      }
      Console.WriteLine($"  bounds {F(lo)} to {F(hi)}");
    }

    // Id 1 is the only id with a layout of its own; the tests show that every other id gives
    // TvLayout.Crt, so 0 stands for all of them.
    foreach (int id in new[] { 0, 1 }) {
      TvLayout l = TvLayout.Get(id);
      Console.WriteLine($"Layout {l.Id}: render {l.RenderWidth} x {l.RenderHeight}, scale {l.ControlScale}, slider travel {l.SliderHalfTravel:0.000}");
      foreach (TvGeometry.Control c in Enum.GetValues(typeof(TvGeometry.Control)))
        Console.WriteLine($"  {c,-11} at {F(l.Pos(c))}, hit radius {l.HitRadius(c):0.000}, mesh {l.BuildControl(c).Positions.Count} vertices");
      Console.WriteLine($"  LED at {F(l.LedPos)}, speaker at {F(l.SpeakerPos)}");
    }
  }
}
