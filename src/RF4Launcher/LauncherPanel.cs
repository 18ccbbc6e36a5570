using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Text.Json;
using Glubina.Access;
using Glubina.Fishing;
namespace RF4Launcher;

// The panel's state, frame, drawing primitives and input.
sealed partial class Launcher : Form
{
  const int OverlayWidth = 960, OverlayHeight = 592, WaterPageSize = 18,
    WindowRadius = 18, PanelRadius = 14;
  internal static readonly Font Tiny = new(FontFamily.GenericSansSerif, 10, GraphicsUnit.Pixel),
    Small = new(FontFamily.GenericSansSerif, 12, GraphicsUnit.Pixel),
    Medium = new(FontFamily.GenericSansSerif, 13, FontStyle.Bold, GraphicsUnit.Pixel),
    Body = new(FontFamily.GenericSansSerif, 14, GraphicsUnit.Pixel),
    Section = new(FontFamily.GenericSansSerif, 16, FontStyle.Bold, GraphicsUnit.Pixel);
  static readonly Color Background = BrandTheme.Background, Card = BrandTheme.Card,
    Line = BrandTheme.Line, Ink = BrandTheme.Ink, Muted = BrandTheme.Muted, Dim = BrandTheme.Dim,
    Accent = BrandTheme.Accent, AccentText = BrandTheme.AccentText, Red = BrandTheme.Red;
  static readonly RectangleF CloseButtonBounds = new(906, 26, 34, 34),
    SpotMapBox = new(172, 111, 412, 412);
  static readonly string[] IconNames =
    ["chevron-down", "chevron-left", "chevron-right", "refresh", "map", "pin"];
  static readonly HttpClient spotsHttp = new();

  Settings cfg = new();
  Page page;
  bool desktopMode, panelRequested, exitRequested, interfacePreview, startupUpdateChecked;
  readonly System.Windows.Forms.Timer timer = new() { Interval = 250 };
  readonly NotifyIcon? tray;
  readonly string root = RuntimeFiles.DataDirectory;
  string[] iniLines = [], fishingLog = [];
  long fishingLogStamp;
  bool showSettings, journalErrorsOnly, fishingActive, fishingStarting;
  string currentMap = "", mapFilter = "", servicesMap = "";
  readonly List<RemoteService> remoteServices = [];
  int selectedService;
  VisionObject[] visionObjects = [];
  int[] observedHooks = [];
  bool connected, featuresConnected, protectionEnabled, speedKnown, speedEnabled, worldKnown;
  int protectionHandlers, protectionChecks, worldMode, menuKeyError;
  float currentSpeed = 1;
  AccessLease? accessLease;
  long leaseReceivedAt;
  string? captureTarget;
  Form? editDialog;
  TeleportPoint? pendingDelete;

  FishingMap[] waters = [];
  FishingMap? water;
  Image? waterImage;
  SpotRanking? ranking;
  int spotIndex, waterOffset;
  bool allTime, zoomSpot, choosingWater, rankingFailed, imageFailed;
  CancellationTokenSource? spotRequest;

  LauncherRelease? availableLauncherRelease;
  string launcherUpdateMessage = "";
  bool launcherUpdateError;
  CancellationTokenSource? launcherUpdateCancellation;

  Graphics? canvas;
  float scaleX = 1, scaleY = 1;
  readonly List<Hit> hitTargets = [];
  readonly List<Hint> hints = [];
  PointF pointer = new(-1, -1), hintPointer;
  PointF? previewPointer;
  Hit? pressed;
  Hint? activeHint;
  long hintSince;
  object? draggedSlider;
  Point? panelDragStart;

  readonly List<Notification> notifications = [];
  NotificationWindow? notificationWindow;
  string? lastToast;
  long lastToastAt;

  // The preview keeps the form isolated: no config, settings file, tray or timer.
  internal Launcher(bool preview)
  {
    ConfigureBrandPreview();
    interfacePreview = preview;
    if (preview) return;
    cfg = LoadSettings();
    if (File.Exists(IniPath)) iniLines = File.ReadAllText(IniPath).Split('\n');
    StartPosition = FormStartPosition.Manual;
    tray = new() { Icon = SystemIcons.Application, Text = "Glubina", Visible = true,
      ContextMenu = new([new(T("Выход", "Exit"), (_, _) => ExitLauncher())]) };
    tray.MouseClick += (_, e) => { if (e.Button == MouseButtons.Left) OpenPanel(GameForeground()); };
    timer.Tick += (_, _) => Tick();
    timer.Start();
    OpenPanel(GameForeground());
  }

  static Uri StoreEndpoint() => new(Environment.GetEnvironmentVariable("GLUBINA_STORE")
    is { Length: > 0 } store ? store : "https://glubina.invalid/");

  static Settings LoadSettings()
  {
    if (!File.Exists(RuntimeFiles.ConfigPath)) return new();
    try { return ParseSettings(File.ReadAllText(RuntimeFiles.ConfigPath)); }
    catch (JsonException error) { LauncherLog.Error("Read config", error); return new(); }
  }

  void Save() => File.WriteAllText(ConfigPath, JsonSerializer.Serialize(cfg));

  void Tick()
  {
    CheckStartupUpdate();
    UpdateNotifications();
    SyncVisibility(GameForeground());
    if (!desktopMode) PositionPanel(true);
    ReadFishingLog();
    if (activeHint != null) Invalidate();
  }

  void Notify(string message, bool error)
  {
    AddNotification(message, error);
    UpdateNotifications();
  }

  protected override void OnFormClosed(FormClosedEventArgs e)
  {
    tray?.Dispose();
    notificationWindow?.Dispose();
    base.OnFormClosed(e);
  }

  bool GameForeground()
  {
    var window = Native.GetForegroundWindow();
    if (window == IntPtr.Zero) return false;
    Native.GetWindowThreadProcessId(window, out var id);
    try
    {
      using var process = Process.GetProcessById((int)id);
      return process.ProcessName.Equals("rf4_x64", StringComparison.OrdinalIgnoreCase);
    }
    catch (ArgumentException) { return false; }
  }

  // The game's window when it is in front, else the screen's work area.
  Rectangle GameBounds() => GameForeground()
    && Native.GetWindowRect(Native.GetForegroundWindow(), out var rect)
    ? Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom)
    : Screen.PrimaryScreen.WorkingArea;

  void SyncVisibility(bool gameActive)
  {
    var show = panelRequested && (desktopMode || gameActive || ContainsFocus || editDialog != null);
    if (show != Visible) Visible = show;
  }

  // Over the game the panel is centred on its window, scaled down to fit.
  void PositionPanel(bool visibleOnly)
  {
    if (visibleOnly && !Visible) return;
    var area = GameBounds();
    var scale = Math.Min(1, Math.Min(area.Width / (double)OverlayWidth,
      area.Height / (double)OverlayHeight));
    Bounds = FitDesktopBounds(null, area,
      new((int)(OverlayWidth * scale), (int)(OverlayHeight * scale)));
  }

  void UpdateCursorClip(bool clip) => Cursor.Clip = clip ? Bounds : Rectangle.Empty;

  void UpdateWindowRegion()
  {
    using var path = RoundedPath(new(0, 0, Width, Height), WindowRadius * Width / (float)OverlayWidth);
    Region = new(path);
  }

  // Shortcut as RegisterHotKey takes it: (modifiers, virtual key).
  (int Modifiers, int Key) MenuShortcuts(bool overlay)
  {
    var keys = (Keys)cfg.MenuKey;
    var modifiers = (keys.HasFlag(Keys.Alt) ? 1 : 0) | (keys.HasFlag(Keys.Control) ? 2 : 0)
      | (keys.HasFlag(Keys.Shift) ? 4 : 0) | (overlay ? Native.MOD_NOREPEAT : 0);
    return (modifiers, (int)(keys & Keys.KeyCode));
  }

  void UpdateMenuHotKey((int Modifiers, int Key) shortcut)
  {
    Native.UnregisterHotKey(Handle, 1);
    menuKeyError = shortcut.Key == 0 || Native.RegisterHotKey(Handle, 1, shortcut.Modifiers,
      shortcut.Key) ? 0 : Marshal.GetLastWin32Error();
    Invalidate();
  }

  protected override void WndProc(ref Message m)
  {
    if (desktopMode && HandleDesktopFrame(ref m)) return;
    if (m.Msg == Native.WM_HOTKEY && m.WParam == (IntPtr)1)
    {
      if (Visible) HidePanel();
      else OpenPanel(GameForeground());
      return;
    }
    base.WndProc(ref m);
  }

  protected override void OnMove(EventArgs e)
  {
    base.OnMove(e);
    RememberDesktopBounds();
  }

  protected override void OnResize(EventArgs e)
  {
    base.OnResize(e);
    RememberDesktopBounds();
    UpdateWindowRegion();
    Invalidate();
  }

  PointF Logical(Point point) => new(point.X / scaleX, point.Y / scaleY);

  bool PanelDragArea(PointF point) => point.Y < 88 && !CloseButtonBounds.Contains(point);

  protected override void OnMouseMove(MouseEventArgs e)
  {
    base.OnMouseMove(e);
    if (panelDragStart is { } start)
      Location = new(Cursor.Position.X - start.X, Cursor.Position.Y - start.Y);
    pointer = Logical(e.Location);
    TrackHintPointer(pointer);
    Invalidate();
  }

  protected override void OnMouseDown(MouseEventArgs e)
  {
    base.OnMouseDown(e);
    pointer = Logical(e.Location);
    if (PanelDragArea(pointer)) panelDragStart = new(Cursor.Position.X - Left, Cursor.Position.Y - Top);
    else pressed = hitTargets.FindLast(hit => hit.Box.Contains(pointer));
    Invalidate();
  }

  protected override void OnMouseUp(MouseEventArgs e)
  {
    base.OnMouseUp(e);
    var hit = pressed;
    pressed = null;
    panelDragStart = null;
    if (hit != null && hit.Box.Contains(Logical(e.Location))) hit.Action();
    Invalidate();
  }

  protected override void OnMouseLeave(EventArgs e)
  {
    base.OnMouseLeave(e);
    pointer = new(-1, -1);
    Invalidate();
  }

  protected override void OnKeyDown(KeyEventArgs e)
  {
    base.OnKeyDown(e);
    if (e.KeyCode == Keys.Escape) CancelEdit();
    else if (captureTarget != null && e.KeyCode is not (Keys.ControlKey or Keys.ShiftKey or Keys.Menu))
    {
      var menu = captureTarget == "menu";
      if (menu) cfg.MenuKey = (int)e.KeyData;
      else cfg.StartKey = (int)e.KeyData;
      CancelEdit();
      Save();
      if (menu) UpdateMenuHotKey(MenuShortcuts(!desktopMode));
    }
  }

  void BeginBinding(string action)
  {
    CancelEdit();
    captureTarget = action;
    Focus();
  }

  void CancelEdit()
  {
    captureTarget = null;
    pendingDelete = null;
    if (editDialog is { } dialog)
    {
      editDialog = null;
      if (dialog.Modal) dialog.DialogResult = DialogResult.Cancel;
      else dialog.Dispose();
    }
    Invalidate();
  }

  // A small modal text dialog; OK hands the text to accepted. The preview only builds it.
  void Edit(string title, string value, Action<string> accepted, Predicate<string>? valid)
  {
    CancelEdit();
    var box = new TextBox { Text = value, Bounds = new(16, 40, 328, 24) };
    var ok = new Button { Text = "OK", Bounds = new(164, 82, 86, 30), DialogResult = DialogResult.OK,
      Enabled = valid?.Invoke(value) ?? true, FlatStyle = FlatStyle.Flat, ForeColor = Ink };
    var cancel = new Button { Text = T("Отмена", "Cancel"), Bounds = new(258, 82, 86, 30),
      DialogResult = DialogResult.Cancel, FlatStyle = FlatStyle.Flat, ForeColor = Ink };
    box.TextChanged += (_, _) => ok.Enabled = valid?.Invoke(box.Text) ?? true;
    ok.Click += (_, _) => accepted(box.Text);
    var dialog = editDialog = new Form { Text = title, ClientSize = new(360, 124),
      FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent,
      MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, BackColor = Card,
      AcceptButton = ok, CancelButton = cancel };
    dialog.Controls.AddRange([new Label { Text = title, Bounds = new(16, 12, 328, 22),
      ForeColor = Muted }, box, ok, cancel]);
    if (interfacePreview) return;
    dialog.ShowDialog(this);
    dialog.Dispose();
    if (editDialog == dialog) editDialog = null;
    Invalidate();
  }

  // Index, key and value of each key=value line of iniLines.
  List<(int Line, string Key, string Value)> IniEntries()
  {
    var entries = new List<(int Line, string Key, string Value)>();
    for (var i = 0; i < iniLines.Length; i++)
    {
      var line = iniLines[i].Trim();
      var split = line.IndexOf('=');
      if (split > 0 && line[0] is not (';' or '#' or '['))
        entries.Add((i, line.Substring(0, split).Trim(), line.Substring(split + 1).Trim()));
    }
    return entries;
  }

  void EditSetting(int line, string key, string value) => Edit(key, value, text =>
  {
    iniLines[line] = key + "=" + text.Trim();
    File.WriteAllText(IniPath, string.Join("\n", iniLines));
  }, null);

  void ReadFishingLog()
  {
    var file = new FileInfo(FishingLogPath);
    var stamp = file.Exists ? file.LastWriteTimeUtc.Ticks + file.Length : 0;
    if (stamp == fishingLogStamp) return;
    fishingLogStamp = stamp;
    try
    {
      using var reader = new StreamReader(new FileStream(file.FullName, FileMode.Open,
        FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
      fishingLog = reader.ReadToEnd().Split(['\n', '\r'], StringSplitOptions.RemoveEmptyEntries);
    }
    catch (IOException) { fishingLog = []; }
    Invalidate();
  }

  protected override void OnPaint(PaintEventArgs e)
  {
    canvas = e.Graphics;
    scaleX = ClientSize.Width / (float)OverlayWidth;
    scaleY = ClientSize.Height / (float)OverlayHeight;
    canvas.ScaleTransform(scaleX, scaleY);
    canvas.SmoothingMode = SmoothingMode.AntiAlias;
    canvas.TextRenderingHint = TextRenderingHint.AntiAlias;
    if (previewPointer is { } preview) pointer = preview;
    hitTargets.Clear();
    hints.Clear();
    Fill(new(0, 0, OverlayWidth, OverlayHeight), Background);
    DrawFrame();
    switch (page)
    {
      case Page.Fishing: DrawFishing(); break;
      case Page.Spots: DrawFishingSpots(); break;
      case Page.Teleport: DrawTeleport(); break;
      case Page.Services: DrawServices(); break;
      case Page.Analytics: DrawAnalytics(); break;
      case Page.Hotkeys: DrawHotkeys(); break;
      case Page.Access: DrawAccess(); break;
      case Page.Status: DrawStatus(); break;
    }
    if (pendingDelete != null) DrawDelete();
    DrawCloseButton();
    DrawHint();
    canvas = null;
  }

  void Fill(RectangleF box, Color color)
  {
    using var brush = new SolidBrush(color);
    canvas!.FillRectangle(brush, box);
  }

  void Round(RectangleF box, Color fill, Color? border, float radius)
  {
    using var path = RoundedPath(box, radius);
    using var brush = new SolidBrush(fill);
    canvas!.FillPath(brush, path);
    if (border is not { } color) return;
    using var pen = new Pen(color);
    canvas.DrawPath(pen, path);
  }

  void Dot(float x, float y, Color color, float diameter)
  {
    using var brush = new SolidBrush(color);
    canvas!.FillEllipse(brush, x, y, diameter, diameter);
  }

  internal static GraphicsPath RoundedPath(RectangleF rect, float radius)
  {
    var path = new GraphicsPath();
    var d = Math.Min(radius * 2, Math.Min(rect.Width, rect.Height));
    // Counter-clockwise: libgdiplus excludes clockwise paths from a clip wrongly.
    path.AddArc(rect.X, rect.Y, d, d, 270, -90);
    path.AddArc(rect.X, rect.Bottom - d, d, d, 180, -90);
    path.AddArc(rect.Right - d, rect.Bottom - d, d, d, 90, -90);
    path.AddArc(rect.Right - d, rect.Y, d, d, 0, -90);
    path.CloseFigure();
    return path;
  }

  void TextAt(string text, RectangleF box, Color color, Font? font, StringAlignment alignment)
  {
    using var brush = new SolidBrush(color);
    using var format = new StringFormat(StringFormatFlags.NoWrap) { Alignment = alignment,
      LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter };
    canvas!.DrawString(text, font ?? Body, brush, box, format);
  }

  void Paragraph(string text, RectangleF box, Color color, Font? font = null)
  {
    using var brush = new SolidBrush(color);
    using var format = new StringFormat { Trimming = StringTrimming.EllipsisWord };
    canvas!.DrawString(text, font ?? Body, brush, box, format);
  }

  float TextWidth(string text, Font font) => canvas!.MeasureString(text, font).Width;

  Font PixelFont(Font font) => new(font.FontFamily, font.Size * scaleY, font.Style, GraphicsUnit.Pixel);

  // A null action draws the button disabled.
  void ActionButton(RectangleF box, string text, Action? action, bool accent = false,
    bool danger = false, string? icon = null, string? help = null, bool selected = false)
  {
    var hover = action != null && box.Contains(pointer);
    Round(box, action == null ? Card : accent ? Accent : danger ? Red : selected ? BrandTheme.Row
      : hover ? Line : Card, selected ? Accent : BrandTheme.ControlLine, 8);
    var ink = action == null ? Dim : accent || danger ? BrandTheme.AccentInk
      : selected ? AccentText : Ink;
    var label = box;
    if (icon != null)
    {
      DrawIcon(icon, new(text.Length == 0 ? box.X + box.Width / 2 : box.X + 16,
        box.Y + box.Height / 2), ink);
      label = new(box.X + 24, box.Y, box.Width - 28, box.Height);
    }
    TextAt(text, label, ink, Small, StringAlignment.Center);
    if (action != null) hitTargets.Add(new(box, action));
    if (help != null) AddHint(box, help);
  }

  void CardBox(RectangleF box, string title, string? icon = null)
  {
    Round(box, Card, Line, PanelRadius);
    if (title.Length == 0) return;
    if (icon != null) DrawIcon(icon, new(box.X + 26, box.Y + 24), AccentText);
    TextAt(title, new(box.X + (icon == null ? 16 : 42), box.Y + 8, box.Width - 60, 32), Ink,
      Section, StringAlignment.Near);
  }

  // A modal sheet: it dims the page and takes its clicks and hints away.
  void Sheet(RectangleF box, string title)
  {
    hitTargets.Clear();
    hints.Clear();
    Fill(new(0, 0, OverlayWidth, OverlayHeight), Color.FromArgb(150, 0, 0, 0));
    Round(box, Card, Accent, PanelRadius);
    TextAt(title, new(box.X + 21, box.Y + 14, box.Width - 42, 34), Ink, Section, StringAlignment.Near);
  }

  void DrawListRow(RectangleF box, bool selected, bool even) => Round(box, selected ? BrandTheme.Row
    : even ? Color.FromArgb(255, 0x19, 0x23, 0x2D) : Card, selected ? Accent : null, 6);

  void DrawIcon(string name, PointF c, Color color)
  {
    using var pen = new Pen(color, 1.8f) { StartCap = LineCap.Round, EndCap = LineCap.Round,
      LineJoin = LineJoin.Round };
    PointF P(float x, float y) => new(c.X + x, c.Y + y);
    switch (name)
    {
      case "chevron-down": canvas!.DrawLines(pen, [P(-5, -2.5f), P(0, 2.5f), P(5, -2.5f)]); break;
      case "chevron-left": canvas!.DrawLines(pen, [P(2.5f, -5), P(-2.5f, 0), P(2.5f, 5)]); break;
      case "chevron-right": canvas!.DrawLines(pen, [P(-2.5f, -5), P(2.5f, 0), P(-2.5f, 5)]); break;
      case "refresh":
        canvas!.DrawArc(pen, c.X - 6, c.Y - 6, 12, 12, -50, 290);
        canvas.DrawLines(pen, [P(0.5f, -8), P(4, -4.6f), P(-0.5f, -3)]);
        break;
      case "map":
        canvas!.DrawPolygon(pen, [P(-7, -5), P(-2, -7), P(2, -5), P(7, -7), P(7, 5), P(2, 7),
          P(-2, 5), P(-7, 7)]);
        canvas.DrawLine(pen, P(-2, -7), P(-2, 5));
        canvas.DrawLine(pen, P(2, -5), P(2, 7));
        break;
      case "pin":
        canvas!.DrawEllipse(pen, c.X - 3, c.Y - 6, 6, 6);
        canvas.DrawLines(pen, [P(-5.5f, -3), P(0, 7), P(5.5f, -3)]);
        canvas.DrawArc(pen, c.X - 5.5f, c.Y - 8.5f, 11, 11, 160, 220);
        break;
    }
  }

  void RenderIconCatalog(string path)
  {
    using var bitmap = new Bitmap(IconNames.Length * 120, 110);
    using var graphics = canvas = Graphics.FromImage(bitmap);
    graphics.SmoothingMode = SmoothingMode.AntiAlias;
    graphics.Clear(Background);
    for (var i = 0; i < IconNames.Length; i++)
    {
      graphics.ScaleTransform(3, 3);
      DrawIcon(IconNames[i], new(i * 40 + 20, 15), Ink);
      graphics.ResetTransform();
      TextAt(IconNames[i], new(i * 120, 74, 120, 24), Muted, Small, StringAlignment.Center);
    }
    canvas = null;
    bitmap.Save(path, ImageFormat.Png);
  }

  void RenderNotificationPreview(string path)
  {
    using var window = new NotificationWindow();
    window.UpdateMessages([new(T("Точка «Тихая заводь» сохранена.", "Point “Quiet backwater” saved."),
      false, 0), new(T("Сервер Glubina недоступен.", "The Glubina server is unavailable."), true, 0)],
      Russian, new(0, 0, 336, 144), false);
    using var bitmap = new Bitmap(window.Width, window.Height);
    window.DrawToBitmap(bitmap, new(Point.Empty, bitmap.Size));
    bitmap.Save(path, ImageFormat.Png);
  }
}
