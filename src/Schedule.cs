/*
 * Holds one run's visitor state and works out which actors each calendar day shows. ForDay always
 * lists recorded history, and for today and later days it adds fixed days, weekly invitations, the
 * hermit cycle, the caravan cycle and today's arrivals, passing each through a shared filter.
 * HasVisit and Status label a single entry. NextCaravan gathers candidate days and confirms each
 * one through ForDay. The fields are filled in by other code before these methods are called.
 */
using System;
using System.Collections.Generic;
using SuperFantasyKingdom;

namespace VisitorCalendar;

internal sealed class Schedule
{
    internal readonly Dictionary<Actors, int> FixedDays = new();
    internal readonly int[] Invitations = new int[4];
    internal readonly HashSet<Actors> Known = new();
    internal readonly HashSet<Actors> Arrived = new();
    internal VisitHistory History = new();
    internal bool CaravanGateOpened = true, VanillaCaravanUnlock = true;
    internal bool SharedArrivalOverride;
    internal int CaravanInterval = 1;
    internal readonly HashSet<Actors> ArrivalOnly = new();
    internal bool HermitOfferPossible = true;
    internal bool AllowBeforeGiantGate;
    internal int ConsumedCaravanDay;
    internal bool PendingMerchantCharter;
    internal int Today, LastDay, HermitInterval, HermitFirstReturn;
    internal int CaravanStart;
    internal bool CaravansUnlocked;
    internal bool Challenge;

    internal List<Actors> ForDay(int day)
    {
        List<Actors> result = new();
        // Days outside 1..LastDay give an empty list, and past days show only what history
        // recorded.
        if (day < 1 || day > LastDay) return result;

        if (History.Days.TryGetValue(day, out Dictionary<Actors, bool>? recorded))
            foreach (Actors actor in recorded.Keys) Add(actor, true);
        if (day < Today) return result;

        foreach (KeyValuePair<Actors, int> fixedDay in FixedDays)
            if (fixedDay.Value == day) Add(fixedDay.Key);

        if (day <= 28 && day % 7 == 0)
        {
            // Only days 7, 14, 21 and 28 have an invitation slot: day 7 uses index 0 and day 28
            // uses index 3.
            Actors invited = (Actors)Invitations[day / 7 - 1];
            Add(invited == Actors.GuestMerchantOfCharters ? Actors.Caravaneer : invited);
        }

        // With HermitFirstReturn 2 or less the first visit is 2 + interval; for example interval 5
        // gives days 7, 12, 17 and so on.
        int hermitFirst = HermitFirstReturn > 2 ? HermitFirstReturn : 2 + HermitInterval;
        if (!Challenge && HermitInterval > 0 && day >= hermitFirst && (day - hermitFirst) % HermitInterval == 0
            && (day != Today || HermitOfferPossible)) Add(Actors.ActorHermit);

        // Start 3 with interval 4 gives days 3, 7, 11 and so on. Under vanilla unlock these need
        // CaravansUnlocked or a day past 14; otherwise only today counts, and only once caravans
        // are unlocked.
        if (!Challenge && CaravanStart > 0 && CaravanInterval > 0 && day >= CaravanStart && (day - CaravanStart) % CaravanInterval == 0
            && (VanillaCaravanUnlock ? CaravansUnlocked || day > 14 : day == Today && CaravansUnlocked))
            Add(Actors.ActorCaravan, false, AllowBeforeGiantGate);

        if (day == Today) foreach (Actors actor in Arrived) Add(actor, true);
        return result;

        void Add(Actors actor, bool observed = false, bool beforeGate = false)
        {
            // Observed entries skip this filter. Forecasts are dropped under the shared override
            // or for arrival-only actors, and the merchant is also dropped behind a closed gate,
            // on the consumed day, or on a day a pending charter could still move.
            if (!observed &&
                (SharedArrivalOverride || ArrivalOnly.Contains(actor)
                || actor == Actors.ActorCaravan
                    && ((!CaravanGateOpened && !beforeGate)
                        || day == ConsumedCaravanDay || CanStillMove(day)))) return;
            // Only known actors are listed unless beforeGate is set, and duplicates are dropped.
            if ((Known.Contains(actor) || beforeGate) && !result.Contains(actor))
                result.Add(actor);
        }
    }

    internal bool HasVisit(int day, Actors actor, out bool claimed)
    {
        claimed = false;
        // Today's arrivals count as visits even with no history entry, and claimed is then false.
        return History.Days.TryGetValue(day, out Dictionary<Actors, bool>? recorded) && recorded.TryGetValue(actor, out claimed) || day == Today && Arrived.Contains(actor);
    }

    internal string Status(int day, Actors actor, bool claimedToday)
    {
        bool recorded = HasVisit(day, actor, out bool claimed);
        if (day == Today && claimedToday) return "Claimed Today";
        // The combined claimed label appears only for past days; a claim recorded today reads
        // Visited unless claimedToday is set.
        return day < Today && recorded && claimed ? "Visited · Claimed" : recorded ? "Visited" : "Forecast";
    }

    internal int? NextCaravan()
    {
        if (Today >= LastDay) return null;
        int? next = null;
        void Consider(int day)
        {
            // Only days after Today and up to LastDay count, and the earliest one is kept.
            if (day <= Today || day > LastDay || next != null && day >= next.Value) return;
            if (ForDay(day).Contains(Actors.ActorCaravan)) next = day;
        }
        if (FixedDays.TryGetValue(Actors.ActorCaravan, out int fixedDay)) Consider(fixedDay);
        for (int index = 0; index < Invitations.Length; index++)
            if (Invitations[index] == (int)Actors.ActorCaravan) Consider((index + 1) * 7);
        foreach (KeyValuePair<int, Dictionary<Actors, bool>> day in History.Days)
            if (day.Key > Today && day.Value.ContainsKey(Actors.ActorCaravan)) Consider(day.Key);
        if (Challenge || CaravanStart <= 0 || CaravanInterval <= 0 || !VanillaCaravanUnlock || SharedArrivalOverride || ArrivalOnly.Contains(Actors.ActorCaravan)) return next;
        // Long math avoids overflow. For Today 9, start 3, interval 4 and unlocked, the start is
        // 10 and rounds up to 11; when locked, 15 is already on the cycle.
        long phase = Math.Max(Math.Max(Today + 1L, CaravanStart), CaravansUnlocked ? 1 : 15);
        phase += (CaravanInterval - (phase - CaravanStart) % CaravanInterval) % CaravanInterval;
        while (phase <= LastDay && (phase == ConsumedCaravanDay || CanStillMove((int)phase))) phase += CaravanInterval;
        if (phase <= LastDay) Consider((int)phase);
        return next;
    }

    private bool CanStillMove(int day)
    {
        // This is true only for the earliest pending merchant date after tomorrow, and only when a
        // charter is pending.
        if (!PendingMerchantCharter || day <= (long)Today + 1L) return false;
        FixedDays.TryGetValue(Actors.ActorCaravan, out int fixedDay);
        // With no fixed day, TryGetValue gives 0, which is below Today and becomes int.MaxValue,
        // so it never matches.
        if (fixedDay <= Today + 1) fixedDay = int.MaxValue;
        for (int index = 0; index < Invitations.Length; index++)
        {
            int invitedDay = (index + 1) * 7;
            if (invitedDay > Today + 1 && Invitations[index] == (int)Actors.ActorCaravan)
                fixedDay = Math.Min(fixedDay, invitedDay);
        }
        return day == fixedDay;
    }

    internal static string? CellMarker(bool hasPortrait, int index, int count, int slots = 3)
    {
        // When the actors overflow the slots, the last slot shows the rest: count 5 with 3 slots
        // gives "+3" at index 2.
        if (count > slots && index == slots - 1) return "+" + (count - index);
        return hasPortrait ? null : "•";
    }
}
