namespace RepoTV.Model {
  // One rectangle of the texture atlas.
  public struct UvRect {
    public float U0, V0, U1, V1;

    public UvRect(float u0, float v0, float u1, float v1) { U0 = u0; V0 = v0; U1 = u1; V1 = v1; }

    // Maps 0..1 coordinates into the rectangle.
    public V2 Map(float u, float v) => new V2(U0 + (U1 - U0) * u, V0 + (V1 - V0) * v);
    public V2 Center => Map(0.5f, 0.5f);
  }

  // The TV atlas: a 4 x 4 grid of equal cells, one cell a material, row by row from the bottom left.
  public static class TvTexture {
    public static readonly UvRect FrontPanel = Cell(0);
    public static readonly UvRect Plastic = Cell(1);
    public static readonly UvRect BackVents = Cell(2);
    public static readonly UvRect TopVents = Cell(3);
    public static readonly UvRect BezelLip = Cell(4);
    public static readonly UvRect Bezel = Cell(5);
    public static readonly UvRect ButtonUp = Cell(6);
    public static readonly UvRect ButtonDown = Cell(7);
    public static readonly UvRect ButtonCream = Cell(8);
    public static readonly UvRect ButtonRed = Cell(9);
    public static readonly UvRect DialDark = Cell(10);
    public static readonly UvRect DialFace = Cell(11);
    public static readonly UvRect SliderKnob = Cell(12);
    public static readonly UvRect Led = Cell(13);
    public static readonly UvRect Metal = Cell(14);
    public static readonly UvRect Rubber = Cell(15);

    private static UvRect Cell(int i) {
      float u = i % 4 * 0.25f, v = i / 4 * 0.25f;
      return new UvRect(u, v, u + 0.25f, v + 0.25f);
    }
  }
}
