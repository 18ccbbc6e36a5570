namespace Glubina.Fishing;

public sealed record FishingMap(int Id, string Russian, string English);

public sealed record SpotRanking(
    int MapId,
    FishingSpot[] Weekly,
    FishingSpot[] AllTime,
    bool WeeklyPartial,
    bool AllTimePartial,
    bool Stale,
    DateTimeOffset UpdatedAt);

// X and Y are fractions of the map, from 0 to 1.
public sealed record FishingSpot(float X, float Y, int Reports, string Coordinates, SpotFish[] Fish, bool FishAllTime);

public sealed record SpotFish(string Name, int Mentions);
