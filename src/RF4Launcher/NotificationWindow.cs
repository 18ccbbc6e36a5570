/*
 * Draws notifications as rounded cards, one under another. UpdateMessages replaces the whole list,
 * sizes the window to 64 px per item, anchors it 16 px in from the area's bottom right, repaints,
 * and shows the window only when asked; it never hides it. OnPaint gives each card an error or
 * accent colour, a title and the message.
 */
namespace RF4Launcher;

// A borderless topmost window that stacks the messages in the bottom right of an area.
sealed class NotificationWindow : Form
{
  const int ItemWidth = 320, ItemHeight = 64, Gap = 16;
  Notification[] items = [];
  bool russian;

  public NotificationWindow()
  {
    FormBorderStyle = FormBorderStyle.None;
    ShowInTaskbar = false;
    TopMost = true;
    StartPosition = FormStartPosition.Manual;
    BackColor = BrandTheme.Background;
    DoubleBuffered = true;
  }

  /// <summary>
  /// Showing the window does not activate it, so focus stays where it was.
  /// </summary>
  protected override bool ShowWithoutActivation => true;

  public void UpdateMessages(Notification[] items, bool russian, Rectangle area, bool show)
  {
    this.items = items;
    this.russian = russian;
    var height = items.Length * ItemHeight;
    // Example: area 0,0,1920,1080 with three items gives height 192 and bounds 1584,872,320,192;
    // with no items the height is 0.
    Bounds = new(area.Right - ItemWidth - Gap, area.Bottom - height - Gap, ItemWidth, height);
    Invalidate();
    if (show && !Visible) Show();
  }

  protected override void OnPaint(PaintEventArgs e)
  {
    var g = e.Graphics;
    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
    for (var i = 0; i < items.Length; i++)
    {
      // Each card is 57 px tall, leaving 7 px between cards; the width of 319 keeps the outline's
      // right edge inside the window.
      var box = new RectangleF(0, i * ItemHeight, ItemWidth - 1, ItemHeight - 7);
      var color = items[i].Error ? BrandTheme.Red : BrandTheme.Accent;
      using (var path = Launcher.RoundedPath(box, 9))
      using (var fill = new SolidBrush(items[i].Error ? BrandTheme.RedBackground : BrandTheme.Row))
      using (var pen = new Pen(color))
      {
        g.FillPath(fill, path);
        g.DrawPath(pen, path);
      }
      using var title = new SolidBrush(color);
      using var ink = new SolidBrush(BrandTheme.Ink);
      // Errors are titled in the chosen language, other messages with the brand name; the message
      // gets a 32 px box and is clipped past that.
      g.DrawString(items[i].Error ? russian ? "Ошибка" : "Error" : "Glubina", Launcher.Small, title,
        new RectangleF(12, box.Y + 6, ItemWidth - 24, 16));
      g.DrawString(items[i].Message, Launcher.Small, ink, new RectangleF(12, box.Y + 22, ItemWidth - 24, 32));
    }
  }
}
