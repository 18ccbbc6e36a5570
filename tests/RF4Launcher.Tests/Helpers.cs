using System.Net;
using System.Net.Sockets;
using System.Reflection;
using RF4Launcher;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RF4Launcher.Tests;

// Reaches the launcher's private members as the form itself uses them.
static class Reach
{
  const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance
    | BindingFlags.Static;

  public static object? Call(this Launcher? launcher, string name, params object?[] args) =>
    typeof(Launcher).InvokeMember(name, BindingFlags.InvokeMethod | Members, null, launcher, args);

  public static T Get<T>(this Launcher launcher, string name) =>
    (T)typeof(Launcher).GetField(name, Members)!.GetValue(launcher)!;

  public static void Set(this Launcher launcher, string name, object? value) =>
    typeof(Launcher).GetField(name, Members)!.SetValue(launcher, value);

  // Paints the panel, which registers its hit targets, then presses and releases at (x, y).
  public static void PressAt(this Launcher launcher, int x, int y)
  {
    using (var bitmap = new Bitmap(960, 592)) launcher.DrawToBitmap(bitmap, new(0, 0, 960, 592));
    var press = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
    launcher.Call("OnMouseDown", press);
    launcher.Call("OnMouseUp", press);
  }
}

// The Glubina server stand-in on a free loopback port, serving a data folder.
sealed class Store : IDisposable
{
  readonly HttpListener listener;
  public readonly string Data;

  public Store(string? data = null)
  {
    // Awaits in the launcher would otherwise resume on a message loop that no test runs.
    WindowsFormsSynchronizationContext.AutoInstall = false;
    SynchronizationContext.SetSynchronizationContext(null);
    Data = data ?? Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    var probe = new TcpListener(IPAddress.Loopback, 0);
    probe.Start();
    var port = ((IPEndPoint)probe.LocalEndpoint).Port;
    probe.Stop();
    listener = GlubinaServer.Server.Start(Data, $"http://127.0.0.1:{port}/");
    Environment.SetEnvironmentVariable("GLUBINA_STORE", $"http://127.0.0.1:{port}/");
  }

  public static string Sample => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/data");

  public void Write(string path, string text)
  {
    Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Data, path))!);
    File.WriteAllText(Path.Combine(Data, path), text);
  }

  public void Dispose() => listener.Close();
}
