namespace Glubina.Access;

[Flags]
public enum Capability
{
    None = 0,
    Tackle = 1,
    Fishing = 2,
    Landing = 4,
    Teleport = 8,
    Stores = 16,
    Speed = 32,
    Camera = 64,
    Observation = 128,
    Environment = 256,
    Analytics = 512,
    All = Tackle | Fishing | Landing | Teleport | Stores | Speed | Camera | Observation | Environment | Analytics
}
