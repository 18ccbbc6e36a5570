/*
 * Plain data types. Settings and its teleport points are the launcher's saved state, and the tests
 * write it and read it back through the config file. The records carry interface, notification,
 * service and vision data.
 */
namespace RF4Launcher;

sealed class Settings
{
  public Rectangle? DesktopBounds { get; set; }
  public FishingMode FishingMode { get; set; }
  public List<TeleportPoint> Points { get; set; } = [];
  public Guid? SelectedId { get; set; }
  public string Language { get; set; } = "RU";
  /// <summary>
  /// Keys are stored as ints with any modifier bits ORed in; for example, Control|F6 is kept as one
  /// value.
  /// </summary>
  public int MenuKey { get; set; } = (int)Keys.Insert;
  public int StartKey { get; set; } = (int)Keys.F5;
}

sealed class TeleportPoint
{
  /// <summary>
  /// Each new point gets a fresh Id, which survives a save and reload and is what SelectedId refers
  /// to.
  /// </summary>
  public Guid Id { get; set; } = Guid.NewGuid();
  public string Name { get; set; } = "";
  public string Map { get; set; } = "";
  public float X { get; set; }
  public float Y { get; set; }
  public float Z { get; set; }
  public int? Key { get; set; }
}

enum FishingMode { Spinning, Bottom, ThreeRods }

enum Page { Fishing, Spots, Teleport, Services, Analytics, Hotkeys, Access, Status }

sealed record Hit(RectangleF Box, Action Action);

sealed record Hint(RectangleF Box, string Text);

sealed record Notification(string Message, bool Error, long Expires);

sealed record RemoteService(int Slot, int Id, string Name, string Tag, int Distance, string Kind);

sealed record VisionObject(int Rod, int Id, int State, float Distance, float X, float Y,
  int Depth, string Species, int Weight, int Rank);
