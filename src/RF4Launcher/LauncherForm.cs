/*
 * Draws the launcher's fishing-spot page, the delete-point confirmation, the launcher-update panel
 * and hover hints onto the shared canvas, using fixed layout coordinates. Each draw pass registers
 * click areas in hitTargets and hover text in hints, and DrawHint later reads those hints. Spot
 * paging keeps spotIndex as an absolute row index and snaps pages to groups of six, while the
 * water picker pages by WaterPageSize through waterOffset. UpdateLauncher runs one operation at a
 * time, guarded by launcherUpdateCancellation: with no known release it checks, and once a release
 * is known a manual call downloads it and exits. Every visible string goes through T, which picks
 * Russian unless the configured language is exactly "EN".
 */
namespace RF4Launcher;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Glubina.Fishing;

sealed partial class Launcher : Form
{
    /// <summary>
    /// Confirmation sheet for pendingDelete; Cancel only leaves edit mode, and Delete also removes
    /// the point and saves the config.
    /// </summary>
    void DrawDelete()
    {
        Sheet(new RectangleF(248, 199, 464, 188), T("Удалить точку?", "Delete point?"));
        TextAt(pendingDelete.Name, new RectangleF(269, 254, 422, 27), Muted, null, StringAlignment.Near);
        ActionButton(new RectangleF(415, 328, 130, 35), T("Отмена", "Cancel"), CancelEdit);
        ActionButton(new RectangleF(565, 328, 130, 35), T("Удалить", "Delete"), () =>
        {
            // The point is removed before Selected() runs, so SelectedId is rebuilt from the list
            // without the deleted point.
            cfg.Points.Remove(pendingDelete);
            cfg.SelectedId = Selected()?.Id;
            CancelEdit();
            Save();
        }, false, true);
    }

    /// <summary>
    /// Moves by whole pages of six: the current page is spotIndex / 6, step is added and the result
    /// is clamped to the last page. With 14 rows and spotIndex 8 (page 1), step +1 gives page 2 and
    /// spotIndex 12; a further +1 stays at 12. With no rows the index is left alone.
    /// </summary>
    void MoveSpotPage(int step)
    {
        var rows = SpotRowsForPeriod;
        if (rows.Length == 0) return;
        spotIndex = Math.Clamp(spotIndex / 6 + step, 0, (rows.Length - 1) / 6) * 6;
    }

    void DrawFishingSpots()
    {
        // The water picker replaces the whole spots page while it is open.
        if (choosingWater) { DrawWaterPicker(); return; }
        var spots = SpotRowsForPeriod;
        // Resets an index that no longer fits, for example after switching to a shorter period
        // list, so spots[spotIndex] below stays in range.
        if (spotIndex >= spots.Length) spotIndex = 0;

        CardBox(new RectangleF(160, 99, 436, 436), "");
        DrawSpotMap(spots);

        CardBox(new RectangleF(608, 99, 336, 436), "");
        var name = water is null ? T("Водоёмы", "Waterbodies") : T(water.Russian, water.English);
        ActionButton(new RectangleF(622, 112, 263, 34), name, waters.Length == 0 ? null : () =>
        {
            // Opens the picker on the page holding the current water; FindIndex gives -1 when
            // there is no match, which Max turns into 0, and the division rounds down to a page
            // start.
            waterOffset = Math.Max(0, Array.FindIndex(waters, w => w.Id == water?.Id)) / WaterPageSize * WaterPageSize;
            choosingWater = true;
        }, icon: "chevron-down", help: T("Выбрать водоём", "Choose a waterbody"));
        // Refresh is disabled while spotRequest is still in flight.
        ActionButton(new RectangleF(895, 112, 35, 34), "",
            spotRequest is null ? () => LoadFishingMap(null) : null,
            icon: "refresh", help: T("Получить данные с сервера Glubina", "Reload from the Glubina server"));
        // Partial flag for the period being shown; it is null until a ranking has loaded.
        var partial = allTime ? ranking?.AllTimePartial : ranking?.WeeklyPartial;
        var state = new RectangleF(624, 150, 304, 23);
        // Status priority: a failed update, then loading, then either the cache time or the update
        // time, in local HH:mm.
        var period = rankingFailed ? T("Ошибка обновления", "Update failed")
            : ranking is null ? T("Загрузка…", "Loading…")
            : (ranking.Stale ? T("Кэш от ", "Cached at ") : T("Обновлено в ", "Updated at ")) + ranking.UpdatedAt.ToLocalTime().ToString("HH:mm");
        TextAt(period, state, rankingFailed ? Red : Dim, Small, StringAlignment.Near);
        // Shares the status rectangle, aligned to the right edge.
        TextAt(partial == true ? T("Данные неполные", "Partial data") : T("Раз в час", "Hourly"), state, Muted, Small, StringAlignment.Far);
        if (ranking is not null) AddHint(state, T("Обновлено ", "Updated ") + ranking.UpdatedAt.ToLocalTime().ToString("dd.MM.yyyy HH:mm") + T(". Для совпадающих точек берём большее число постов.", ". Matching spots use the higher post count."));
        // Switching period returns to the first row, because indices from the other list have no
        // meaning here.
        ActionButton(new RectangleF(622, 176, 150, 27), T("За неделю", "This week"), () => { allTime = false; spotIndex = 0; }, selected: !allTime);
        ActionButton(new RectangleF(780, 176, 150, 27), T("За всё время", "All time"), () => { allTime = true; spotIndex = 0; }, selected: allTime);

        if (spots.Length == 0)
        {
            // Empty-list message priority: failure or partial data, then still loading, then a
            // hint to try All time when only the weekly list is empty, then a plain no-spots
            // message.
            Paragraph(rankingFailed || partial is true ? T("Данные о точках временно недоступны. Повторите загрузку позже.", "Spot data is temporarily unavailable. Try refreshing later.")
                : ranking is null ? T("Загрузка с сервера Glubina…", "Loading from the Glubina server…")
                : !allTime && ranking.AllTime.Length != 0 ? T("За неделю нет точек. Выберите «За всё время».", "No spots this week. Select All time.")
                : T("За этот период нет точек с координатами.", "No spots with coordinates for this period."),
                new RectangleF(630, 280, 292, 100), Muted, Body);
            return;
        }

        TextAt("№", new RectangleF(630, 206, 28, 20), Dim, Tiny, StringAlignment.Near);
        TextAt(T("ТОЧКА", "SPOT"), new RectangleF(659, 206, 75, 20), Dim, Tiny, StringAlignment.Near);
        TextAt(T("РЫБА", "FISH"), new RectangleF(733, 206, 136, 20), Dim, Tiny, StringAlignment.Near);
        TextAt(T("ПОСТЫ", "POSTS"), new RectangleF(866, 206, 55, 20), Dim, Tiny, StringAlignment.Far);
        // First row of the page that holds spotIndex; rows are 31 units apart starting at y 228.
        var first = spotIndex / 6 * 6;
        var last = Math.Min(first + 6, spots.Length);
        for (var i = first; i < last; i++)
        {
            // Copies the for-loop variable, because the click lambda would otherwise capture the
            // single shared i and select the wrong row.
            var index = i;
            var y = 228 + (i - first) * 31;
            var spot = spots[i];
            var row = new RectangleF(622, y, 308, 29);
            var ink = i == spotIndex ? Accent : Ink;
            DrawListRow(row, i == spotIndex, i % 2 == 0);
            TextAt((i + 1).ToString(), new RectangleF(630, y, 27, 29), Dim, Small, StringAlignment.Near);
            TextAt(spot.Coordinates, new RectangleF(659, y, 73, 29), ink, Medium, StringAlignment.Near);
            // Only the first fish entry is shown in the row; an empty list shows a dash.
            TextAt(spot.Fish.FirstOrDefault()?.Name ?? "—", new RectangleF(733, y, 145, 29), Muted, Small, StringAlignment.Near);
            TextAt(spot.Reports.ToString(), new RectangleF(881, y, 39, 29), ink, Medium, StringAlignment.Far);
            hitTargets.Add(new Hit(row, () => spotIndex = index));
            AddHint(row, SpotDescription(spot));
        }
        // Back is disabled on the first page and forward on the last; both go through
        // MoveSpotPage.
        ActionButton(new RectangleF(622, 421, 44, 27), "", first == 0 ? null : () => MoveSpotPage(-1), icon: "chevron-left");
        TextAt($"{first + 1}–{last} / {spots.Length}", new RectangleF(670, 421, 212, 27), Muted, Small, StringAlignment.Center);
        ActionButton(new RectangleF(886, 421, 44, 27), "", last == spots.Length ? null : () => MoveSpotPage(1), icon: "chevron-right");

        Fill(new RectangleF(622, 457, 308, 1), Line);
        // Always valid here: the list is non-empty and the index was reset above if it was out of
        // range.
        var selected = spots[spotIndex];
        TextAt(selected.Coordinates, new RectangleF(624, 464, 100, 24), AccentText, Section, StringAlignment.Near);
        // Caption choice: all-time fish data comes first, then coordinates containing ':' are
        // treated as a point, otherwise as a grid cell.
        TextAt(selected.FishAllTime ? T("Упоминания за всё время", "All-time fish mentions") : selected.Coordinates.Contains(':') ? T("Упоминания рыб", "Fish mentions") : T("Квадрат · упоминания рыб", "Grid cell · fish mentions"), new RectangleF(718, 464, 210, 24), Muted, Small, StringAlignment.Far);
        var fish = new RectangleF(624, 490, 304, 32);
        Paragraph(selected.Fish.Length == 0 ? T("Вид не указан", "Species unspecified") : FishMentions(selected, 3), fish, Muted);
        AddHint(fish, SpotDescription(selected));
    }

    /// <summary>
    /// Joins the first count fish as "Name ×Mentions" separated by dots.
    /// </summary>
    string FishMentions(FishingSpot spot, int count) =>
        string.Join(" · ", spot.Fish.Take(count).Select(f => $"{f.Name} ×{f.Mentions}"));

    /// <summary>
    /// Hover text: coordinates and post count on the first line, an optional all-time note, then up
    /// to twelve fish.
    /// </summary>
    string SpotDescription(FishingSpot spot) =>
        $"{spot.Coordinates}   ·   {T("Постов", "Posts")} {spot.Reports}\n" +
        (spot.FishAllTime ? T("Рыба за всё время\n", "All-time fish mentions\n") : "") +
        FishMentions(spot, 12);

    void DrawWaterPicker()
    {
        CardBox(new RectangleF(160, 99, 784, 436), T("Выберите водоём", "Select a waterbody"), "map");
        ActionButton(new RectangleF(827, 107, 101, 28), T("Назад", "Back"), () => choosingWater = false, icon: "chevron-left");
        // Lays out up to WaterPageSize buttons in three columns, 254 units apart with 54-unit
        // rows; item 4 lands in column 1, row 1, at x 430, y 212.
        for (var i = 0; i < Math.Min(WaterPageSize, waters.Length - waterOffset); i++)
        {
            var item = waters[waterOffset + i];
            var box = new RectangleF(176 + i % 3 * 254, 158 + i / 3 * 54, 244, 44);
            ActionButton(box, T(item.Russian, item.English), () => LoadFishingMap(item), icon: "pin", selected: water?.Id == item.Id);
        }
        // Paging arrows appear only when the waters do not fit on one page.
        if (waters.Length <= WaterPageSize) return;
        ActionButton(new RectangleF(177, 490, 54, 28), "", waterOffset == 0 ? null : () => waterOffset -= WaterPageSize, icon: "chevron-left");
        ActionButton(new RectangleF(872, 490, 54, 28), "", waterOffset + WaterPageSize >= waters.Length ? null : () => waterOffset += WaterPageSize, icon: "chevron-right");
    }

    /// <summary>
    /// Spot X and Y are fractions of the map from 0 to 1. The view is a square window of side span
    /// (1, or 1/3 when zoomed) centred on the selected spot and clamped inside the map. With X =
    /// 0.9 and span 1/3, left would be 0.733 and is clamped to 0.667.
    /// </summary>
    void DrawSpotMap(FishingSpot[] spots)
    {
        var box = SpotMapBox;
        var selected = spots.ElementAtOrDefault(spotIndex);
        var span = zoomSpot && selected is not null ? 1f / 3 : 1f;
        var left = Math.Clamp((selected?.X ?? .5f) - span / 2, 0, 1 - span);
        var top = Math.Clamp((selected?.Y ?? .5f) - span / 2, 0, 1 - span);
        if (waterImage is not null)
        {
            // The window is converted to source pixels using the width for both axes, so the image
            // is treated as square.
            var size = waterImage.Width;
            canvas!.DrawImage(waterImage, box, new RectangleF(size * left, size * top, size * span, size * span), GraphicsUnit.Pixel);
            // Dims the map with a translucent layer of the background colour (alpha 38).
            Fill(box, Color.FromArgb(38, Background));
        }
        else
        {
            Fill(box, BrandTheme.Rail);
            // Without an image, draws a 10×10 grid placeholder with a status caption.
            for (var i = 1; i < 10; i++) { Fill(new RectangleF(box.X + i * box.Width / 10, box.Y, 1, box.Height), Line); Fill(new RectangleF(box.X, box.Y + i * box.Height / 10, box.Width, 1), Line); }
            TextAt(imageFailed ? T("Карта недоступна", "Map unavailable") : rankingFailed && water is null ? T("Карта недоступна", "Map unavailable") : interfacePreview ? T("Предпросмотр без сети", "Offline preview") : T("Загружаем карту…", "Loading map…"), new RectangleF(214, 486, 328, 25), Muted, Small, StringAlignment.Center);
        }
        if (selected is null) return;
        // Draws from the last index to the first, skipping the selected spot and appending it at
        // the end. Higher-ranked spots therefore paint over lower ones, and the selected spot
        // paints over all of them.
        foreach (var i in Enumerable.Range(0, spots.Length).Reverse().Where(i => i != spotIndex).Append(spotIndex))
        {
            var spot = spots[i];
            // Maps map fractions into the window, then scales them to the box; spots outside the
            // zoomed window fall outside the box and are skipped.
            var x = box.X + (spot.X - left) / span * box.Width;
            var y = box.Y + (spot.Y - top) / span * box.Height;
            if (!box.Contains(x, y)) continue;
            var current = i == spotIndex;
            // Dot radius grows with the square root of the spot's share of spots[0].Reports. A
            // spot with a quarter of those posts gets 4 + 4 × 0.5 = 6, a spot equal to spots[0]
            // gets 8, and the selected spot is always 10.
            var r = current ? 10f : 4 + 4 * MathF.Sqrt(spot.Reports / (float)spots[0].Reports);
            var hit = new RectangleF(x - 9, y - 9, 18, 18);
            // The halo ring is drawn for the selected spot and for the dot under the pointer.
            if (current || hit.Contains(pointer)) Dot(x - r - 4, y - r - 4, Color.FromArgb(145, Accent), 2 * r + 8);
            Dot(x - r, y - r, BrandTheme.Rail, 2 * r);
            Dot(x - r + 2, y - r + 2, current ? Accent : Color.FromArgb(255, 185, 80), 2 * r - 4);
            // The foreach variable is fresh on each pass, so capturing i here selects the correct
            // spot.
            hitTargets.Add(new Hit(hit, () => spotIndex = i));
            AddHint(hit, SpotDescription(spot));
            if (!current) continue;
            var label = $"{spot.Coordinates}  ·  {spot.Reports}";
            var width = TextWidth(label, Medium) + 20;
            // The label is kept inside the box horizontally, and it is placed below the dot when
            // the dot is within 47 units of the top edge.
            var tag = new RectangleF(Math.Clamp(x - width / 2, box.Left, box.Right - width), y < box.Top + 47 ? y + 16 : y - 43, width, 27);
            Round(tag, Background, Accent, 7);
            TextAt(label, tag, Accent, Medium, StringAlignment.Center);
        }
        ActionButton(new RectangleF(181, 120, 42, 28), zoomSpot ? "1×" : "3×", () => zoomSpot = !zoomSpot, help: zoomSpot ? T("Весь водоём", "Whole map") : T("Приблизить точку", "Zoom to spot"));
    }

    /// <summary>
    /// Runs the automatic check at most once per session, never in preview mode, and only when no
    /// release is already known.
    /// </summary>
    void CheckStartupUpdate()
    {
        if (startupUpdateChecked || interfacePreview) return;
        startupUpdateChecked = true;
        if (availableLauncherRelease is null) _ = UpdateLauncher(true);
    }

    void DrawLauncherUpdate()
    {
        var available = availableLauncherRelease is not null;
        var message = launcherUpdateMessage.Length != 0 ? launcherUpdateMessage :
            T("Версия ", "Version ") + LauncherUpdate.CurrentVersion;
        TextAt(message, new RectangleF(574, 263, 151, 44), launcherUpdateError ? Red : Muted, Small, StringAlignment.Near);
        // Disabled in preview mode, while an update operation is running, or when a release is
        // ready but fishing is active or starting; the help text explains that last case.
        ActionButton(new RectangleF(730, 268, 196, 34), available
            ? T("Обновить и перезапустить", "Update and restart")
            : T("Проверить обновления", "Check for updates"),
            interfacePreview || launcherUpdateCancellation is not null || available && (fishingActive || fishingStarting) ? null : () => _ = UpdateLauncher(),
            available, false, "refresh",
            help: available && (fishingActive || fishingStarting) ?
                T("Остановите ловлю перед обновлением.", "Stop fishing before updating.") : null);
    }

    /// <summary>
    /// With no known release this checks for one; otherwise it downloads the release and exits. An
    /// automatic call only ever checks.
    /// </summary>
    async Task UpdateLauncher(bool automatic = false)
    {
        // Only one check or download runs at a time; the token source doubles as the in-progress
        // marker.
        if (launcherUpdateCancellation is not null) return;
        var release = availableLauncherRelease;
        // A known release is never installed automatically, and never while fishing is active or
        // starting.
        if (release is not null && (automatic || fishingActive || fishingStarting)) return;
        // Allows 12 seconds for a check and 5 minutes for a download; the source is disposed when
        // the method returns.
        using var timeout = new CancellationTokenSource(release is null ? TimeSpan.FromSeconds(12) : TimeSpan.FromMinutes(5));
        launcherUpdateCancellation = timeout;
        launcherUpdateError = false;
        launcherUpdateMessage = release is null ? T("Проверяем…", "Checking…") : T("Скачиваем…", "Downloading…");
        Invalidate();
        try
        {
            if (release is null)
            {
                availableLauncherRelease = await LauncherUpdate.Check(StoreEndpoint(), timeout.Token);
                // Drops the result if the form has closed or the timeout fired.
                if (IsDisposed || timeout.IsCancellationRequested) return;
                launcherUpdateMessage = availableLauncherRelease is not null
                    ? T("Доступна ", "Available ") + availableLauncherRelease.Version
                    : automatic ? "" : T("Актуальная версия", "Up to date");
                // An automatic check that finds a release reports it through a notification
                // instead of the status text.
                if (automatic && availableLauncherRelease is { } available)
                    Notify(T("Доступна Glubina " + available.Version + ". Откройте «Статус» для обновления.",
                        "Glubina " + available.Version + " is available. Open Status to update."), false);
            }
            else
            {
                await LauncherUpdate.Prepare(StoreEndpoint(), release, timeout.Token);
                // Exits only after Prepare completes without throwing.
                if (!IsDisposed) ExitLauncher();
            }
        }
        catch (Exception error) when (error is IOException or InvalidDataException or UnauthorizedAccessException
            or InvalidOperationException or HttpRequestException or OperationCanceledException
            or System.Security.Cryptography.CryptographicException or FormatException
            or JsonException or Win32Exception)
        {
            // Failures during disposal or a requested exit are not logged or shown.
            if (IsDisposed || exitRequested) return;
            LauncherLog.Error("Launcher update", error);
            // Automatic failures are logged but stay silent in the UI.
            launcherUpdateError = !automatic;
            launcherUpdateMessage = automatic ? "" : T("Ошибка обновления", "Update failed");
            if (!automatic) Notify(error is UnauthorizedAccessException
                ? T("Нет прав на запись в папку лаунчера.", "The launcher folder is not writable.")
                : T("Не удалось получить обновление. Повторите попытку.", "Could not get the update. Try again."), true);
        }
        finally
        {
            // Clearing the marker re-enables the update button.
            launcherUpdateCancellation = null;
            if (!IsDisposed) Invalidate();
        }
    }

    void AddHint(RectangleF box, string text)
    {
        // Empty hint text is dropped, so it never wins the lookup in DrawHint.
        if (text.Length > 0) hints.Add(new Hint(box, text));
    }

    void TrackHintPointer(PointF location)
    {
        // Movements under 4 units (sum of the X and Y distances) do not restart the hint delay.
        if (MathF.Abs(location.X - hintPointer.X) + MathF.Abs(location.Y - hintPointer.Y) < 4) return;
        hintPointer = location;
        hintSince = Environment.TickCount64;
    }

    void DrawHint()
    {
        // The last registered hint under the pointer wins, which matches the element drawn most
        // recently and so on top.
        var hint = hints.FindLast(item => item.Box.Contains(pointer));
        if (hint != activeHint) { activeHint = hint; hintSince = Environment.TickCount64; }
        // No hint is shown during a slider drag, a pressed button or a panel drag, or within 550
        // ms of the hint changing.
        if (hint is null || draggedSlider is not null || pressed is not null ||
            panelDragStart is not null || Environment.TickCount64 - hintSince < 550) return;
        // Width is the text width plus 26, held between 48 and 324 layout units. Wrapping is then
        // measured in device pixels through scaleX, and the height is converted back with scaleY
        // and capped at 568.
        var width = Math.Clamp(MathF.Ceiling(TextWidth(hint.Text, Small)) + 26, 48, 324);
        var textSize = new Size((int)MathF.Floor((width - 24) * scaleX), int.MaxValue);
        var measured = TextRenderer.MeasureText(canvas!, hint.Text, PixelFont(Small), textSize,
            TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
        var height = Math.Min(568, MathF.Ceiling(measured.Height / scaleY) + 20);
        // Keeps the tip 12 units inside the overlay width. When it would pass y 580 below the
        // pointer, it is placed above the pointer instead.
        var x = Math.Clamp(pointer.X - width / 2, 12, OverlayWidth - width - 12);
        var y = pointer.Y + 23;
        if (y + height > 580) y = Math.Max(12, pointer.Y - height - 12);
        // Draws a soft shadow offset by 2 and 4 units beneath the tip.
        Round(new RectangleF(x + 2, y + 4, width, height), Color.FromArgb(100, 0, 0, 0), null, 8);
        Round(new RectangleF(x, y, width, height), BrandTheme.Row, BrandTheme.MarkBorder, 8);
        Paragraph(hint.Text, new RectangleF(x + 12, y + 10, width - 24, height - 16), Ink, Small);
    }

    string ConfigPath => RuntimeFiles.ConfigPath;

    string IniPath => RuntimeFiles.SettingsPath;
    string FishingLogPath => Path.Combine(root, "msctf-render.log");
    /// <summary>
    /// Any language value other than "EN" selects Russian.
    /// </summary>
    bool Russian => cfg.Language != "EN";
    string T(string ru, string en) => Russian ? ru : en;

    void ShowLicenses()
    {
        // The path is passed through ArgumentList, so spaces in it need no manual quoting.
        Process.Start(new ProcessStartInfo("notepad.exe")
        {
            UseShellExecute = false,
            ArgumentList = { Path.Combine(RuntimeFiles.DataDirectory, "ThirdParty-LICENSES.txt") },
        });
    }

    void ShowErrorLog()
    {
        try
        {
            // Creates the log file if it is missing so Notepad opens an existing file; ReadWrite
            // sharing leaves other writers unblocked.
            using (File.Open(LauncherLog.PathName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite)) { }
            Process.Start(new ProcessStartInfo("notepad.exe")
            {
                UseShellExecute = false,
                ArgumentList = { LauncherLog.PathName },
            });
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or Win32Exception)
        {
            Notify(error.Message, true);
        }
    }

    /// <summary>
    /// A JSON literal null deserialises to null and is turned into a JsonException.
    /// </summary>
    static Settings ParseSettings(string text) =>
        JsonSerializer.Deserialize<Settings>(text) ?? throw new JsonException("Empty launcher configuration.");
}
