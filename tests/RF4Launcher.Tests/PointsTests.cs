/*
 * Drives the points, ini settings and hotkey pages by pressing at fixed panel coordinates. It then
 * checks the in-memory settings and what LoadSettings reads back from disk, so each change has to
 * be saved as soon as it is made.
 */
namespace RF4Launcher.Tests;

public class PointsTests
{
  static Settings Saved => (Settings)Reach.Call(null, "LoadSettings")!;

  [Fact]
  public void DeleteAsksThenRemovesThePointReselectsAndSaves()
  {
    using var launcher = new Launcher(true);
    var cfg = launcher.Get<Settings>("cfg");
    cfg.Points = [new() { Name = "A", Map = "Lake" }, new() { Name = "B", Map = "Lake" },
      new() { Name = "C", Map = "River" }];
    cfg.SelectedId = cfg.Points[0].Id;
    launcher.Set("page", Page.Teleport);
    // The first press only opens the delete confirmation, so all three points remain; the second
    // press confirms.
    launcher.PressAt(880, 163);
    Assert.Equal(3, cfg.Points.Count);
    launcher.PressAt(630, 345);
    Assert.Equal(new[] { "B", "C" }, cfg.Points.Select(point => point.Name));
    // Deleting the selected point moves the selection to the point that is now first.
    Assert.Equal(cfg.Points[0].Id, cfg.SelectedId);
    Assert.Equal(2, Saved.Points.Count);
  }

  [Fact]
  public void IniEntriesSkipCommentsAndSectionsAndKeepLineNumbers()
  {
    using var launcher = new Launcher(true);
    // Line numbers are zero-based indexes into the array. Lines starting with ; or #, section
    // headers and blank lines are skipped, and spaces around = are trimmed.
    launcher.Set("iniLines", new[] { "; note", "[spinning]", "retrieve_mode = 1", "", "# old", "cast_power=90" });
    Assert.Equal(new[] { (2, "retrieve_mode", "1"), (5, "cast_power", "90") },
      (List<(int, string, string)>)launcher.Call("IniEntries")!);
  }

  [Fact]
  public void EditedSettingRewritesOnlyItsLine()
  {
    using var launcher = new Launcher(true);
    var before = launcher.Get<string[]>("iniLines").ToArray();
    launcher.Set("showSettings", true);
    // The press opens an edit dialog kept in editDialog; the test takes its first button as the
    // one that applies the value.
    launcher.PressAt(354, 194);
    using var dialog = launcher.Get<Form>("editDialog");
    dialog.Controls.OfType<TextBox>().Single().Text = "55";
    dialog.Show();
    dialog.Controls.OfType<Button>().First().PerformClick();
    var after = File.ReadAllText(RuntimeFiles.SettingsPath).Split('\n');
    Assert.Equal("cast_power=55", after[3]);
    // Every line except the edited one must come back unchanged and in order.
    Assert.Equal(before.Where((_, i) => i != 3), after.Where((_, i) => i != 3));
  }

  [Fact]
  public void BoundKeyIsStoredAndCancelledCaptureStoresNothing()
  {
    using var launcher = new Launcher(true);
    var cfg = launcher.Get<Settings>("cfg");
    var start = cfg.StartKey;
    launcher.Set("page", Page.Hotkeys);
    launcher.PressAt(810, 167);
    // The captured chord is stored with its modifier bits.
    launcher.Call("OnKeyDown", new KeyEventArgs(Keys.Control | Keys.F6));
    launcher.PressAt(810, 211);
    // Escape cancels the second capture, so StartKey keeps its old value.
    launcher.Call("OnKeyDown", new KeyEventArgs(Keys.Escape));
    Assert.Equal((int)(Keys.Control | Keys.F6), cfg.MenuKey);
    Assert.Equal(start, cfg.StartKey);
    Assert.Equal(cfg.MenuKey, Saved.MenuKey);
  }
}
