/*
 * Loads fishing maps from a store stub through LoadFishingMap and checks which rankings and images
 * are accepted. OneMap writes one map with one weekly spot whose map id, x and coordinates can be
 * varied, plus an image file holding the given text. Load clears the preview flag before loading.
 */
using Glubina.Fishing;

namespace RF4Launcher.Tests;

public class SpotsTests
{
  static async Task<Launcher> Load(Store store)
  {
    var launcher = new Launcher(true);
    launcher.Set("interfacePreview", false);
    // Casting null to object makes reflection pass one null argument instead of a null argument
    // array.
    await (Task)launcher.Call("LoadFishingMap", (object?)null)!;
    return launcher;
  }

  static Store OneMap(string mapId, string x, string image, string coordinates = "5:5")
  {
    var store = new Store();
    store.Write("maps.json", "[{\"id\":1,\"russian\":\"Озеро\",\"english\":\"Lake\"}]");
    store.Write("maps/1/spots.json", $"{{\"mapId\":{mapId},\"weekly\":[{{\"x\":{x},\"y\":0.5,\"reports\":3,"
      + $"\"coordinates\":\"{coordinates}\",\"fish\":[]}}],\"allTime\":[],\"updatedAt\":\"2026-12-18T09:00:00Z\"}}");
    store.Write("maps/1/image.jpg", image);
    return store;
  }

  [Fact]
  public async Task LoadsTheFirstMapAndPagesBySix()
  {
    using var store = new Store(Store.Sample);
    using var launcher = await Load(store);
    Assert.Equal(3, launcher.Get<FishingMap[]>("waters").Length);
    Assert.Equal(1, launcher.Get<FishingMap>("water").Id);
    Assert.Equal(13, launcher.Get<SpotRanking>("ranking").Weekly.Length);
    Assert.NotNull(launcher.Get<Image>("waterImage"));
    launcher.Set("page", Page.Spots);
    // Presses step spotIndex by six over the 13 weekly spots. Next goes from 0 to 6 to 12, a third
    // next stays at 12 because no page lies beyond it, and back returns to 6.
    foreach (var (x, index) in new[] { (908, 6), (908, 12), (908, 12), (644, 6) })
    {
      launcher.PressAt(x, 434);
      Assert.Equal(index, launcher.Get<int>("spotIndex"));
    }
  }

  [Fact]
  public async Task RankingThatBreaksARuleIsRefused()
  {
    // An x above 1 is refused, and so is a spots file whose mapId differs from the map requested.
    foreach (var (mapId, x) in new[] { ("1", "1.5"), ("2", "0.5") })
    {
      using var store = OneMap(mapId, x, "");
      using var launcher = await Load(store);
      Assert.True(launcher.Get<bool>("rankingFailed"));
      Assert.Null(launcher.Get<SpotRanking?>("ranking"));
    }
  }

  [Fact]
  public async Task RankingWithLongCoordinatesLoads()
  {
    // Coordinates may be free text with spaces and punctuation, not only a pair like 5:5.
    using var store = OneMap("1", "0.5", "", "Квадрат 46:24, берег");
    using var launcher = await Load(store);
    Assert.False(launcher.Get<bool>("rankingFailed"));
    Assert.Equal("Квадрат 46:24, берег", launcher.Get<SpotRanking>("ranking").Weekly[0].Coordinates);
  }

  [Fact]
  public async Task ImageThatIsNoJpegIsRefused()
  {
    // A non-JPEG image fails on its own, while the ranking still loads.
    using var store = OneMap("1", "0.5", "GIF89a not a jpeg");
    using var launcher = await Load(store);
    Assert.True(launcher.Get<bool>("imageFailed"));
    Assert.False(launcher.Get<bool>("rankingFailed"));
  }
}
