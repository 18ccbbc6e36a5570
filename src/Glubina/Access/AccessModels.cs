/*
 * Maps plan ids to capability sets and display names, lists add-ons that each grant one
 * capability, and defines the lease and activation records. A lease pairs a plan with server and
 * verification times and per-feature expiries, and activation input is length-limited by data
 * annotations.
 */
using System.ComponentModel.DataAnnotations;

namespace Glubina.Access;

public sealed record AddOn(string Id, Capability Feature, string Russian, string English);

public static class AccessCatalog
{
    /// <summary>
    /// Matching is exact and case-sensitive, so "Premium" or any unknown id yields Capability.None;
    /// premium ORs three flags together.
    /// </summary>
    public static Capability Plan(string id) => id switch
    {
        "standard" => Capability.Tackle,
        "premium" => Capability.Tackle | Capability.Fishing | Capability.Landing,
        "deluxe" => Capability.All,
        _ => Capability.None
    };

    /// <summary>
    /// An unrecognised id is returned unchanged as its own label.
    /// </summary>
    public static string PlanName(string id, bool russian) => id switch
    {
        "standard" => russian ? "Берег" : "Shore",
        "premium" => russian ? "Глубина" : "Depth",
        "deluxe" => russian ? "Бездна" : "Abyss",
        _ => id
    };

    /// <summary>
    /// The read-only wrapper keeps callers from replacing entries in this shared static list.
    /// </summary>
    public static readonly IReadOnlyList<AddOn> AddOns = Array.AsReadOnly<AddOn>(
    [
        new("fishing", Capability.Fishing, "Автоловля", "Autofishing"),
        new("landing", Capability.Landing, "Автовываживание", "Auto landing"),
        new("teleport", Capability.Teleport, "Точки и телепорт", "Points and teleport"),
        new("stores", Capability.Stores, "Заведения", "Stores"),
        new("speed", Capability.Speed, "Ускорение", "Speed"),
        new("camera", Capability.Camera, "Камера", "Camera"),
        new("observation", Capability.Observation, "Метки и звуковые события", "Markers and event sounds"),
        new("environment", Capability.Environment, "Среда и нагрузка", "Environment and load"),
        new("analytics", Capability.Analytics, "Аналитика и фильтр поклёвок", "Analytics and bite filter")
    ]);
}

public sealed record FeatureAccess(Capability Feature, DateTimeOffset ExpiresAt);

public sealed record AccessLease(
    string Plan,
    DateTimeOffset? PlanExpiresAt,
    DateTimeOffset ServerTime,
    DateTimeOffset VerifiedUntil,
    FeatureAccess[] Features);

/// <summary>
/// When validated, Required rejects null or blank values, and MaxLength caps Code at 80 and
/// DeviceToken at 64 characters.
/// </summary>
public sealed record LauncherActivation(
    [property: Required, MaxLength(80)] string Code,
    [property: Required, MaxLength(64)] string DeviceToken);
