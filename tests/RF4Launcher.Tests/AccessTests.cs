/*
 * Checks the launcher's access handling through reflection. The first test checks how each
 * add-on's state text follows the plan's expiry and each capability's own expiry. The second
 * checks that an activation the store refuses leaves no lease and adds exactly one error
 * notification.
 */
using Glubina.Access;

namespace RF4Launcher.Tests;

public class AccessTests
{
  [Fact]
  public void AddOnsAreInThePlanBoughtOrLocked()
  {
    using var launcher = new Launcher(true);
    var now = DateTimeOffset.UtcNow;
    string State(string id) => (string)launcher.Call("AddOnState", AccessCatalog.AddOns.Single(a => a.Id == id))!;
    launcher.Set("leaseReceivedAt", Environment.TickCount64);
    launcher.Set("accessLease", new AccessLease("premium", now.AddDays(3), now, now.AddHours(1),
      [new(Capability.Teleport, now.AddDays(10)), new(Capability.Speed, now.AddDays(-1))]));
    Assert.Equal("В тарифе", State("fishing"));
    Assert.Equal("До " + now.AddDays(10).ToLocalTime().ToString("dd.MM.yyyy"), State("teleport"));
    Assert.Equal("Закрыто", State("speed"));
    Assert.Equal("Закрыто", State("camera"));
    // With the plan expired a day ago, even an add-on the plan covers reads as closed.
    launcher.Set("accessLease", new AccessLease("premium", now.AddDays(-1), now, now.AddHours(1), []));
    Assert.Equal("Закрыто", State("fishing"));
  }

  [Fact]
  public async Task RefusedActivationKeepsNoLeaseAndSaysSo()
  {
    // The store stub answers every activation with 403.
    using var store = new Store();
    using var launcher = new Launcher(true);
    await (Task)launcher.Call("SendActivation", "GLB-0000-TEST")!;
    Assert.Null(launcher.Get<AccessLease?>("accessLease"));
    var notification = Assert.Single(launcher.Get<List<Notification>>("notifications"));
    Assert.Equal((true, "Код не принят."), (notification.Error, notification.Message));
  }
}
