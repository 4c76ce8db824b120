namespace RepoTV.Model {
  // Flat-panel style: TvGeometry's control column, scaled by Scale, stood beside a 16:9 screen.
  public static class FlatGeometry {
    // Every control offset and radius is the CRT one times this.
    public const float Scale = 1.4f;
    // Screen centre height above the stand's base.
    public const float ScreenCy = 0.40f;
    // Screen half extents, 16:9, centred on x 0.
    public const float ScreenHalfW = 0.32f;
    public const float ScreenHalfH = 0.18f;
    // Front face of the thin panel.
    public const float FrontZ = 0.03f;
    // Column centre, left of the screen by enough that the scaled Volume dial stays clear of it.
    public const float ColumnX = -(ScreenHalfW + 0.14f);

    public static V3 ControlPos(TvGeometry.Control c) {
      V3 p = TvGeometry.ControlPos(c);
      return new V3(ColumnX + (p.x - TvGeometry.ColumnX) * Scale,
                    ScreenCy + (p.y - TvGeometry.BodyCenterY) * Scale, FrontZ);
    }

    public static float ControlHitRadius(TvGeometry.Control c) => TvGeometry.ControlHitRadius(c) * Scale;

    // Power LED sits 45 mm (scaled) above the Power button.
    public static V3 LedPos => ControlPos(TvGeometry.Control.Power) + new V3(0f, 0.045f * Scale, 0f);

    // The CRT shapes; the caller scales them by TvLayout.ControlScale.
    public static MeshData BuildControl(TvGeometry.Control c) => TvGeometry.BuildControl(c);
  }
}
