/*
 * Checks the RepoTV model with xUnit, using exact numbers throughout. It covers the CRT mesh with
 * and without controls, each separately built part, and how Append merges one mesh into another.
 * It also covers the two control layouts and the Ring, RoundedBox, Screen and Loft helpers.
 */
using System;
using System.Linq;
using RepoTV.Model;
using Xunit;
using Control = RepoTV.Model.TvGeometry.Control;

public class RepoTVTests {
  static readonly Control[] All = (Control[])Enum.GetValues(typeof(Control));

  [Fact]
  public void T1_BuildsTheCrtMesh() {
    MeshData m = TvGeometry.Build(true);
    Assert.Equal(2, m.Submeshes.Length);
    // The screen is a 24 by 24 grid of quads with two triangles of three indices each, giving 24 ×
    // 24 × 6 = 3456 indices.
    Assert.Equal(24 * 24 * 6, m.Submeshes[TvGeometry.SubScreen].Count);
    Assert.All(m.Submeshes.SelectMany(s => s), i => Assert.InRange(i, 0, m.Positions.Count - 1));
    Assert.Equal(m.Positions.Count, m.Normals.Count);
    Assert.Equal(m.Positions.Count, m.Uvs.Count);
    // The widest point lies between 0.35 and 0.3601 m from the centre line, and the lowest vertex
    // sits at y = 0.
    Assert.InRange(m.Positions.Max(p => Math.Abs(p.x)), 0.35f, 0.3601f);
    Assert.Equal(0f, m.Positions.Min(p => p.y), 4);
    Assert.True(m.Positions.Max(p => p.y) > 0.505f + 0.2f);

    MeshData bare = TvGeometry.Build(false);
    Assert.True(bare.Positions.Count < m.Positions.Count);
    Assert.True(bare.Submeshes[0].Count < m.Submeshes[0].Count);
    // Leaving out the controls shrinks only the first submesh; the screen submesh keeps the same
    // index count.
    Assert.Equal(m.Submeshes[1].Count, bare.Submeshes[1].Count);
  }

  [Fact]
  public void T2_BuildsEachPartAndAppendsIt() {
    Assert.All(All, c => Assert.True(TvGeometry.BuildControl(c).Submeshes[0].Count > 0));
    Assert.True(TvGeometry.BuildLed().Submeshes[0].Count > 0);

    // At 32 degrees, the tip vertices (z above 0.0259) turn from z = 0.026 to 0.026 × cos 32° ≈
    // 0.0220 and to y = -0.026 × sin 32° ≈ -0.0138.
    MeshData flat = TvGeometry.BuildShuffleLever(), tilted = TvGeometry.BuildShuffleLever(32f);
    var tip = Enumerable.Range(0, flat.Positions.Count).Where(i => flat.Positions[i].z > 0.0259f).ToList();
    Assert.Equal(0.026f, tip.Average(i => flat.Positions[i].z), 4);
    Assert.Equal(-0.0138f, tip.Average(i => tilted.Positions[i].y), 4);
    Assert.Equal(0.0220f, tip.Average(i => tilted.Positions[i].z), 4);

    var dst = new MeshData(2);
    dst.AddVertex(V3.Zero, V3.Zero, new V2(0, 0));
    var src = new MeshData(2);
    for (int i = 0; i < 4; i++) src.AddVertex(new V3(i, 0, 0), V3.Zero, new V2(0, 0));
    src.Tri(0, 0, 1, 2);
    src.Tri(1, 1, 2, 3);
    // dst already holds one vertex, so src's indices shift by one, from 0,1,2,1,2,3 to
    // 1,2,3,2,3,4. Src vertex 3 at (3,0,0) moves by the offset to (3,1,0) at dst index 4.
    TvGeometry.Append(dst, src, new V3(0, 1, 0));
    Assert.Equal(new[] { 1, 2, 3, 2, 3, 4 }, dst.Submeshes[0]);
    Assert.Empty(dst.Submeshes[1]);
    Assert.Equal(new V3(3, 1, 0), dst.Positions[4]);
  }

  [Fact]
  public void T3_CrtLayoutForEveryIdButOne() {
    // Ids 0, 2 and -1 all return the one shared Crt instance.
    foreach (int id in new[] { 0, 2, -1 }) {
      TvLayout l = TvLayout.Get(id);
      Assert.Same(TvLayout.Crt, l);
      Assert.Equal(-0.199f, l.Pos(Control.ChannelUp).x, 4);
      Assert.Equal(-0.303f, l.Pos(Control.Volume).x, 4);
      Assert.Equal(0.175f, l.Pos(Control.Power).y, 4);
      Assert.Equal(0.22f, l.LedPos.y, 4);
      Assert.Equal(0.040f, l.HitRadius(Control.Volume));
      Assert.Equal(0.020f, l.HitRadius(Control.Brightness));
      Assert.Equal(0.024f, l.HitRadius(Control.Shuffle));
      Assert.Equal((640, 480, 1f, 0.06f), (l.RenderWidth, l.RenderHeight, l.ControlScale, l.SliderHalfTravel));
      Assert.Equal(TvGeometry.BuildControl(Control.Volume).Positions, l.BuildControl(Control.Volume).Positions);
    }
  }

  [Fact]
  public void T4_FlatLayout() {
    TvLayout l = TvLayout.Get(1);
    // The flat layout scales the controls by 1.4, so its slider travel is 0.06 × 1.4 = 0.084.
    Assert.Equal((1, 1280, 720, 1.4f, 0.084f), (l.Id, l.RenderWidth, l.RenderHeight, l.ControlScale, l.SliderHalfTravel));
    Assert.Equal(FlatGeometry.ScreenCy, l.SpeakerPos.y);
    Assert.Equal(FlatGeometry.LedPos, l.LedPos);
    // 0.028 is 1.4 times the CRT layout's 0.020 brightness radius.
    Assert.Equal(0.028f, l.HitRadius(Control.Brightness), 5);
    foreach (Control c in All) {
      V3 p = l.Pos(c);
      Assert.Equal(FlatGeometry.ControlPos(c), p);
      if (c != Control.Brightness) Assert.Equal(TvGeometry.ControlHitRadius(c) * 1.4f, l.HitRadius(c), 5);
      // Each control's whole hit circle must lie beside the screen: |x| minus the hit radius must
      // exceed the screen's half width.
      Assert.True(Math.Abs(p.x) - l.HitRadius(c) > FlatGeometry.ScreenHalfW, $"{c} over the screen");
      Assert.True(l.BuildControl(c).Positions.Count > 0);
    }
    V3 up = l.Pos(Control.ChannelUp) - l.Pos(Control.ChannelDown);
    // The channel buttons, 0.044 apart on the CRT, sit 0.044 × 1.4 = 0.0616 apart here.
    Assert.Equal(0.044f * 1.4f, up.y, 4);
  }

  [Fact]
  public void Ring_CapsItsRadiusAndHas28Points() {
    // R comes out as 0.03. With 28 points, point 7 is a quarter turn, so it lies at y = R and
    // points along y = 1.
    var r = new TvGeometry.Ring(V3.Zero, 0.1f, 0.03f, 0.5f);
    Assert.Equal(0.03f, r.R);
    Assert.Equal(28, r.Count);
    V3 p = r.Point(7, out V3 o);
    Assert.Equal(0.03f, p.y, 5);
    Assert.Equal(1f, o.y, 5);
  }

  [Fact]
  public void RoundedBox_CapsCornerAndSpacesCoordinates() {
    var m = new MeshData(1);
    // Mapping u through u × 0.04 - 0.02 turns 0..1 back into -0.02..0.02. With a 0.005 corner in 2
    // steps, each side gives 0.015, a mid-arc 0.0185 (0.015 + 0.005 × sin 45°) and 0.02, so the
    // front face is 6 × 6 = 36 vertices.
    TvGeometry.RoundedBox(m, V3.Zero, new V3(0.02f, 0.02f, 0.02f), 0.005f, 2, _ => new UvRect(0, 0, 1, 1));
    // The front face comes first; its u coordinate gives back the grid coordinate.
    var xs = m.Uvs.Take(36).Select(uv => (float)Math.Round(uv.x * 0.04f - 0.02f, 4)).Distinct().OrderBy(x => x);
    Assert.Equal(new[] { -0.02f, -0.0185f, -0.015f, 0.015f, 0.0185f, 0.02f }, xs);

    var thin = new MeshData(1);
    // The 0.05 corner exceeds the 0.01 half width, yet every x stays within 0.01, so the corner is
    // capped to fit the box.
    TvGeometry.RoundedBox(thin, V3.Zero, new V3(0.01f, 0.02f, 0.02f), 0.05f, 2, _ => TvTexture.Plastic);
    Assert.All(thin.Positions, p => Assert.InRange(Math.Abs(p.x), 0f, 0.01001f));
  }

  [Fact]
  public void Screen_BulgesAndTiltsItsNormals() {
    var m = new MeshData(2);
    // Half size 0.2 by 0.1 with a 0.012 bulge, all in submesh 1, on a 25 × 25 vertex grid indexed
    // i × 25 + j.
    TvGeometry.Screen(m, V3.Zero, 0.2f, 0.1f, 0.012f);
    Assert.Empty(m.Submeshes[0]);
    V3 At(int i, int j) => m.Positions[i * 25 + j];
    Assert.Equal(0.012f, At(12, 12).z, 6);
    // The centre rises the full 0.012, the middle of the right edge half of that, and the corner
    // 0.2063 of it.
    Assert.Equal(0.006f, At(24, 12).z, 6);
    Assert.Equal(0.2f, At(24, 12).x, 6);
    Assert.Equal(0.012f * 0.2063f, At(24, 24).z, 5);
    Assert.Equal(new V3(0, 0, 1), m.Normals[12 * 25 + 12]);
    V3 n = m.Normals[24 * 25 + 12];
    // The edge normal leans outward by bulge over half width, 0.012 / 0.2 = 0.06, with no y part.
    Assert.Equal(0.012f / 0.2f, n.x / n.z, 5);
    Assert.Equal(0f, n.y, 6);
  }

  [Fact]
  public void Loft_InwardFlipsNormals() {
    var a = new TvGeometry.Ring(V3.Zero, 0.2f, 0.1f, 0.02f);
    var b = new TvGeometry.Ring(new V3(0, 0, -0.1f), 0.1f, 0.05f, 0.02f);
    MeshData o = new MeshData(1), i = new MeshData(1);
    TvGeometry.Loft(o, a, b, TvTexture.Bezel);
    // With inward: true, every normal is the exact negation of the outward one.
    TvGeometry.Loft(i, a, b, TvTexture.Bezel, inward: true);
    Assert.True(o.Normals[0].x > 0);
    Assert.Equal(o.Normals.Select(v => -v), i.Normals);
  }
}
