/*
 * Unit tests for the visitor calendar's rules: saving and restoring visit history, forecasting
 * when visitors arrive, building notices from contract and commission readers, reading saved claim
 * files, and deciding which visits and charters count. Most tests build their objects directly and
 * check the results. Only the legacy-claims test touches shared state: it writes files into the
 * folder that Host provides and sets data on the GameDataManager.Instance singleton.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SuperFantasyKingdom;
using VisitorCalendar;
using Xunit;

public class RuleTests
{
    [Fact]
    public void HistoryRoundTripsAndKeepsClaims()
    {
        var history = new VisitHistory();
        // The test expects this first true to outlast the later false for the same day and actor,
        // and to survive the round trip.
        history.Record(3, Actors.ActorHermit, true);
        history.Record(3, Actors.ActorHermit, false);
        // The test expects a pending caravan decision to leave no entry for day 4 after restoring.
        history.RecordCaravan(4, CaravanDecision.Pending);
        var restored = new VisitHistory();
        // A malformed line and a line for day 9 are appended, and Restore gets 5 as its limit; the
        // test expects both extra lines to be dropped.
        restored.Restore(new List<string>(history.Lines()) { "bad", "9|1|1" }, 5);
        Assert.True(restored.Days[3][Actors.ActorHermit]);
        Assert.False(restored.Days.ContainsKey(4));
        Assert.False(restored.Days.ContainsKey(9));
    }

    [Fact]
    public void ForecastsHermitAndCaravanCycles()
    {
        // The caravan cycle runs 3, 5, 7 and so on, so day 4 has no visitor and the next caravan
        // after today (day 5) is day 7.
        var s = new Schedule { Today = 5, LastDay = 29, HermitInterval = 5, CaravanStart = 3, CaravanInterval = 2, CaravansUnlocked = true };
        s.Known.UnionWith(new[] { Actors.ActorHermit, Actors.ActorCaravan });
        Assert.Equal(new[] { Actors.ActorHermit, Actors.ActorCaravan }, s.ForDay(7));
        Assert.Empty(s.ForDay(4));
        Assert.Equal(7, s.NextCaravan());
    }

    [Fact]
    public void NoticesDropLateDeadlinesAndMoveCommissions()
    {
        var s = new Schedule { Today = 5, LastDay = 10 };
        // The contract deadline of 12 falls after LastDay 10, and the commission lands on day 8;
        // the test expects a single notice with no day.
        ReadContract late = (out string n, out int q, out string i, out int d) => { n = "A"; q = 1; i = "B"; d = 12; return true; };
        ReadCommission later = (out int d) => { d = 8; return true; };
        var notices = CalendarNotice.Read(s, late, later, e => { });
        Assert.Single(notices);
        Assert.Null(notices[0].Day);
        // A reader that throws is reported through the warning callback, and the commission notice
        // is still returned.
        ReadContract broken = (out string n, out int q, out string i, out int d) => throw new InvalidOperationException();
        var warnings = new List<Exception>();
        var kept = CalendarNotice.Read(s, broken, (out int d) => { d = 5; return true; }, warnings.Add);
        Assert.Single(warnings);
        Assert.Equal("Commission Delivery", kept.Single().Title);
    }

    [Fact]
    public void LegacyClaimsAreReadOnlyWithoutAVisitsFile()
    {
        // The using declaration disposes the host when the test ends.
        using var host = new Host();
        GameDataManager.Instance.m_GameData = new GameData { runID = "run-1", lastPlayed = "2026-12-24", hash = "h", day = 4 };
        var folder = Directory.CreateDirectory(Path.Combine(host.Folder, "VisitorCalendar")).FullName;
        // This claim file's name is hashed from a key that includes day 4, and the file holds a
        // merchant claim plus an unusable line and a junk line.
        File.WriteAllLines(Path.Combine(folder, Helper.GenerateHash("0|run-1|4|2026-12-24|h") + ".txt"), new[] { "ActorMerchant", "None", "junk" });
        GameDataManager.Instance.Load();
        Assert.Contains("Merchant  ·  Claimed Today", host.Hover(5));
        // The visits file's key leaves out the day; once it exists, the test expects hover text
        // built from it instead of from the legacy claim.
        File.WriteAllLines(Path.Combine(folder, Helper.GenerateHash("0|run-1|2026-12-24") + ".visits"), new[] { "5|2|0" });
        GameDataManager.Instance.Load();
        host.Open();
        Assert.Contains("Merchant  ·  Visited", host.Hover(5));
    }

    [Fact]
    public void CaravanDecisionNeedsAValidVisit()
    {
        Assert.Equal(CaravanDecision.Unavailable, CaravanReplay.Read(null));
        Assert.Equal(CaravanDecision.Unavailable, CaravanReplay.Read(new object()));
        // A kingdom of -1 makes the visit invalid, even when an item is selected.
        Assert.Equal(CaravanDecision.Unavailable, CaravanReplay.Read(new DailyCaravan.CaravanVisit { kingdom = -1, selected = "Iron" }));
        // A selected item counts as claimed even when the visit is also marked declined.
        Assert.Equal(CaravanDecision.Claimed, CaravanReplay.Read(new DailyCaravan.CaravanVisit { selected = "Iron", declined = true }));
        Assert.Equal(CaravanDecision.Declined, CaravanReplay.Read(new DailyCaravan.CaravanVisit { declined = true }));
        Assert.Equal(CaravanDecision.Pending, CaravanReplay.Read(new DailyCaravan.CaravanVisit()));
    }

    [Fact]
    public void CharterBooksOnlyThisRunsMerchantOutsideOtherModes()
    {
        var charters = new KingdomCharters.Plugin();
        charters.Charter("run-1", KingdomCharters.Choice.Merchant, 0);
        // A booking needs a merchant charter for the same run and both flags false.
        Assert.Equal(0, MerchantBooking.FirstVisit(charters, "run-1", false, false));
        Assert.Null(MerchantBooking.FirstVisit(charters, "run-2", false, false));
        Assert.Null(MerchantBooking.FirstVisit(charters, "run-1", true, false));
        Assert.Null(MerchantBooking.FirstVisit(charters, "run-1", false, true));
        // After a later Builder charter for the same run, the merchant booking is no longer found.
        charters.Charter("run-1", KingdomCharters.Choice.Builder, 9);
        Assert.Null(MerchantBooking.FirstVisit(charters, "run-1", false, false));
        // A pending charter may still move the earliest caravan day, so that day is not forecast.
        var s = new Schedule { Today = 5, LastDay = 29, PendingMerchantCharter = true };
        s.Known.Add(Actors.ActorCaravan);
        s.FixedDays[Actors.ActorCaravan] = 16;
        Assert.Empty(s.ForDay(16));
        Assert.Null(s.NextCaravan());
    }

    [Fact]
    public void OnlyCompletedConfirmedVisitorCardsAreClaims()
    {
        var claims = new HashSet<Actors>();
        // A boss card, an unconfirmed card and a call with false all leave the claim set empty.
        new CardResolution { Actor = Actors.BossAaron, Confirmed = true }.Finish(claims, true);
        new CardResolution { Actor = Actors.ActorHermit }.Finish(claims, true);
        new CardResolution { Actor = Actors.ActorHermit, Confirmed = true }.Finish(claims, false);
        Assert.Empty(claims);
        new CardResolution { Actor = Actors.ActorHermit, Confirmed = true }.Finish(claims, true);
        Assert.Single(claims);
    }

    [Fact]
    public void PreferencesFilterKindsAndRange()
    {
        var s = new Schedule { Today = 5, LastDay = 29, HermitInterval = 5 };
        s.Known.Add(Actors.ActorHermit);
        // With the three-day range starting from today (day 5), day 7 is shown and day 12 is
        // hidden.
        var preferences = new CalendarPreferences { Forecasts = ForecastRange.Next3Days };
        Assert.Empty(preferences.VisibleVisitors(s, 12));
        Assert.Single(preferences.VisibleVisitors(s, 7));
        // Turning off the hermit kind hides that visitor even inside the range.
        preferences.ShowHermit = false;
        Assert.Empty(preferences.VisibleVisitors(s, 7));
    }
}
