using System.Diagnostics;
namespace System;

// net48 lacks these members of newer .NET.
static class MathF
{
  public static float Abs(float x) => Math.Abs(x);
  public static float Ceiling(float x) => (float)Math.Ceiling(x);
  public static float Floor(float x) => (float)Math.Floor(x);
  public static float Sqrt(float x) => (float)Math.Sqrt(x);
}

static class EnvironmentCompat
{
  extension(Environment)
  {
    public static long TickCount64 =>
      (long)(Stopwatch.GetTimestamp() * 1000d / Stopwatch.Frequency);
  }
}
