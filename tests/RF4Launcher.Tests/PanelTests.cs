/*
 * Exercises the launcher form's panel logic. It covers fitting saved window bounds to a work area,
 * rail navigation by clicking, the notification list's dedup and limit, and writing and reading
 * the config, including a broken file that falls back to defaults and is logged.
 */
using System.Reflection;
using System.Text.Json;

namespace RF4Launcher.Tests;

public class PanelTests
{
  static Rectangle Fit(Rectangle? saved) => (Rectangle)Reach.Call(null, "FitDesktopBounds", saved,
    new Rectangle(0, 0, 1600, 1000), new Size(1104, 680))!;

  [Fact]
  public void DesktopBoundsCentreWhenMissingOrOffScreenAndClampWhenPartlyVisible()
  {
    // On a 1600x1000 area, a 1104x680 window is centred at (1600-1104)/2=248 and (1000-680)/2=160,
    // both when no bounds are saved and when the saved ones lie off screen.
    Assert.Equal(new Rectangle(248, 160, 1104, 680), Fit(null));
    Assert.Equal(new Rectangle(248, 160, 1104, 680), Fit(new Rectangle(3000, 100, 1104, 680)));
    // A window at 900,700 hangs past the right and bottom edges, so it is pulled back to
    // 1600-1104=496 and 1000-680=320.
    Assert.Equal(new Rectangle(496, 320, 1104, 680), Fit(new Rectangle(900, 700, 1104, 680)));
  }

  [Fact]
  public void RailButtonShowsItsPage()
  {
    using var launcher = new Launcher(true);
    // At the 960x592 render size, the point 74,440 must hit the Status button on the rail.
    launcher.PressAt(74, 440);
    Assert.Equal(Page.Status, launcher.Get<Page>("page"));
  }

  [Fact]
  public void NotificationsCollapseImmediateRepeatsAndKeepThree()
  {
    using var launcher = new Launcher(true);
    var list = launcher.Get<List<Notification>>("notifications");
    foreach (var message in new[] { "a", "a", "b", "c", "d" }) launcher.Call("AddNotification", message, false);
    // The immediate repeat of a is dropped and the newest message comes first; the fourth distinct
    // message pushes out the oldest, so three are kept.
    Assert.Equal(new[] { "d", "c", "b" }, list.Select(item => item.Message));
  }

  [Fact]
  public void NullOrBrokenConfigStartsWithDefaults()
  {
    // ParseSettings rejects JSON null with a JsonException, which reflection wraps.
    var error = Assert.Throws<TargetInvocationException>(() => Reach.Call(null, "ParseSettings", "null"));
    Assert.IsType<JsonException>(error.InnerException);
    // This overwrites the config beside the test binaries; LoadSettings must log the failure and
    // return defaults.
    File.WriteAllText(RuntimeFiles.ConfigPath, "{ broken");
    Assert.Equal("RU", ((Settings)Reach.Call(null, "LoadSettings")!).Language);
    Assert.Contains("Read config", File.ReadAllText(LauncherLog.PathName));
  }

  [Fact]
  public void SavedConfigReadsBackWithBoundsPointsAndLanguage()
  {
    using var launcher = new Launcher(true);
    var cfg = launcher.Get<Settings>("cfg");
    cfg.DesktopBounds = new Rectangle(40, 50, 1104, 680);
    cfg.Points.Add(new() { Name = "Причал", Map = "Озеро", X = 1.5f, Key = 49 });
    cfg.Language = "EN";
    launcher.Call("Save");
    var read = (Settings)Reach.Call(null, "LoadSettings")!;
    var point = Assert.Single(read.Points);
    Assert.Equal((cfg.DesktopBounds, "EN", cfg.Points[0].Id, "Причал", 1.5f, (int?)49),
      (read.DesktopBounds, read.Language, point.Id, point.Name, point.X, point.Key));
  }
}
