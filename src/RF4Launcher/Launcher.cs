/*
 * Switches the launcher form between a taskbar desktop window and a topmost in-game overlay, and
 * saves and restores the desktop window's position. It loads a map list, a per-map spot ranking
 * and a map image from the store endpoint, with one cancellable request at a time. It also handles
 * hit testing for the borderless frame, draws the close button, and keeps a short list of expiring
 * notifications. In preview mode it fills the form with demo data and renders each page, state and
 * language to PNG files.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows.Forms;
using Glubina.Access;
using Glubina.Fishing;
namespace RF4Launcher;

sealed partial class Launcher : Form
{
  /// <summary>
  /// Saves only normal-state, non-empty desktop geometry that has actually changed, so overlay
  /// placement, minimized or maximized bounds and unchanged moves never reach the config or trigger
  /// Save.
  /// </summary>
  void RememberDesktopBounds()
  {
    if (desktopMode && Visible && WindowState == FormWindowState.Normal
        && Width > 0 && Height > 0 && cfg.DesktopBounds != Bounds)
    {
      cfg.DesktopBounds = Bounds;
      Save();
    }
  }

  // Saved bounds that still touch the work area keep their position, clamped
  // inside it. Missing or stale bounds are centred in the work area.
  static Rectangle FitDesktopBounds(Rectangle? saved, Rectangle work, Size size)
  {
    var stored = saved ?? Rectangle.Empty;
    // Example: with work area (0,0,1920,1040) and size 1000x600, missing bounds centre at
    // (460,220), and saved X 1500 clamps to 920. Math.Clamp needs work.Right - size.Width to be at
    // least work.Left, which SetDesktopMode keeps by scaling the window to fit the work area.
    if (stored.Width <= 0 || stored.Height <= 0 || !stored.IntersectsWith(work))
      return new(work.X + (work.Width - size.Width) / 2, work.Y + (work.Height - size.Height) / 2,
        size.Width, size.Height);
    return new(
      Math.Clamp(stored.X, work.Left, work.Right - size.Width),
      Math.Clamp(stored.Y, work.Top, work.Bottom - size.Height),
      size.Width, size.Height);
  }

  /// <summary>
  /// gameActive picks overlay mode and its absence picks desktop mode. Requests made during exit
  /// are ignored, and an open edit dialog is only brought forward.
  /// </summary>
  void OpenPanel(bool gameActive)
  {
    if (exitRequested) return;
    if (editDialog != null) { editDialog.Activate(); return; }
    var desktop = !gameActive;
    // Hides first when the mode flips, so that HidePanel cancels edits and releases the cursor
    // clip before the geometry changes.
    if (Visible && desktopMode != desktop) HidePanel();
    SetDesktopMode(desktop);
    // Brings Visible back in line with the native window state, so that SyncVisibility can show
    // the window again.
    if (Visible && !Native.IsWindowVisible(Handle)) Hide();
    panelRequested = true;
    if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
    SyncVisibility(gameActive);
    // Preview rendering must not take focus or clip the real cursor.
    if (interfacePreview) return;
    if (desktopMode) Activate();
    else UpdateCursorClip(true);
  }

  /// <summary>
  /// Clears the request before SyncVisibility, so visibility follows only whether the game is in
  /// the foreground.
  /// </summary>
  void HidePanel()
  {
    panelRequested = false;
    CancelEdit();
    SyncVisibility(GameForeground());
    UpdateCursorClip(false);
  }

  void ExitLauncher()
  {
    // The flag is set before Close so that OpenPanel refuses any reopen request that arrives while
    // closing. Cancelling the modal lets its ShowDialog return.
    exitRequested = true;
    if (editDialog != null) editDialog.DialogResult = DialogResult.Cancel;
    Close();
  }

  protected override void OnDeactivate(EventArgs e)
  {
    base.OnDeactivate(e);
    // In desktop mode, losing focus abandons a capture in progress so it cannot catch input meant
    // for another window.
    if (desktopMode && captureTarget != null) CancelEdit();
  }

  void SetDesktopMode(bool desktop)
  {
    // The hotkey is released before the switch and registered again for the new mode only while
    // the timer runs.
    if (desktopMode == desktop) return;
    UpdateMenuHotKey((0, 0));
    // Leaves any minimized or maximized state before the bounds change for the new mode.
    if (desktopMode) WindowState = FormWindowState.Normal;
    desktopMode = desktop;
    TopMost = !desktop;
    FormBorderStyle = FormBorderStyle.None;
    MinimizeBox = MaximizeBox = false;
    ShowInTaskbar = desktop;
    // Preview mode keeps full opacity so rendered images are not blended.
    if (!interfacePreview) Opacity = desktop ? 1 : .98;
    if (desktop)
    {
      // Restore the saved monitor, falling back to the screen of the
      // foreground window when the saved monitor is unavailable.
      var saved = cfg.DesktopBounds;
      var work = (saved is { } stored && Screen.AllScreens.Any(
        screen => screen.WorkingArea.IntersectsWith(stored)) ? Screen.FromRectangle(stored)
        : Screen.FromHandle(Native.GetForegroundWindow())).WorkingArea;
      // The scale is capped at 1.15 and leaves a 24 px margin. Example: if the work width less 24
      // is half the overlay width and the height allows more, the scale is 0.5.
      var scale = Math.Min(1.15,
        Math.Min((work.Width - 24d) / OverlayWidth,
          (work.Height - 24d) / OverlayHeight));
      Bounds = FitDesktopBounds(cfg.DesktopBounds, work,
        new((int)(OverlayWidth * scale), (int)(OverlayHeight * scale)));
    }
    else PositionPanel(false);
    UpdateWindowRegion();
    if (timer.Enabled) UpdateMenuHotKey(MenuShortcuts(!desktop));
  }

  /// <summary>
  /// Returns an empty array while no ranking is loaded, so indexing and searching callers need no
  /// null checks.
  /// </summary>
  FishingSpot[] SpotRowsForPeriod => (allTime ? ranking?.AllTime : ranking?.Weekly)
    ?? [];

  /// <summary>
  /// Only these exception types count as an expected load failure. Any other exception escapes the
  /// loaders.
  /// </summary>
  static bool SpotRequestFailed(Exception ex) => ex is HttpRequestException
    or OperationCanceledException or IOException or JsonException
    or InvalidOperationException or InvalidDataException or ArgumentException;

  /// <summary>
  /// Resolves the path against StoreEndpoint and deserializes with web defaults. A JSON null
  /// becomes InvalidDataException, so callers get either an object or an exception.
  /// ConfigureAwait(false) affects only this await, and callers still resume on their own context.
  /// </summary>
  static async Task<T> GetFishingData<T>(string path, CancellationToken ct) =>
    JsonSerializer.Deserialize<T>(await spotsHttp.GetByteArrayAsync(new Uri(
      StoreEndpoint(), path), ct).ConfigureAwait(false), JsonSerializerOptions.Web)
    ?? throw new InvalidDataException();

  /// <summary>
  /// Each call owns its token source and cancels the previous one, so only the latest load may
  /// publish results. A null argument means the map list is fetched first and a map is chosen from
  /// it.
  /// </summary>
  async Task LoadFishingMap(FishingMap? selected = null)
  {
    choosingWater = false;
    if (interfacePreview) return;
    spotRequest?.Cancel();
    using var request = new CancellationTokenSource();
    spotRequest = request;
    var ct = request.Token;
    rankingFailed = imageFailed = false;
    Invalidate();
    try
    {
      if (selected == null)
      {
        var maps = await GetFishingData<FishingMap[]>("api/rf4/maps", ct);
        ct.ThrowIfCancellationRequested();
        // The whole list is rejected unless it holds 1 to 999 maps, each with a positive Id and
        // non-empty English and Russian names.
        if (maps.Length == 0 || maps.Length > 999 || maps.Any(map => map is not
          { Id: > 0, English.Length: > 0, Russian.Length: > 0 }))
          throw new InvalidDataException();
        waters = maps;
        // Chooses in this order: the map with the current Id, then a map whose Russian name ends
        // currentMap or whose English name equals it (ignoring case), then the first map.
        selected = maps.FirstOrDefault(map => map.Id == water?.Id)
          ?? maps.FirstOrDefault(map => currentMap.EndsWith(map.Russian,
            StringComparison.OrdinalIgnoreCase) || map.English.Equals(currentMap,
              StringComparison.OrdinalIgnoreCase)) ?? maps[0];
      }
      // A different map drops the cached image, ranking, selected row and zoom. The same map keeps
      // its image, so only the ranking reloads.
      if (water?.Id != selected.Id)
      {
        waterImage?.Dispose();
        waterImage = null;
        ranking = null;
        spotIndex = 0;
        zoomSpot = false;
      }
      water = selected;
      Invalidate();
      // The image and ranking load together. Each catches its own failures, so one failing still
      // lets the other finish.
      await Task.WhenAll(waterImage == null ? LoadWaterImage(selected.Id, ct)
        : Task.CompletedTask, LoadSpotRanking(selected.Id, ct));
    }
    catch (Exception ex) when (SpotRequestFailed(ex))
    { if (!ct.IsCancellationRequested) { rankingFailed = true; LauncherLog.Error("Load RF4 maps", ex); } }
    finally
    {
      // Clears the field only if no newer request has replaced it in the meantime.
      if (spotRequest == request) spotRequest = null;
      if (!IsDisposed) Invalidate();
    }
  }
  async Task LoadSpotRanking(int id, CancellationToken ct)
  {
    try
    {
      var ranking = await GetFishingData<SpotRanking>($"api/rf4/maps/{id}/spots", ct);
      ct.ThrowIfCancellationRequested();
      // The ranking must match the requested map and hold at most 2000 rows per period. Each spot
      // needs X and Y in 0..1, positive reports, 1 to 64 coordinate characters, and fish with
      // names and positive mentions.
      if (ranking.MapId != id || ranking.Weekly == null
        || ranking.Weekly.Length > 2000 || ranking.AllTime == null
        || ranking.AllTime.Length > 2000
        || ranking.Weekly.Concat(ranking.AllTime).Any(spot => spot is not
      { X: >= 0 and <= 1, Y: >= 0 and <= 1, Reports: > 0,
        Coordinates.Length: > 0, Fish: not null } || spot.Coordinates.Length > 64
        || spot.Fish.Any(fish => fish is not { Name: not null, Mentions: > 0 })))
        throw new InvalidDataException();
      // Keeps the user's row across refreshes by finding the row whose Coordinates equal the old
      // ones. FindIndex returns -1 when there is none, and Math.Max turns that into row 0.
      var previous = SpotRowsForPeriod.ElementAtOrDefault(spotIndex)?.Coordinates;
      this.ranking = ranking;
      spotIndex = Math.Max(0, Array.FindIndex(SpotRowsForPeriod,
        spot => spot.Coordinates == previous));
    }
    catch (Exception ex) when (SpotRequestFailed(ex))
    { if (!ct.IsCancellationRequested) { rankingFailed = true; LauncherLog.Error("Load RF4 spots", ex); } }
    if (!IsDisposed) Invalidate();
  }
  async Task LoadWaterImage(int id, CancellationToken ct)
  {
    try
    {
      var bytes = await spotsHttp.GetByteArrayAsync(
        new Uri(StoreEndpoint(), $"api/rf4/maps/{id}/image"), ct);
      ct.ThrowIfCancellationRequested();
      var image = await Task.Run(() =>
      {
        // Only data that starts with the fixed two-byte signature is decoded, and dimensions are
        // checked before the image is resized.
        if (bytes.Length < 4 || bytes[0] != 0xff || bytes[1] != 0xd8)
          throw new InvalidDataException();
        using var stream = new MemoryStream(bytes);
        using var original = Image.FromStream(stream, false, false);
        if (original.Width > 2048
          || original.Height > 2048)
          throw new InvalidDataException();
        // Every accepted image is rescaled to a fixed 1236x1236 bitmap, whatever its aspect ratio.
        return new Bitmap(original, 1236, 1236);
      }, ct);
      // A result that arrives after cancellation or disposal is disposed at once, so its GDI+
      // bitmap is not leaked.
      if (ct.IsCancellationRequested || IsDisposed)
      {
        image.Dispose();
      }
      else waterImage = image;
    }
    catch (Exception ex) when (SpotRequestFailed(ex) || ex is ExternalException)
    { if (!ct.IsCancellationRequested) { imageFailed = true; LauncherLog.Error("Load RF4 map image", ex); } }
    if (!IsDisposed) Invalidate();
  }

  /// <summary>
  /// Returns true when the message was answered here, so the caller skips default handling.
  /// </summary>
  bool HandleDesktopFrame(ref Message message)
  {
    switch (message.Msg)
    {
      case Native.WM_NCHITTEST:
      {
        var packed = message.LParam.ToInt64();
        // Screen coordinates are packed as the low and next 16 bits, and the short casts keep
        // negative values. Example: 0xFFF60064 gives x=100 and y=-10.
        var point = PointToClient(new((short)packed, (short)(packed >> 16)));
        message.Result = (IntPtr)DesktopHitTest(point);
        return true;
      }
      // Swallows a caption double-click and the minimize or maximize commands (with the low four
      // bits masked), so the borderless window keeps its size.
      case Native.WM_NCLBUTTONDBLCLK when message.WParam == (IntPtr)Native.HTCAPTION:
      case Native.WM_SYSCOMMAND when (message.WParam.ToInt64() & 0xfff0)
        is Native.SC_MINIMIZE or Native.SC_MAXIMIZE:
        message.Result = IntPtr.Zero;
        return true;
    }
    return false;
  }

  /// <summary>
  /// Reporting HTCAPTION over drag areas lets Windows move the window natively.
  /// </summary>
  int DesktopHitTest(Point point) =>
    PanelDragArea(Logical(point)) ? Native.HTCAPTION : Native.HTCLIENT;

  void DrawCloseButton()
  {
    var box = CloseButtonBounds;
    var hover = box.Contains(pointer);
    // The button shows as pressed only while the press started on this box and the pointer is
    // still over it.
    var pressedHere = pressed?.Box == box;
    var selected = pressedHere && hover;
    Round(box, selected ? Red : hover ? BrandTheme.RedBackground : Card,
      hover ? Red : BrandTheme.ControlLine, 11f);
    using var pen = new Pen(selected ? BrandTheme.AccentInk : hover ? Red : Muted, 1.7f)
    { StartCap = LineCap.Round, EndCap = LineCap.Round };
    var x = box.X + box.Width / 2f;
    var y = box.Y + box.Height / 2f;
    canvas.DrawLine(pen, x - 5, y - 5, x + 5, y + 5);
    canvas.DrawLine(pen, x + 5, y - 5, x - 5, y + 5);
    // Hit targets and hints are registered during drawing, so the button is clickable only after
    // it has been painted.
    hitTargets.Add(new(box, HidePanel));
    AddHint(box, T("Скрыть в трей", "Hide in tray"));
  }

  void AddNotification(string message, bool error)
  {
    // Collapse only immediate repeats of the same message.
    var now = Environment.TickCount64;
    // Example: the same text 1.5 s later is dropped, and after 2.5 s it shows again.
    if (lastToast == message && now - lastToastAt < 2000) return;
    lastToast = message;
    lastToastAt = now;
    notifications.Insert(0, new(message, error,
      now + (error ? 15000 : 7000)));
    if (notifications.Count > 3) notifications.RemoveAt(3);
  }

  void UpdateNotifications()
  {
    notifications.RemoveAll(item => item.Expires <= Environment.TickCount64);
    // The window is hidden rather than disposed and is reused by a later notification.
    if (notifications.Count == 0) { notificationWindow?.Hide(); return; }
    notificationWindow ??= new();
    notificationWindow.UpdateMessages(notifications.ToArray(), Russian,
      GameBounds(), true);
  }

  void ConfigureBrandPreview()
  {
    interfacePreview = true;
    AutoScaleMode = AutoScaleMode.None;
    FormBorderStyle = FormBorderStyle.None;
    // Autoscaling is off so that previews come out exactly OverlayWidth by OverlayHeight pixels.
    ClientSize = new(OverlayWidth, OverlayHeight);
    BackColor = BrandTheme.Background;
    DoubleBuffered = true;
    Text = "Glubina";
    page = Page.Fishing;
    cfg.FishingMode = FishingMode.Spinning;
    // The embedded settings file stands in for a live settings file, so preview pages have entries
    // to show.
    using var stream = typeof(Launcher).Assembly.GetManifestResourceStream("RF4.Payload.settings.ini")!;
    using var reader = new StreamReader(stream);
    iniLines = reader.ReadToEnd().Split('\n');
  }

  public void RenderBrandPreview(string destination)
  {
    var path = Path.GetFullPath(destination);
    Directory.CreateDirectory(Path.GetDirectoryName(path)!);
    using var bitmap = new Bitmap(OverlayWidth, OverlayHeight);
    DrawToBitmap(bitmap, new(0, 0, bitmap.Width, bitmap.Height));
    if (desktopMode)
    {
      using var graphics = Graphics.FromImage(bitmap);
      using var path2d = RoundedPath(new(0, 0, bitmap.Width, bitmap.Height), WindowRadius);
      graphics.SetClip(path2d, CombineMode.Exclude);
      // SourceCopy is required because drawing with a transparent brush under the default blending
      // would leave the pixels unchanged. Only the corners outside the rounded path are cleared.
      graphics.CompositingMode = CompositingMode.SourceCopy;
      graphics.FillRectangle(Brushes.Transparent, 0, 0, bitmap.Width, bitmap.Height);
    }
    // An active WinForms modal is not part of the parent's DrawToBitmap tree.
    if (editDialog is { } dialog)
    {
      // The dialog is composited centred over the form image.
      using var overlay = new Bitmap(dialog.ClientSize.Width, dialog.ClientSize.Height);
      DrawDialogControls(dialog, overlay, PointF.Empty);
      using var graphics = Graphics.FromImage(bitmap);
      graphics.DrawImageUnscaled(overlay, (bitmap.Width - overlay.Width) / 2,
        (bitmap.Height - overlay.Height) / 2);
    }
    bitmap.Save(path, ImageFormat.Png);
  }

  /// <summary>
  /// Draws each control into its own bitmap at its offset accumulated from the root, then recurses
  /// so children paint over their parents.
  /// </summary>
  static void DrawDialogControls(Control control, Bitmap target, PointF origin)
  {
    using (var content = new Bitmap(control.Width, control.Height))
    {
      control.DrawToBitmap(content, new(0, 0, content.Width, content.Height));
      using var graphics = Graphics.FromImage(target);
      graphics.DrawImageUnscaled(content, (int)origin.X, (int)origin.Y);
    }
    foreach (Control child in control.Controls)
      DrawDialogControls(child, target, new(origin.X + child.Left,
        origin.Y + child.Top));
  }

  // Fills the launcher with demo points, services and state for previews.
  void PopulatePreview()
  {
    currentMap = mapFilter = servicesMap = "Озеро Комариное";
    cfg.Points = [new() { Name = "Тихая заводь", Map = currentMap, X = 55.4f,
      Y = 3.2f, Z = 63.2f, Key = 49 }, new() { Name = "У камышей", Map = currentMap,
        X = 61.8f, Y = 2.4f, Z = 47.5f, Key = 50 }, new() { Name = "Старый причал",
          Map = currentMap, X = 72.1f, Y = 1.5f, Z = 39.6f, Key = 51 }, new()
        { Name = "На глубине", Map = currentMap, X = 84.5f, Y = 1.1f, Z = 55.1f },
        new() { Name = "Песчаная коса", Map = currentMap, X = 43.2f, Y = 2.8f, Z = 68.7f },
        new() { Name = "Вечерний берег", Map = currentMap, X = 37.6f, Y = 3.6f, Z = 74.8f }];
    cfg.SelectedId = cfg.Points[0].Id;
    remoteServices.Clear();
    remoteServices.AddRange([new(0, 1, "Рыболовный магазин", "preview-shop", 128, "fishing"),
      new(1, 3, "Продуктовый магазин", "preview-food", 94, "food"),
      new(2, 4, "Мастерская", "preview-workshop", 156, "workshop"),
      new(3, 5, "Кафе", "preview-cafe", 112, "cafe"),
      new(4, 2, "Рыбный рынок", "preview-market", 185, "market")]);
    selectedService = 0;
    featuresConnected = connected = protectionEnabled = true;
    speedKnown = true;
    speedEnabled = false;
    currentSpeed = 1;
    worldKnown = true;
    worldMode = 0;
    visionObjects = [new(0, -1, 2, 8.25f, .7f, .34f, 7, "perch", 220, 1),
      new(1, -2, -1, 8.24f, .7f, .34f, 7, "", -1, -1)];
    observedHooks = [-1];
    protectionHandlers = 4;
    protectionChecks = 1284;
    fishingLog = ["14:32:08 Параметры сохранены", "14:32:10 Выбран режим: спиннинг", "14:32:12 INFO|STOPPED|preview"];
  }

  public void RenderInterfacePreviews(string destination)
  {
    // Preview mode is required because this method replaces points, services and config values.
    if (!interfacePreview) throw new InvalidOperationException("Requires isolated preview mode.");
    Directory.CreateDirectory(destination);
    PopulatePreview();
    // For each language it renders the states, then resets them before the next shot so later
    // images do not inherit them.
    foreach (var language in new[] { "RU", "EN" })
    {
      cfg.Language = language;
      page = Page.Fishing;
      desktopMode = true;
      RenderBrandPreview(Path.Combine(destination, language + "-Desktop.png"));
      desktopMode = false;
      menuKeyError = 1409;
      page = Page.Hotkeys;
      RenderBrandPreview(Path.Combine(destination, language + "-ShortcutConflict.png"));
      menuKeyError = 0;
      var now = DateTimeOffset.UtcNow;
      leaseReceivedAt = Environment.TickCount64;
      accessLease = new("standard", now.AddHours(19),
        now, now.AddMinutes(3), []);
      page = Page.Access;
      RenderBrandPreview(Path.Combine(destination, language + "-Expiring.png"));
      accessLease = null;
      RenderNotificationPreview(Path.Combine(destination, language + "-Notifications.png"));
      foreach (var page in Enum.GetValues<Page>())
      {
        this.page = page;
        // Analytics gets its own object list, and the earlier list is put back afterwards.
        var vision = visionObjects;
        if (page == Page.Analytics) visionObjects =
        [
          new(0, 1, 1, 8.25f, .7f, .34f, 7, "perch", 220, 1),
          new(0, 2, 0, 18.1f, .6f, .4f, 12, "asp", 4820, 2),
          new(0, 3, 0, 24.6f, .4f, .5f, 21, "pike", 12400, 3),
          new(0, 4, 0, 31.8f, .5f, .5f, 30, "c_bleak", 160, 4),
          new(0, 5, 0, 42.35f, .6f, .7f, 40, "", -1, -1)
        ];
        RenderBrandPreview(Path.Combine(destination, language + "-" + page + ".png"));
        visionObjects = vision;
      }
      page = Page.Fishing;
      cfg.FishingMode = FishingMode.Bottom;
      RenderBrandPreview(Path.Combine(destination, language + "-Bottom.png"));
      cfg.FishingMode = FishingMode.Spinning;
      // Single throws unless exactly one retrieve_mode entry exists. The ini line is rewritten for
      // one shot and then restored.
      var retrieveMode = IniEntries().Single(e => e.Key == "retrieve_mode");
      iniLines[retrieveMode.Line] = "retrieve_mode=1";
      RenderBrandPreview(Path.Combine(destination, language + "-StopAndGo.png"));
      iniLines[retrieveMode.Line] = "retrieve_mode=0";
    }
    cfg.Language = "RU";
    page = Page.Fishing;
    cfg.FishingMode = FishingMode.ThreeRods;
    RenderBrandPreview(Path.Combine(destination, "RU-ThreeRods.png"));
    fishingActive = true;
    RenderBrandPreview(Path.Combine(destination, "RU-Running.png"));
    page = Page.Analytics;
    RenderBrandPreview(Path.Combine(destination, "RU-Running-OtherSection.png"));
    page = Page.Fishing;
    fishingActive = false;
    showSettings = true;
    RenderBrandPreview(Path.Combine(destination, "RU-Settings.png"));
    EditSetting(IniEntries()[0].Line, IniEntries()[0].Key, IniEntries()[0].Value);
    RenderBrandPreview(Path.Combine(destination, "RU-Editor.png"));
    CancelEdit();
    foreach (var language in new[] { "RU", "EN" })
    {
      cfg.Language = language;
      Edit(T("Название точки", "Point name"), T("Тихая заводь", "Quiet backwater"), _ => { }, null);
      RenderBrandPreview(Path.Combine(destination, language + "-TextEntry.png"));
      CancelEdit();
    }
    cfg.Language = "RU";
    page = Page.Hotkeys;
    BeginBinding("start");
    RenderBrandPreview(Path.Combine(destination, "RU-Binding.png"));
    CancelEdit();
    page = Page.Teleport;
    pendingDelete = cfg.Points[0];
    RenderBrandPreview(Path.Combine(destination, "RU-Delete.png"));
    CancelEdit();
    // Clears the data and connection flags to render the empty-state pages.
    cfg.Points.Clear();
    remoteServices.Clear();
    featuresConnected = connected = false;
    currentMap = "";
    mapFilter = "";
    page = Page.Teleport;
    RenderBrandPreview(Path.Combine(destination, "RU-EmptyPoints.png"));
    page = Page.Services;
    RenderBrandPreview(Path.Combine(destination, "RU-EmptyServices.png"));
    page = Page.Fishing;
    showSettings = false;
    journalErrorsOnly = true;
    RenderBrandPreview(Path.Combine(destination, "RU-NoErrors.png"));
    cfg.FishingMode = FishingMode.Spinning;
    journalErrorsOnly = false;
    previewPointer = new(575, 315);
    // A throwaway render with the preview pointer set registers the hover. Backdating hintSince by
    // 600 ms then makes the hint count as having been hovered that long.
    using (var warm = new Bitmap(OverlayWidth, OverlayHeight))
      DrawToBitmap(warm, new(0, 0, OverlayWidth, OverlayHeight));
    hintSince = Environment.TickCount64 - 600;
    RenderBrandPreview(Path.Combine(destination, "RU-Tooltip.png"));
    previewPointer = null;
    RenderIconCatalog(Path.Combine(destination, "Icons.png"));
  }
}
