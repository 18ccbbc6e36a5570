/*
 * Checks a store for a newer launcher release and installs it over the running executable. Check
 * reads a version and hash from the store's launcher endpoint and returns the release only when
 * that version, padded to four parts, is above the assembly's own. Prepare then downloads the file
 * from the file endpoint, compares its SHA-256 with the release's, and swaps files before starting
 * the new one. Both calls share one HttpClient.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text.Json;
namespace RF4Launcher;

sealed record LauncherRelease(string Version, string Sha256);

static class LauncherUpdate
{
  static readonly HttpClient http = new();

  public static Version CurrentVersion => typeof(LauncherUpdate).Assembly.GetName().Version!;

  // "1.1" and "1.1.0.0" are the same release.
  static Version Full(Version v) => new(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));

  public static async Task<LauncherRelease?> Check(Uri store, CancellationToken ct)
  {
    var release = JsonSerializer.Deserialize<LauncherRelease>(await http.GetByteArrayAsync(
      new Uri(store, "api/rf4/launcher"), ct), JsonSerializerOptions.Web)
      ?? throw new InvalidDataException();
    // A version string that Version.Parse rejects throws here instead of giving null.
    return Full(Version.Parse(release.Version)) > Full(CurrentVersion) ? release : null;
  }

  public static string Sha256(byte[] bytes)
  {
    using var sha = SHA256.Create();
    // Gives 64 uppercase hex characters with no dashes, which Prepare compares ignoring case.
    return BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", "");
  }

  // Downloads the release, checks its SHA-256, puts it in place of the running executable
  // (which is kept as .old) and starts it; the caller then exits.
  public static async Task Prepare(Uri store, LauncherRelease release, CancellationToken ct)
  {
    var bytes = await http.GetByteArrayAsync(new Uri(store, "api/rf4/launcher/file"), ct);
    if (!Sha256(bytes).Equals(release.Sha256, StringComparison.OrdinalIgnoreCase))
      throw new InvalidDataException("The launcher download does not match its SHA-256.");
    // The hash check above runs before any file is touched, so a mismatch leaves the executable in
    // place.
    var path = typeof(LauncherUpdate).Assembly.Location;
    File.WriteAllBytes(path + ".new", bytes);
    File.Delete(path + ".old");
    File.Move(path, path + ".old");
    File.Move(path + ".new", path);
    Process.Start(path);
  }
}
