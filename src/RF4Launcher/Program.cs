namespace RF4Launcher;

static class Program
{
  // No argument starts the launcher; an argument (--previews DIR) renders every interface
  // preview into the folder named last and exits.
  [STAThread]
  static void Main(string[] args)
  {
    Application.EnableVisualStyles();
    using var launcher = new Launcher(args.Length > 0);
    if (args.Length > 0) launcher.RenderInterfacePreviews(args[^1]);
    else Application.Run(launcher);
  }
}
