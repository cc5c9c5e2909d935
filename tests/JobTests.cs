/*
 * Drives Visitor Calendar end to end through a fresh Host per test. Each test changes game or
 * partner state, then reads what was drawn from tooltip text, button clicks and children found by
 * name. Expectations rest on Host's schedule, with the hermit on day 2 and the merchant on day 5,
 * and on the caravan having no Cast entry, which is why it shows as "ActorCaravan".
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using SuperFantasyKingdom;
using SuperFantasyKingdom.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VisitorCalendar;
using Xunit;

/// <summary>One test per job in the plug-in's job list, each run from the loader's start.</summary>
public class JobTests
{
    [Fact]
    public void CalendarBindsPortraitsToDayCells()
    {
        using var host = new Host();
        var days = host.Open().transform.Find("Panel/Days");
        // Day 2's cell holds a portrait named after the actor whose sprite is the very Cast
        // avatar. Day 1 has no visitor and gets no portraits container.
        var portrait = days.Find("Day 2/Visitor portraits/ActorHermit").GetComponent<Image>();
        Assert.Same(DialogueManager.Instance.Cast[Actors.ActorHermit].avatar, portrait.sprite);
        Assert.Null(days.Find("Day 1/Visitor portraits"));
    }

    [Fact]
    public void HoverShowsAndHidesTheDaysVisitors()
    {
        using var host = new Host();
        // Day 5 lists the merchant, then the caravan, both as forecasts, with the inspect hint
        // last.
        Assert.Equal("Day 5\nMerchant  ·  Forecast\nActorCaravan  ·  Forecast\nSelect day to inspect", host.Hover(5));
        Assert.True(TooltipManager.Instance.Visible);
        Object.FindObjectOfType<UICalendar>().OnExitDay();
        Assert.False(TooltipManager.Instance.Visible);
    }

    [Fact]
    public void InspectPagesThroughTheDayAndGoesBack()
    {
        using var host = new Host();
        var panel = host.Open().transform.Find("Panel");
        panel.Find("Days/Day 7").GetComponent<Button>().onClick.Invoke();
        Assert.False(panel.Find("Days").gameObject.activeSelf);
        // Day 7 holds the hermit and the caravan, so paging goes 1/2, then 2/2, then wraps to the
        // hermit, and Previous wraps back to 2/2.
        Assert.Equal("Day 7  ·  1/2", Host.Text(panel, "Appointment/Day"));
        Assert.Equal("Hermit", Host.Text(panel, "Appointment/Name"));
        panel.Find("Appointment/Next").GetComponent<Button>().onClick.Invoke();
        Assert.Equal("ActorCaravan", Host.Text(panel, "Appointment/Name"));
        panel.Find("Appointment/Next").GetComponent<Button>().onClick.Invoke();
        Assert.Equal("Hermit", Host.Text(panel, "Appointment/Name"));
        panel.Find("Appointment/Previous").GetComponent<Button>().onClick.Invoke();
        Assert.Equal("Day 7  ·  2/2", Host.Text(panel, "Appointment/Day"));
        // Cancel(true) steps back from the appointment page to the day grid and leaves the
        // calendar open.
        OverlayManager.Instance.Cancel(true);
        Assert.True(panel.Find("Days").gameObject.activeSelf);
        Assert.True(OverlayManager.Instance.IsCalendarOpen());
    }

    [Fact]
    public void ShortcutClosesAndRestoresFocusAndMinimizedButton()
    {
        using var host = new Host();
        var previous = new GameObject("Previous", typeof(Button));
        EventSystem.current.SetSelectedGameObject(previous);
        OverlayManager.Instance.Minimize(new GameObject("Merchant"));
        // The minimized button is a private field, so Traverse reads it.
        var minimized = Traverse.Create(OverlayManager.Instance).Field<GameObject>("openMinimizedButton").Value;
        host.Open();
        Assert.False(minimized.activeSelf);
        Assert.Equal("Day 1", EventSystem.current.currentSelectedGameObject.name);
        // Perform marks the action for the next frame, so the Frame below must run before the
        // shortcut is seen.
        GamepadManager.Instance.GetPlayerInput().actions.FindAction("Overlay/Calendar").Perform();
        GameObject.Frame();
        Assert.False(OverlayManager.Instance.IsCalendarOpen());
        Assert.True(minimized.activeSelf);
        Assert.Same(previous, EventSystem.current.currentSelectedGameObject);
    }

    [Fact]
    public void PageCallTurnsTheOpenCalendar()
    {
        using var host = new Host();
        var calendar = host.Open();
        CalendarPageApi.SetPage(calendar, 2, null);
        Assert.NotNull(calendar.transform.Find("Panel/Days").GetChild(0).Find("Visitor portraits/ActorHermit"));
    }

    [Fact]
    public void BadgeListsTodaysVisitorsAndOpensTheCalendar()
    {
        using var host = new Host();
        WorldManager.Instance.StartDay(2);
        // The extra frame lets the badge draw day 2, the hermit's day. A left click then opens the
        // calendar.
        var badge = Host.Clock().transform.Find("Visitor Calendar");
        GameObject.Frame();
        Assert.Equal(new[] { "Calendar", "Hermit\nVisited" }, Badge(badge));
        badge.GetComponent<DayBadge>().OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Left });
        Assert.True(OverlayManager.Instance.IsCalendarOpen());
    }

    /// <summary>
    /// Reads only direct children, in order. A child with no TextMeshProUGUI gives null through ?.
    /// and is dropped.
    /// </summary>
    internal static string[] Badge(Transform badge) =>
        badge.Cast<Transform>().Select(t => t.GetComponent<TextMeshProUGUI>()?.text).Where(t => t != null).ToArray();

    [Fact]
    public void PreferencesChangeBadgeAndCalendar()
    {
        // Compact folds the badge into a count: with the hermit hidden, day 5 counts its merchant
        // and caravan as 2. TodayOnly leaves day 7 with no appointment lines.
        using var host = new Host("[HUD]\nBadgeDensity = Compact\n[Visitors]\nShowHermit = false\n[Calendar]\nForecastRange = TodayOnly\n");
        WorldManager.Instance.StartDay(5);
        var badge = Host.Clock().transform.Find("Visitor Calendar");
        GameObject.Frame();
        Assert.Equal(new[] { "Calendar  ·  2" }, Badge(badge));
        Assert.Equal("Day 7\nBoss Attack\nNo Appointments Shown", host.Hover(7));
    }

    [Fact]
    public void NoticesMarkDeadlineAndCommissionDays()
    {
        using var host = new Host();
        // The contract is due on day 8 and the commission on day 1. Both are set before the first
        // Hover opens the calendar, so it binds both.
        host.Partner<WeeklyContracts.Plugin>().Accept("Baron Ost", 12, "Planks", 8);
        host.Partner<CaravanCommissions.Plugin>().Prepay(1);
        Assert.EndsWith("Delivery Due\nSelect day to inspect", host.Hover(8));
        Assert.NotNull(Object.FindObjectOfType<UICalendar>().transform.Find("Panel/Days/Day 8/Delivery marker"));
        Assert.Contains("\nCommission Delivery\n", host.Hover(1));
    }

    [Fact]
    public void ArrivalsOffersAndClaimsAreRecorded()
    {
        using var host = new Host();
        WorldManager.Instance.StartDay(2);
        var overlay = new GameObject("Merchant").AddComponent<UIOverlayMerchant>();
        var card = new GameObject("Card").AddComponent<UICardUnit>();
        card.transform.SetParent(overlay.transform);
        host.Partner<WeeklyHermit.Plugin>().Offer(overlay);
        card.Callback();
        WorldManager.Instance.StartDay(5);
        // Guests[1] is the merchant because Host adds the hermit first. Moving to day 6 puts both
        // visits in the past.
        overlay.Init(); overlay.SetCallback(WorldManager.Instance.Guests[1].Offer);
        card.Callback();
        WorldManager.Instance.StartDay(6);
        Assert.Contains("Hermit  ·  Visited · Claimed", host.Hover(2));
        Assert.Contains("Merchant  ·  Visited · Claimed", host.Hover(5));
    }

    [Fact]
    public void SavingWritesVisitsAndLoadingReadsThem()
    {
        using var host = new Host();
        WorldManager.Instance.StartDay(2);
        GameDataManager.Instance.GenerateGameData();
        // Single throws unless saving wrote exactly one .visits file under the config folder.
        Assert.Equal(new[] { "2|1|0" }, File.ReadAllLines(Directory.GetFiles(Path.Combine(host.Folder, "VisitorCalendar"), "*.visits").Single()));
        GameDataManager.Instance.Load();
        Assert.Contains("Hermit  ·  Visited", host.Hover(2));
    }

    [Fact]
    public void ForecastFollowsAnotherModsGuestDay()
    {
        using var host = new Host();
        var other = new Harmony("test.hermitdate");
        // Load and StartDay run after the patch, so the calendar reads the moved day. The finally
        // block unpatches it so later tests don't inherit it.
        other.Patch(AccessTools.DeclaredMethod(typeof(GuestHermit), "GetDay"), postfix: new HarmonyMethod(typeof(JobTests), nameof(MoveHermit)));
        try
        {
            GameDataManager.Instance.Load();
            WorldManager.Instance.StartDay(1);
            Assert.Contains("Hermit  ·  Forecast", host.Hover(4));
            Assert.DoesNotContain("Hermit", host.Hover(2));
        }
        finally { other.UnpatchAll(other.Id); }
    }

    /// <summary>
    /// Harmony passes the original's return value by reference as __result, so this postfix
    /// replaces whatever GetDay returned.
    /// </summary>
    static void MoveHermit(ref int __result) => __result = 4;

    [Fact]
    public void CharterBooksTheFirstMerchantVisit()
    {
        // Without the daily caravan, day 16 shows a caravan forecast. The charter uses Host's run
        // ID, and Open then rebinds the calendar.
        using var host = new Host("", Host.Partners.Where(t => t != typeof(DailyCaravan.Plugin)).ToArray());
        Assert.Contains("ActorCaravan  ·  Forecast", host.Hover(16));
        host.Partner<KingdomCharters.Plugin>().Charter("run-1", KingdomCharters.Choice.Merchant, 16);
        host.Open();
        Assert.Contains("No Known Appointments", host.Hover(16));
    }

    [Fact]
    public void DailyCaravanDecisionIsReplayed()
    {
        using var host = new Host();
        Host.Clock();
        WorldManager.Instance.StartDay(3);
        var caravan = host.Partner<DailyCaravan.Plugin>();
        caravan.Arrive(1);
        caravan.Claim("Iron");
        // While it is still day 3, the claim reads "Claimed Today". After day 4's decline, day 4
        // reads just "Visited", and day 3 is replayed as claimed.
        Assert.Contains("ActorCaravan  ·  Claimed Today", host.Hover(3));
        WorldManager.Instance.StartDay(4);
        GameObject.Frame();
        caravan.Arrive(1);
        caravan.Decline();
        WorldManager.Instance.StartDay(5);
        GameObject.Frame();
        host.Open();
        Assert.Contains("ActorCaravan  ·  Visited\n", host.Hover(4));
        Assert.Contains("ActorCaravan  ·  Visited · Claimed", host.Hover(3));
    }

    [Fact]
    public void MissingActorAndTitleAreSupplied()
    {
        using var host = new Host();
        var calendar = host.Open();
        // With no Cast entry, the caravan's title falls back to the enum name and its image is
        // null.
        Assert.Equal("ActorCaravan", calendar.GetGuestTitle((int)Actors.ActorCaravan));
        Assert.Null(calendar.GetGuestImage((int)Actors.ActorCaravan));
        Assert.Equal("Hermit", calendar.GetGuestTitle((int)Actors.ActorHermit));
    }
}
