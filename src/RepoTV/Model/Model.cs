/*
 * Builds procedural mesh data for a TV: a rounded body with a tapered rear hood, a bezel around a
 * bulged screen, front controls, a power LED, a shuffle lever, an antenna and feet, plus per-style
 * layout records. TvGeometry.Build assembles everything into one two-submesh MeshData, with
 * submesh 0 for the body and submesh 1 for the screen. It does this by calling primitive helpers
 * (RoundedBox, Loft, Cap, FrameOnFace, FlatPanel, Cylinder, Rod, Screen) that append vertices,
 * quads and triangles to the same MeshData. Controls are built around their own origin and moved
 * into place by Append. TvLayout bundles control positions, hit radii, LED and speaker positions
 * and render resolution, and Get picks Flat for id 1 and Crt for any other id.
 */
using System;
using System.Collections.Generic;

namespace RepoTV.Model {
  public static class TvGeometry {
    /// <summary>
    /// Submesh indices: Build creates MeshData(2), writes every primitive to submesh 0 and only
    /// Screen writes to submesh 1.
    /// </summary>
    public const int SubBody = 0;
    public const int SubScreen = 1;

    // ===== SHARED =====

    // Body ← CRT PhysGrabObject cuboid 0.72 x 0.48 x 0.3. The body is base at local
    // y 0, width along X (so the dial column sits at x = -0.251).
    // Back is the top-vented rear.
    public const float Width = 0.72f;
    public const float Height = 0.48f;
    public const float FrontDepth = 0.3f;
    /// <summary>
    /// Used twice in Build: as the hood's depth behind the rear rim, and as the half-height of the
    /// first hood ring.
    /// </summary>
    public const float BackDepth = 0.2f;
    public const float FootHeight = 0.025f;
    /// <summary>
    /// Body corner radius; RoundedBox clamps it to 0.99 of the smallest half extent (0.15 here), so
    /// 0.035 is kept as is.
    /// </summary>
    public const float Corner = 0.035f;

    // Screen geometry, stretched to fill the bezel opening.
    public const float ScreenCx = 0.105f;
    /// <summary>
    /// Offset above BodyCenterY, so the screen centre sits at (0.105, 0.3) on the front face.
    /// </summary>
    public const float ScreenCy = 0.035f;
    /// <summary>
    /// Bezel outer rim adds 0.042 and the opening adds 0.022 to these half extents.
    /// </summary>
    public const float ScreenHalfW = 0.205f;
    public const float ScreenHalfH = 0.165f;

    /// <summary>
    /// Also reused in Build as the half-height of the top vent panel, and as the Crt layout's
    /// slider travel.
    /// </summary>
    public const float SliderHalfTravel = 0.06f;
    /// <summary>
    /// Build tilts the lever mesh by the on angle; with BuildShuffleLever's rotation a positive
    /// angle swings the tip downward.
    /// </summary>
    public const float LeverOnAngle = 32f;
    public const float LeverOffAngle = -32f;

    // ===== CRT VARIANT =====
    // Front panel (z=+0.15):
    //   x=-0.251  channel dial column (channel up / down / volume / power / LED)
    //   x=+0.105  screen (bezel)
    //   x=0       body center

    // Body bottom sits on the feet.
    public static float BodyBottom => FootHeight;
    /// <summary>
    /// Equals FootHeight 0.025 plus Height/2 0.24, so the body spans y 0.025 to 0.505 and rests on
    /// the feet.
    /// </summary>
    public static float BodyCenterY => 0.265f;
    /// <summary>
    /// Equal to FrontDepth/2, the front face of the body box.
    /// </summary>
    public static float FrontZ => +0.15f;
    public static float CenterZ => 0f;

    public static float ColumnX => -0.251f;
    /// <summary>
    /// Works out to x = -0.199 (inner) and x = -0.303 (outer) around the column at -0.251.
    /// </summary>
    public static float SubColLeft => ColumnX + 0.052f;  // inner / +x sub-column
    public static float SubColRight => ColumnX - 0.052f; // outer / -x sub-column

    /// <summary>
    /// Returns each control's anchor on the front face in body-local meters; any value not matched
    /// explicitly, Power included, falls to the default. Example: ChannelUp is at (-0.199, 0.265 +
    /// 0.168 = 0.433, 0.15).
    /// </summary>
    public static V3 ControlPos(Control c) {
      float bcy = BodyCenterY;
      float fz = FrontZ;
      switch (c) {
      case Control.ChannelUp: return new V3(SubColLeft, bcy + 0.168f, fz);
      case Control.ChannelDown: return new V3(SubColLeft, bcy + 0.124f, fz);
      case Control.Volume: return new V3(SubColRight, bcy + 0.150f, fz);
      case Control.Brightness: return new V3(ColumnX, bcy + 0.030f, fz);
      case Control.Shuffle: return new V3(SubColRight, bcy - 0.090f, fz);
      default: return new V3(SubColLeft, bcy - 0.090f, fz);
      }
    }

    // 3D-collider radius in local meters. Volume dial is the largest grabbable target.
    public static float ControlHitRadius(Control c) {
      // Every control but Volume gets 0.024; the Crt layout further overrides Brightness to 0.020.
      return c == Control.Volume ? 0.040f : 0.024f;
    }

    // Power LED sits 45 mm above the Power button.
    public static V3 LedPos => ControlPos(Control.Power) + new V3(0f, 0.045f, 0f);

    // Control meshes, built around the local origin and facing +z.
    public static MeshData BuildControl(Control c) {
      // One submesh only, because Append later merges every control submesh into the body's
      // submesh 0.
      var m = new MeshData(1);
      switch (c) {
      case Control.ChannelUp:
        // The box centre z equals its half depth, so the back face lies at z 0 and sits flush on
        // the panel once offset to FrontZ; the front face, at z 0.014, carries the arrow texture.
        RoundedBox(m, new V3(0, 0, 0.007f), new V3(0.020f, 0.017f, 0.007f), 0.005f, 2,
            f => f == Face.Front ? TvTexture.ButtonUp : TvTexture.ButtonCream);
        break;

      case Control.ChannelDown:
        RoundedBox(m, new V3(0, 0, 0.007f), new V3(0.020f, 0.017f, 0.007f), 0.005f, 2,
            f => f == Face.Front ? TvTexture.ButtonDown : TvTexture.ButtonCream);
        break;

      // Cylinder starts at the local origin and extends 0.02 along +z; its front rim is 0.9 of the
      // base radius, giving a slight taper.
      case Control.Volume:
        // 56 mm dia × 20 mm tall dial.
        Cylinder(m, V3.Zero, 0.028f, 0.02f, 24, TvTexture.DialDark,
                TvTexture.DialFace);
        break;

      case Control.Brightness:
        RoundedBox(m, new V3(0, 0, 0.006f), new V3(0.008f, 0.014f, 0.006f), 0.003f, 2,
          f => f == Face.Front ? TvTexture.SliderKnob : TvTexture.ButtonCream);
        break;

      case Control.Shuffle:
        RoundedBox(m, new V3(0, 0, 0.003f), new V3(0.012f, 0.018f, 0.003f), 0.002f, 2,
            _ => TvTexture.DialDark);
        break;

      // Default branch: Power and any other Control value get the red button.
      default: // Power — rounded red button.
        RoundedBox(m, new V3(0, 0, 0.008f), new V3(0.020f, 0.016f, 0.008f), 0.005f, 2,
            _ => TvTexture.ButtonRed);
        break;
      }
      return m;
    }

    // Shuffle lever: thin rounded stick, tilted about X by tiltDeg.
    public static MeshData BuildShuffleLever(float tiltDeg = 0f) {
      var m = new MeshData(1);
      // Stick centre at z 0.014 with half depth 0.012, so it spans z 0.002 to 0.026 before any
      // tilt.
      RoundedBox(m, new V3(0, 0, 0.014f), new V3(0.0045f, 0.0045f, 0.012f), 0.0025f, 2,
          _ => TvTexture.ButtonCream);
      // Rotates positions and normals by the same matrix about the X axis, in place on the built
      // mesh.
      if (tiltDeg != 0f) {
        double a = tiltDeg * Math.PI / 180.0;
        float cs = (float)Math.Cos(a), sn = (float)Math.Sin(a);
        // With the 32 degree on angle (cos 0.848, sin 0.530), the tip (0, 0, 0.026) moves to about
        // (0, -0.0138, 0.022).
        V3 Rot(V3 p) { return new V3(p.x, p.y * cs - p.z * sn, p.y * sn + p.z * cs); }
        for (int i = 0; i < m.Positions.Count; i++) {
          m.Positions[i] = Rot(m.Positions[i]);
          m.Normals[i] = Rot(m.Normals[i]);
        }
      }
      return m;
    }

    // Power LED mesh — small cylinder.
    public static MeshData BuildLed() {
      var m = new MeshData(1);
      Cylinder(m, V3.Zero, 0.006f, 0.004f, 12, TvTexture.Led, TvTexture.Led);
      return m;
    }

    /// <summary>
    /// Copies src into dst shifted by o, with normals unchanged, so src must already be oriented.
    /// Indices are rebased by dst's prior vertex count, and triangles from every src submesh land
    /// in dst submesh 0.
    /// </summary>
    public static void Append(MeshData dst, MeshData src, V3 o) {
      int baseIdx = dst.Positions.Count;
      for (int i = 0; i < src.Positions.Count; i++)
        dst.AddVertex(src.Positions[i] + o, src.Normals[i], src.Uvs[i]);
      for (int sm = 0; sm < src.Submeshes.Length; sm++) {
        foreach (int idx in src.Submeshes[sm]) dst.Submeshes[0].Add(baseIdx + idx);
      }
    }

    /// <summary>
    /// With includeControls false the controls, LED and lever are all omitted; body, hood, bezel,
    /// screen, antenna and feet are always built.
    /// </summary>
    public static MeshData Build(bool includeControls = true) {
      var m = new MeshData(2);

      // ----- Body — CRT PhysGrabObject cuboid 0.72 x 0.48 x 0.3, base at local y 0 -----
      float bodyCY = BodyCenterY;
      float frontZ = FrontZ;
      // Body box spans x plus or minus 0.36, y 0.025 to 0.505 and z -0.15 to 0.15; only the front
      // face gets the front panel texture.
      RoundedBox(m, new V3(0, bodyCY, 0f),
                 new V3(Width / 2f, Height / 2f, FrontDepth / 2f), Corner, 4,
                 f => f == Face.Front ? TvTexture.FrontPanel : TvTexture.Plastic);

      // Rear hood: two lofts tapering back to a vented cap.
      float rearRimZ = -FrontDepth / 2f + 0.005f;
      // rearRimZ is -0.145, 5 mm inside the rear face so the hood overlaps the box; bodyRearZ
      // works out to -0.345.
      float bodyRearZ = rearRimZ - BackDepth;
      // The first loft runs from the 0.3 by 0.2 rim ring to a mid ring 0.11 behind it. The second
      // loft and the cap continue from that exact mid ring, so the hood has no gap.
      Loft(m,
          new Ring(new V3(0,     bodyCY - 0.005f, rearRimZ),       FrontDepth, BackDepth, 0.050f),
          new Ring(new V3(0,     bodyCY - 0.020f, rearRimZ - 0.11f), 0.235f,      0.170f,      0.050f),
          TvTexture.Plastic);
      Loft(m,
          new Ring(new V3(0,     bodyCY - 0.020f, rearRimZ - 0.11f), 0.235f,      0.170f,      0.050f),
          new Ring(new V3(0,     bodyCY - 0.035f, bodyRearZ),        0.150f,      0.105f,      0.045f),
          TvTexture.Plastic);
      // The back cap faces -z, so Cap leaves its horizontal UV unmirrored.
      Cap(m, new Ring(new V3(0, bodyCY - 0.035f, bodyRearZ), 0.150f, 0.105f, 0.045f),
          new V3(0, 0, -1), TvTexture.BackVents);

      // Top vents, tilted slightly toward the rear.
      FlatPanel(m, new V3(0, bodyCY + 0.183f, rearRimZ - 0.075f), 0.17f, SliderHalfTravel,
                new V3(0, 1, 0.12f).Normalized, TvTexture.TopVents);

      // ----- Bezel + recessed screen on the upper front panel. -----
      var bezelC = new V3(ScreenCx, bodyCY + ScreenCy, frontZ);
      float bHw = ScreenHalfW + 0.042f, bHh = ScreenHalfH + 0.042f;            // outer = 0.247/0.207, total 0.494/0.414
      float oHw = ScreenHalfW + 0.022f, oHh = ScreenHalfH + 0.022f;            // opening 0.227/0.187 — 22 mm gray margin
      // Starts the outer lip 2 mm behind the front face so it grows out of the body surface.
      var innerBevelZ = bezelC + new V3(0, 0, -0.002f);
      // Outer bezel lip: from z 0.148 to z 0.17, shrinking 4 mm on each side.
      Loft(m,
          new Ring(innerBevelZ, bHw, bHh, 0.045f),
          new Ring(bezelC + new V3(0, 0, 0.020f), bHw - 0.004f, bHh - 0.004f, 0.043f),
          TvTexture.BezelLip);
      // Closes the front of the bezel between the opening ring and the lip's top ring; the outer
      // ring's size and radius match the lip loft's end ring.
      FrameOnFace(m, bezelC + new V3(0, 0, 0.020f),
                  oHw, oHh, 0.040f, bHw - 0.004f, bHh - 0.004f, 0.043f, TvTexture.BezelLip);
      // Recess walls run from the opening back down toward the screen; inward flips the normals
      // into the opening.
      Loft(m,
          new Ring(bezelC + new V3(0, 0, 0.020f), oHw, oHh, 0.040f),
          new Ring(bezelC + new V3(0, 0, 0.004f), ScreenHalfW + 0.004f, ScreenHalfH + 0.004f, 0.035f),
          TvTexture.Bezel, inward: true);
      // Screen edge half extents (plus 0.008) exceed the recess end ring (plus 0.004), so the
      // screen edges tuck behind the recess wall. The rim sits at z plus 0.003 and the centre
      // bulges 0.012 further.
      Screen(m, bezelC + new V3(0, 0, 0.003f), ScreenHalfW + 0.008f, ScreenHalfH + 0.008f, 0.012f);

      // ----- Controls — stacked in a column left of the screen. -----
      if (includeControls) {
        // Enum.GetValues yields the controls in declaration order; each one is built at the origin
        // and offset to its anchor.
        foreach (Control c in Enum.GetValues(typeof(Control))) {
          var cm = BuildControl(c);
          Append(m, cm, ControlPos(c));
        }
      }

      // Power LED above the Power button.
      if (includeControls) Append(m, BuildLed(), LedPos);

      // Shuffle lever on the Shuffle toggle.
      if (includeControls) Append(m, BuildShuffleLever(LeverOnAngle), ControlPos(Control.Shuffle) + new V3(0,0,0.004f));

      // ----- Antenna -----
      float antBase = 0.505f;
      // antBase 0.505 equals the body top (0.265 + 0.24); the base block spans y 0.503 to 0.531.
      var antBaseC = new V3(0f, antBase, -0.04f);
      RoundedBox(m, antBaseC + new V3(0, 0.012f, 0), new V3(0.04f, 0.014f, 0.03f), 0.012f, 3, _ => TvTexture.DialDark);
      // Two rods mirrored in x; tilt (0.53, 0.84, -0.12) is already close to unit length, and
      // normalizing makes each rod exactly 0.34 long.
      foreach (float side in new[] { +1f, -1f }) {
        var tilt = new V3(0.53f * side, 0.84f, -0.12f);
        var u = tilt.Normalized;
        V3 rodStart = antBaseC + new V3(0.018f * side, 0.022f, 0);
        V3 rodEnd = rodStart + u * 0.34f;
        Rod(m, rodStart, rodEnd, 0.0045f, 10, TvTexture.Metal);
        // A radius of 0.0089 on a 0.009 half extent survives the 0.99 clamp (0.00891), rounding
        // the tip box almost into a ball.
        RoundedBox(m, rodEnd, new V3(0.009f, 0.009f, 0.009f), 0.0089f, 3, _ => TvTexture.Metal);
      }

      // ----- Feet — 4 charcoal pads, oversized so they're unmistakable -----
      float fx = 0.29f, fz = 0.1f;
      // Rear feet are inset to x plus or minus 0.232; front feet sit at plus or minus 0.29.
      foreach (var fp in new[] { new V3(-fx, 0, fz), new V3(fx, 0, fz), new V3(-fx * 0.8f, 0, -fz), new V3(+fx * 0.8f, 0, -fz) }) {
        // Pads span y 0 to 0.033, rising 8 mm above FootHeight into the body bottom.
        RoundedBox(m, fp + new V3(0, 0.0165f, 0), new V3(0.035f, 0.0165f, 0.03f), 0.006f, 2, _ => TvTexture.Rubber);
      }
      return m;
    }

    // Open tube of `seg` sides from point `a` to point `b`.
    public static void Rod(MeshData m, V3 a, V3 b, float radius, int seg, UvRect uv) {
      // Builds a frame perpendicular to the rod. The reference axis switches to X when the rod is
      // within about 25 degrees of Y, so the cross product never degenerates.
      V3 axis = (b - a).Normalized;
      V3 n1 = Math.Abs(axis.y) < 0.9f ? new V3(0, 1, 0) : new V3(1, 0, 0);
      V3 side1 = V3.Cross(axis, n1).Normalized;
      V3 side2 = V3.Cross(axis, side1).Normalized;
      // Uses seg + 1 entries: the last ring vertex repeats the first position with u = 1, so the
      // texture does not wrap across the seam. The ends are left open.
      int[] near = new int[seg + 1], far = new int[seg + 1];
      for (int i = 0; i <= seg; i++) {
        double angle = i * 2 * Math.PI / seg;
        V3 n = side1 * (float)Math.Cos(angle) + side2 * (float)Math.Sin(angle);
        near[i] = m.AddVertex(a + n * radius,                 n, uv.Map((float)i / seg, 0));
        far[i] = m.AddVertex(b + n * radius,                 n, uv.Map((float)i / seg, 1));
      }
      for (int i = 0; i < seg; i++) m.Quad(0, near[i], near[i + 1], far[i + 1], far[i]);
    }

    /// <summary>
    /// Rounded rectangle in a plane parallel to XY, centred at C; R is clamped so it never exceeds
    /// either half extent.
    /// </summary>
    public struct Ring {
      public V3 C; public float Hw, Hh, R;
      public const int CornerSeg = 6;
      public Ring(V3 c, float hw, float hh, float r) { C = c; Hw = hw; Hh = hh; R = Math.Min(r, Math.Min(hw, hh)); }
      /// <summary>
      /// 28 points: 4 corners of 7 points each, spanning 6 steps of 15 degrees; straight edges form
      /// between one corner's last point and the next corner's first.
      /// </summary>
      public int Count => 4 * 7;
      // Outward-facing point `i` on a rounded rectangle, with `outward` set to the local radial-out direction.
      public V3 Point(int i, out V3 outward) {
        // Corners run counterclockwise in the XY plane: side 0 is (+,+) at 0 to 90 degrees, 1 is
        // (-,+), 2 is (-,-), 3 is (+,-). Example: i = 10 gives side 1, k = 3, angle 135 degrees,
        // offset R times (-0.707, 0.707) from corner (-(Hw-R), Hh-R).
        int side = i / 7, k = i % 7;
        double a = side * Math.PI / 2 + k * (Math.PI / 2) / 6;
        float dx = side == 0 || side == 3 ? 1f : -1f, dy = side == 0 || side == 1 ? 1f : -1f;
        var p = new V3(dx * (Hw - R), dy * (Hh - R), 0);
        outward = new V3((float)Math.Cos(a), (float)Math.Sin(a), 0);
        return C + p + outward * R;
      }
    }

    // --- rounded box as planar faces with per-face normals ---
    public enum Face { Front, Back, Left, Right, Top, Bottom }
    /// <summary>
    /// Each face is a grid on the flat box face. Every point is clamped to the inner box and pushed
    /// out by r along the difference, so edges become quarter-round. Each face covers its flat area
    /// plus half of each adjoining rounded edge, meeting its neighbour at 45 degrees.
    /// </summary>
    public static void RoundedBox(MeshData m, V3 c, V3 h, float r, int seg, Func<Face, UvRect> uvFor) {
      r = Math.Min(r, Math.Min(h.x, Math.Min(h.y, h.z)) * 0.99f);
      var inner = new V3(h.x - r, h.y - r, h.z - r);
      // Produces 2(seg+1) coordinates, cosine-spaced across each rounded band. Example with seg 2,
      // half 1, inn 0.8: -1, -0.941, -0.8, 0.8, 0.941, 1, so the flat middle is a single quad.
      float[] U(float half, float inn) {
        var list = new List<float>();
        for (int i = 0; i <= seg; i++) list.Add(-half + (half - inn) * (float)(1 - Math.Cos(i * Math.PI / 2 / seg)));
        for (int i = seg; i >= 0; i--) list.Add(half - (half - inn) * (float)(1 - Math.Cos(i * Math.PI / 2 / seg)));
        return list.ToArray();
      }
      void AddFace(Face f, V3 n, Func<float, float, V3> pt, float[] us, float[] vs, float uHalf, float vHalf) {
        var uv = uvFor(f);
        var idx = new int[us.Length, vs.Length];
        for (int i = 0; i < us.Length; i++)
          for (int j = 0; j < vs.Length; j++) {
            V3 p = pt(us[i], vs[j]);
            var q = new V3(Clamp(p.x, inner.x), Clamp(p.y, inner.y), Clamp(p.z, inner.z));
            V3 d = p - q;
            // In the flat interior p equals q, so the face normal is used instead of normalizing a
            // zero vector.
            V3 nn = d.Length > 1e-7f ? d.Normalized : n;
            V3 np = q + nn * r;
            // UVs are normalized over the whole face extent, rounded bands included, so 0 and 1
            // land on the face's edges.
            idx[i, j] = m.AddVertex(c + np, nn, uv.Map((us[i] + uHalf) / (2 * uHalf), (vs[j] + vHalf) / (2 * vHalf)));
          }
        for (int i = 0; i < us.Length - 1; i++)
          for (int j = 0; j < vs.Length - 1; j++)
            m.Quad(0, idx[i, j], idx[i + 1, j], idx[i + 1, j + 1], idx[i, j + 1]);
      }
      AddFace(Face.Front, new V3(0, 0, +1),
            (u, v) => new V3(-u, v, h.z), U(h.x, inner.x), U(h.y, inner.y), h.x, h.y);
      AddFace(Face.Back, new V3(0, 0, -1),
            (u, v) => new V3(+u, v, -h.z), U(h.x, inner.x), U(h.y, inner.y), h.x, h.y);
      AddFace(Face.Right, new V3(+1, 0, 0),
            (u, v) => new V3(h.x, v, u), U(h.z, inner.z), U(h.y, inner.y), h.z, h.y);
      AddFace(Face.Left, new V3(-1, 0, 0),
            (u, v) => new V3(-h.x, v, -u), U(h.z, inner.z), U(h.y, inner.y), h.z, h.y);
      AddFace(Face.Top, new V3(0, +1, 0),
            (u, v) => new V3(u, h.y, -v), U(h.x, inner.x), U(h.z, inner.z), h.x, h.z);
      AddFace(Face.Bottom, new V3(0, -1, 0),
            (u, v) => new V3(u, -h.y, v), U(h.x, inner.x), U(h.z, inner.z), h.x, h.z);
    }

    /// <summary>
    /// Symmetric clamp into the range -lim to lim.
    /// </summary>
    private static float Clamp(float v, float lim) => v < -lim ? -lim : (v > lim ? lim : v);

    // Band between two rounded rings. Normals point away from the ring axis, flipped when `inward`.
    public static void Loft(MeshData m, Ring a, Ring b, UvRect uv, bool inward = false) {
      int n = a.Count;
      var ai = new int[n + 1]; var bi = new int[n + 1];
      V3 axis = (b.C - a.C).Normalized;
      for (int i = 0; i <= n; i++) {
        V3 aP = a.Point(i % n, out V3 oa);
        V3 bP = b.Point(i % n, out _);
        // Surface normal from the band direction crossed with the ring tangent.
        V3 dir = bP - aP;
        // Cross of +z with outward gives the ring tangent, which assumes the rings lie parallel to
        // XY. Crossing the band direction with the tangent gives a normal to the band, which is
        // then flipped to agree with ring a's outward direction.
        V3 ns = V3.Cross(new V3(0, 0, 1), oa);
        ns = V3.Cross(dir, ns).Normalized;
        if (V3.Dot(ns, oa) < 0) ns = -ns;
        if (inward) ns = -ns;
        float t = (float)i / n;
        ai[i] = m.AddVertex(aP, ns, uv.Map(t, 0));
        bi[i] = m.AddVertex(bP, ns, uv.Map(t, 1));
      }
      for (int i = 0; i < n; i++) m.Quad(0, ai[i], ai[i + 1], bi[i + 1], bi[i]);
    }

    /// <summary>
    /// Triangle fan from a centre vertex around all 28 ring points, closing back to index 0.
    /// </summary>
    public static void Cap(MeshData m, Ring r, V3 normal, UvRect uv) {
      int c = m.AddVertex(r.C, normal, uv.Center);
      int count = r.Count;
      var idx = new int[count];
      for (int i = 0; i < count; i++) {
        V3 p = r.Point(i, out _);
        // Planar UV from x and y over the ring's full width and height; it is mirrored
        // horizontally when the cap faces +z.
        float v = (p.x - r.C.x) / (2 * r.Hw) + 0.5f;
        if (normal.z > 0) v = 1 - v;
        idx[i] = m.AddVertex(p, normal,
            uv.Map(v, (p.y - r.C.y) / (2 * r.Hh) + 0.5f));
      }
      for (int i = 0; i < count; i++) m.Tri(0, c, idx[i], idx[(i + 1) % count]);
    }

    // Flat annulus facing +z, between (ihw, ihh, ir) inner and (ohw, ohh, or) outer rounded rings.
    public static void FrameOnFace(MeshData m, V3 c, float ihw, float ihh, float ir,
                                   float ohw, float ohh, float @or, UvRect uv) {
      // Both rings use the same per-index angles, so point i of the inner ring pairs radially with
      // point i of the outer ring.
      var inner = new Ring(c, ihw, ihh, ir);
      var outer = new Ring(c, ohw, ohh, @or);
      int count = inner.Count;
      V3 normal = new V3(0, 0, 1);
      var iIdx = new int[count]; var oIdx = new int[count];
      for (int i = 0; i < count; i++) {
        iIdx[i] = m.AddVertex(inner.Point(i, out _), normal, uv.Map(i / (float)count, 0));
        oIdx[i] = m.AddVertex(outer.Point(i, out _), normal, uv.Map(i / (float)count, 1));
      }
      // Indices wrap by modulo, so the annulus closes without duplicating a seam vertex.
      for (int i = 0; i < count; i++) m.Quad(0, iIdx[i], iIdx[(i + 1) % count], oIdx[(i + 1) % count], oIdx[i]);
    }

    // Flat rectangular panel — used for the top vents.
    public static void FlatPanel(MeshData m, V3 c, float hw, float hh, V3 normal, UvRect uv) {
      // The panel's u axis is fixed to +x and v is normal × x. For the vent normal (0, 0.993,
      // 0.119), v is (0, 0.119, -0.993), pointing mostly toward the rear.
      var u = new V3(1, 0, 0);
      var v = V3.Cross(normal, u).Normalized;
      int a = m.AddVertex(c - u * hw - v * hh, normal, uv.Map(0, 0));
      int b = m.AddVertex(c + u * hw - v * hh, normal, uv.Map(1, 0));
      int cIx = m.AddVertex(c + u * hw + v * hh, normal, uv.Map(1, 1));
      int d = m.AddVertex(c - u * hw + v * hh, normal, uv.Map(0, 1));
      m.Quad(0, a, b, cIx, d);
    }

    /// <summary>
    /// Tapered open-backed cylinder along +z: a side band from full radius at baseC to 0.9 radius
    /// at the front, plus a fan cap. Side normals stay purely radial.
    /// </summary>
    public static void Cylinder(MeshData m, V3 baseC, float radius, float length, int seg, UvRect side, UvRect face) {
      var fwd = new V3(0, 0, 1);
      var ri = new int[seg + 1]; var pi = new int[seg + 1];
      for (int i = 0; i <= seg; i++) {
        double a = i * 2 * Math.PI / seg;
        var o = new V3((float)Math.Cos(a), (float)Math.Sin(a), 0);
        ri[i] = m.AddVertex(baseC + o * radius, o, side.Map((float)i / seg, 0));
        pi[i] = m.AddVertex(baseC + o * (radius * 0.9f) + fwd * length, o, side.Map((float)i / seg, 1));
      }
      for (int i = 0; i < seg; i++) m.Quad(0, ri[i], ri[i + 1], pi[i + 1], pi[i]);
      int c = m.AddVertex(baseC + fwd * length, fwd, face.Center);
      var cap = new int[seg];
      for (int i = 0; i < seg; i++) {
        double a = i * 2 * Math.PI / seg;
        var o = new V3((float)Math.Cos(a), (float)Math.Sin(a), 0);
        cap[i] = m.AddVertex(baseC + o * (radius * 0.9f) + fwd * length, fwd,
            face.Map(0.5f + 0.5f * (float)Math.Cos(a), 0.5f + 0.5f * (float)Math.Sin(a)));
      }
      for (int i = 0; i < seg; i++) m.Tri(0, c, cap[i], cap[(i + 1) % seg]);
    }

    // Barrel-bulged CRT screen — a squircle quad with vertices displaced along +z.
    public static void Screen(MeshData m, V3 c, float hw, float hh, float bulge) {
      // 25 by 25 vertex grid (N = 24 steps) over u and v in -1 to 1.
      const int N = 24;
      var idx = new int[N + 1, N + 1];
      for (int i = 0; i <= N; i++) {
        for (int j = 0; j <= N; j++) {
          float u = -1f + 2f * i / N;
          float v = -1f + 2f * j / N;
          float r = Math.Max(Math.Abs(u), Math.Abs(v));
          // Squircle remap with exponent 6. r is the point's square (max) radius and norm6 its
          // 6-norm, so r/norm6 pulls grid points onto rounded contours. At the corner u = v = 1 the
          // factor is 1/2^(1/6) ≈ 0.891; on edge midpoints it is 1.
          float norm6 = (float)Math.Pow(Math.Pow(Math.Abs(u), 6) + Math.Pow(Math.Abs(v), 6), 1.0 / 6);
          float sf = norm6 > 1e-6f ? r / norm6 : 1f;
          float su = u * sf, sv = v * sf;
          // rr is 0 at the centre (dz = bulge), 0.5 at edge midpoints (dz = bulge/2) and about
          // 0.794 at the remapped corners (dz about 0.206 bulge).
          float rr = (su * su + sv * sv) / 2f;
          float dz = bulge * (1f - rr);
          var p = c + new V3(su * hw, sv * hh, dz);
          // Matches the slope of dz = bulge(1 - rr) with respect to x = su·hw and y = sv·hh,
          // treating su and sv as the free variables.
          var n = new V3(bulge * su / hw, bulge * sv / hh, 1).Normalized;
          idx[i, j] = m.AddVertex(p, n,
              new V2((1 - su) / 2f, (sv + 1) / 2f));
        }
      }
      // Screen quads go to submesh 1 so the screen can use its own material.
      for (int i = 0; i < N; i++)
        for (int j = 0; j < N; j++)
          m.Quad(1, idx[i, j], idx[i + 1, j], idx[i + 1, j + 1], idx[i, j + 1]);
    }

    /// <summary>
    /// Declaration order sets the order in which Build appends the controls.
    /// </summary>
    public enum Control { ChannelUp, ChannelDown, Volume, Power, Shuffle, Brightness }
  }

  // Per-art-style positions of the front panel controls.
  public sealed class TvLayout {
    public int Id;
    /// <summary>
    /// Maps a control to its local anchor; Crt uses TvGeometry.ControlPos and Flat uses
    /// FlatGeometry.ControlPos.
    /// </summary>
    public Func<TvGeometry.Control, V3> Pos;
    public Func<TvGeometry.Control, float> HitRadius;
    public V3 LedPos;
    public float SliderHalfTravel;
    public V3 SpeakerPos;
    /// <summary>
    /// Crt uses 640 by 480 and Flat uses 1280 by 720.
    /// </summary>
    public int RenderWidth, RenderHeight;

    /// <summary>
    /// Only 1 selects Flat; 0, negatives and every other id fall back to Crt.
    /// </summary>
    public static TvLayout Get(int id) => id == 1 ? Flat : Crt;

    // CRT (id 0): column of controls left of the screen, built by TvGeometry.BuildControl.
    public static readonly TvLayout Crt = new TvLayout {
      Id = 0,
      Pos = TvGeometry.ControlPos,
      HitRadius = c => c == TvGeometry.Control.Brightness ? 0.020f : TvGeometry.ControlHitRadius(c),
      LedPos = TvGeometry.LedPos,
      SliderHalfTravel = TvGeometry.SliderHalfTravel,
      SpeakerPos = new V3(0f, TvGeometry.BodyCenterY, 0.10f),
      RenderWidth = 640, RenderHeight = 480,
    };

    // Flat (id 1): controls from FlatGeometry, scaled up, with a 720p screen.
    public static readonly TvLayout Flat = new TvLayout {
      Id = 1,
      Pos = FlatGeometry.ControlPos,
      BuildControl = FlatGeometry.BuildControl,
      HitRadius = c => c == TvGeometry.Control.Brightness ? 0.020f * FlatGeometry.Scale : FlatGeometry.ControlHitRadius(c),
      LedPos = FlatGeometry.LedPos,
      SliderHalfTravel = 0.084f,
      ControlScale = FlatGeometry.Scale,
      SpeakerPos = new V3(0f, FlatGeometry.ScreenCy, 0f),
      RenderWidth = 1280, RenderHeight = 720,
    };

    /// <summary>
    /// This default runs before the object initializers above, so Flat's BuildControl assignment
    /// replaces it while Crt keeps TvGeometry.BuildControl.
    /// </summary>
    public Func<TvGeometry.Control, MeshData> BuildControl = TvGeometry.BuildControl; // overridden per style
    /// <summary>
    /// Defaults to 1 for Crt; Flat sets it to FlatGeometry.Scale.
    /// </summary>
    public float ControlScale = 1f;
  }

}
