namespace RF4Launcher;

static class BrandTheme
{
  public static readonly Color Background = Rgb(0x0E141B), Rail = Rgb(0x0A1016),
    Card = Rgb(0x151E27), Row = Rgb(0x1C2833), Line = Rgb(0x26333F),
    ControlLine = Rgb(0x2F3E4C), MarkBorder = Rgb(0x3A4A5A), Ink = Rgb(0xE6EDF3),
    Muted = Rgb(0x9AA8B5), Dim = Rgb(0x66737F), Accent = Rgb(0x3FB6C9),
    AccentText = Rgb(0x7FD6E3), AccentInk = Rgb(0x06202A), Red = Rgb(0xE5534B),
    RedBackground = Rgb(0x3A1D1F);

  static Color Rgb(int rgb) => Color.FromArgb(255, Color.FromArgb(rgb));
}
