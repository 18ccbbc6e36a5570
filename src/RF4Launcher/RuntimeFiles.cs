/*
 * Fixes the config, settings and log paths in the application's base directory. Error appends a
 * timestamped line to the log and drops IO and access failures, so logging never throws those to
 * the caller.
 */
namespace RF4Launcher;

static class RuntimeFiles
{
  public static readonly string DataDirectory = AppDomain.CurrentDomain.BaseDirectory;
  public static readonly string ConfigPath = Path.Combine(DataDirectory, "launcher.json");
  public static readonly string SettingsPath = Path.Combine(DataDirectory, "settings.ini");
}

static class LauncherLog
{
  public static readonly string PathName = Path.Combine(RuntimeFiles.DataDirectory, "launcher.log");

  public static void Error(string context, Exception error)
  {
    try { File.AppendAllText(PathName, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {context}: {error}\n"); }
    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
  }
}
