/*
 * Tests the update path against a store stub that serves a fake executable and a version file. It
 * covers which versions Check offers and that a hash mismatch throws before the test assembly's
 * file is replaced. It also covers the release and error flag that UpdateLauncher sets across a
 * check, an install and a second check.
 */
namespace RF4Launcher.Tests;

public class UpdateTests
{
  static readonly string Executable = typeof(LauncherUpdate).Assembly.Location;

  static Store Release(string version)
  {
    var store = new Store();
    store.Write("launcher/RF4Launcher.exe", "new build");
    store.Write("launcher/version.txt", version);
    return store;
  }

  static Uri Endpoint => new(Environment.GetEnvironmentVariable("GLUBINA_STORE"));

  [Fact]
  public async Task CheckOffersOnlyANewerVersion()
  {
    // These cases need the built version to equal 1.0 once padded: 1.1 is newer, 1.0.0 is the
    // same, and 0.9.5 is older.
    foreach (var (version, offered) in new[] { ("1.1", true), ("1.0.0", false), ("0.9.5", false) })
    {
      using var store = Release(version);
      Assert.Equal(offered, await LauncherUpdate.Check(Endpoint, default) != null);
    }
  }

  [Fact]
  public async Task DownloadWithAWrongHashLeavesTheLauncherInPlace()
  {
    using var store = Release("9.0");
    var before = File.ReadAllBytes(Executable);
    await Assert.ThrowsAsync<InvalidDataException>(() =>
      LauncherUpdate.Prepare(Endpoint, new("9.0", new string('0', 64)), default));
    Assert.Equal(before, File.ReadAllBytes(Executable));
  }

  [Fact]
  public async Task UpdateChecksFirstAndInstallsOnlyWhenAsked()
  {
    using var store = Release("9.0");
    using var launcher = new Launcher(true);
    launcher.Set("interfacePreview", false);
    await (Task)launcher.Call("UpdateLauncher", false)!;
    Assert.Equal("9.0", launcher.Get<LauncherRelease>("availableLauncherRelease").Version);
    launcher.Set("availableLauncherRelease", new LauncherRelease("9.0", new string('0', 64)));
    await (Task)launcher.Call("UpdateLauncher", true)!;
    Assert.False(launcher.Get<bool>("launcherUpdateError"));
    await (Task)launcher.Call("UpdateLauncher", false)!;
    Assert.True(launcher.Get<bool>("launcherUpdateError"));
  }
}
