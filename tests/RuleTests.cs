using System.Collections.Generic;
using SuperFantasyKingdom;
using VisitorCalendar;
using Xunit;

public class RuleTests
{
    [Fact]
    public void HistoryRoundTripsAndKeepsClaims()
    {
        var history = new VisitHistory();
        history.Record(3, Actors.ActorHermit, true);
        history.Record(3, Actors.ActorHermit, false);
        history.RecordCaravan(4, CaravanDecision.Pending);
        var restored = new VisitHistory();
        restored.Restore(new List<string>(history.Lines()) { "bad", "9|1|1" }, 5);
        Assert.True(restored.Days[3][Actors.ActorHermit]);
        Assert.False(restored.Days.ContainsKey(4));
        Assert.False(restored.Days.ContainsKey(9));
    }

    [Fact]
    public void ForecastsHermitAndCaravanCycles()
    {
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
        ReadContract late = (out string n, out int q, out string i, out int d) => { n = "A"; q = 1; i = "B"; d = 12; return true; };
        ReadCommission later = (out int d) => { d = 8; return true; };
        var notices = CalendarNotice.Read(s, late, later, e => { });
        Assert.Single(notices);
        Assert.Null(notices[0].Day);
    }

    [Fact]
    public void PreferencesFilterKindsAndRange()
    {
        var s = new Schedule { Today = 5, LastDay = 29, HermitInterval = 5 };
        s.Known.Add(Actors.ActorHermit);
        var preferences = new CalendarPreferences { Forecasts = ForecastRange.Next3Days };
        Assert.Empty(preferences.VisibleVisitors(s, 12));
        Assert.Single(preferences.VisibleVisitors(s, 7));
        preferences.ShowHermit = false;
        Assert.Empty(preferences.VisibleVisitors(s, 7));
    }
}
