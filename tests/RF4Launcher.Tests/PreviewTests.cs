/*
 * Runs the program's entry point with --previews. It checks that exactly the expected PNG files
 * are written: each shared screen and page in Russian and English, the Russian-only screens, and
 * one icon sheet.
 */
namespace RF4Launcher.Tests;

public class PreviewTests
{
  [Fact]
  public void PreviewArgumentWritesEveryScreen()
  {
    var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    typeof(Launcher).Assembly.EntryPoint!.Invoke(null, [new[] { "--previews", folder }]);
    string[] both = ["Desktop", "ShortcutConflict", "Expiring", "Notifications", .. Enum.GetNames(typeof(Page)),
      "Bottom", "StopAndGo", "TextEntry"];
    string[] russian = ["ThreeRods", "Running", "Running-OtherSection", "Settings", "Editor", "Binding",
      "Delete", "EmptyPoints", "EmptyServices", "NoErrors", "Tooltip"];
    var names = both.SelectMany(name => new[] { "RU-" + name, "EN-" + name })
      .Concat(russian.Select(name => "RU-" + name)).Append("Icons").ToArray();
    foreach (var name in names)
    {
      using var image = Image.FromFile(Path.Combine(folder, name + ".png"));
      // Every screen must be 960x592; the icon sheet and the notification renders have their own
      // sizes.
      if (name != "Icons" && !name.EndsWith("Notifications")) Assert.Equal(new Size(960, 592), image.Size);
    }
    Assert.Equal(names.Length, Directory.GetFiles(folder, "*.png").Length);
  }
}
