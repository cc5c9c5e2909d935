/*
 * Holds one loaded game's calendar state and turns it into the set of visitors to show for each
 * day and their status labels. ForDay first adds recorded visits, returns only those for past
 * days, then adds forecasts from fixed dates, weekly invitations, hermit intervals and the caravan
 * rule, plus today's arrivals. VisitHistory stores visits per day with a claimed flag and saves
 * them as pipe-separated lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SuperFantasyKingdom;

namespace VisitorCalendar;

sealed class Schedule
{
    internal readonly Dictionary<Actors,int> FixedDays=new();
    internal readonly int[] Invitations=new int[4];
    internal readonly HashSet<Actors> Known=new();
    internal readonly HashSet<Actors> Arrived=new();
    internal readonly HashSet<Actors> ArrivalOnly=new();
    internal VisitHistory History=new();
    internal bool CaravanGateOpened=true;
    internal bool SharedArrivalOverride;
    internal bool VanillaCaravanUnlock=true;
    internal int ConsumedCaravanDay;
    internal bool HermitOfferPossible=true;
    internal bool PendingMerchantCharter;
    internal int Today;
    internal int LastDay;
    internal int HermitInterval;
    internal int CaravanStart;
    internal bool CaravansUnlocked;
    internal bool Challenge;

    internal List<Actors> ForDay(int day)
    {
        var result=new List<Actors>();
        // Days outside 1..LastDay return an empty list.
        if(day<1||day>LastDay)return result;
        if(History.Days.TryGetValue(day,out var recorded))foreach(var actor in recorded.Keys)Add(actor,true);
        if(day<Today)return result;
        foreach(var fixedDay in FixedDays)
            if(fixedDay.Value==day)Add(fixedDay.Key);
        // Invitations cover days 7, 14, 21 and 28; day 14 reads Invitations[1]. An enchanter
        // invitation is shown as the wizard.
        if(day<=28&&day%7==0)
        {
            var actor=(Actors)Invitations[day/7-1];
            Add(actor==Actors.ENCHANTER?Actors.WIZARD:actor);
        }
        // For example an interval of 5 gives days 7, 12, 17. Today is included only while the
        // hermit's offer is still possible.
        if(!Challenge&&HermitInterval>0&&day>2&&(day-2)%HermitInterval==0&&
            (day!=Today||HermitOfferPossible))Add(Actors.HERMIT);
        // With the vanilla unlock the caravan is forecast once unlocked or after day 14; otherwise
        // it is shown only for today, and only if unlocked.
        if(!Challenge&&CaravanGateOpened&&CaravanStart>0&&day>=CaravanStart&&
            (VanillaCaravanUnlock?CaravansUnlocked||day>14:
             day==Today&&CaravansUnlocked))
            Add(Actors.CARAVAN);
        if(day==Today)foreach(var actor in Arrived)Add(actor,true);
        return result;

        void Add(Actors actor,bool observed=false)
        {
            // Forecast entries are dropped when arrivals are overridden, when the actor is
            // arrival-only, or for a caravan that is gated, already used that day, or may still
            // move; observed entries skip these checks. Only known actors are added, each once.
            if(!observed&&(SharedArrivalOverride||ArrivalOnly.Contains(actor)||
               actor==Actors.CARAVAN&&(!CaravanGateOpened||day==ConsumedCaravanDay||
                   CanStillMove(day))))return;
            if(Known.Contains(actor)&&!result.Contains(actor))result.Add(actor);
        }
    }

    internal string Status(int day,Actors actor,bool claimedToday)
    {
        // claimed stays false unless a visit for this actor was recorded on this day.
        bool claimed=false;
        bool recorded=History.Days.TryGetValue(day,out var visits)&&visits.TryGetValue(actor,out claimed);
        if(day==Today&claimedToday)return "Claimed Today";
        if(day<Today&recorded&&claimed)return "Visited · Claimed";
        return recorded||day==Today&&Arrived.Contains(actor)?"Visited":"Forecast";
    }

    internal static string? CellMarker(bool hasPortrait,int index,int count)
    {
        // With more than three visitors the third slot shows the overflow, such as "+3" for five,
        // covering the rest.
        if(index==2&&count>3)return "+"+(count-2);
        return hasPortrait?null:"•";
    }

    /// <summary>
    /// While a merchant charter is pending, the caravan's earliest date after tomorrow may still
    /// change. That date is the lower of the fixed caravan day and any caravan invitation day; for
    /// example, with today 5, fixed day 20 and a caravan invitation on day 14, only day 14 is true.
    /// </summary>
    bool CanStillMove(int day)
    {
        if(!PendingMerchantCharter||day<=Today+1)return false;
        FixedDays.TryGetValue(Actors.CARAVAN,out int fixedDay);
        // A missing or past fixed day reads as 0 and is replaced so it never wins the minimum.
        if(fixedDay<=Today+1) fixedDay=int.MaxValue;
        for(int i=0;i<Invitations.Length;i++)
        {
            int invited=(i+1)*7;
            if(invited>Today+1&&Invitations[i]==(int)Actors.CARAVAN)
                fixedDay=Math.Min(fixedDay,invited);
        }
        return day==fixedDay;
    }
}

sealed class VisitHistory
{
    internal readonly Dictionary<int,Dictionary<Actors,bool>> Days=new();

    internal void Record(int day,Actors actor,bool claimed)
    {
        if(day<1||actor==Actors.NONE)return;
        if(!Days.TryGetValue(day,out var visitors))Days.Add(day,visitors=new());
        // A new actor is always stored; after that only a claimed visit overwrites, so a later
        // unclaimed record never clears a claim.
        if(!visitors.ContainsKey(actor)|claimed)visitors[actor]=claimed;
    }

    internal void RecordCaravan(int day,CaravanDecision decision)
    {
        // Only claimed or declined decisions are recorded; other decisions leave history
        // unchanged.
        if(decision==CaravanDecision.Claimed||decision==CaravanDecision.Declined)
            Record(day,Actors.CARAVAN,decision==CaravanDecision.Claimed);
    }

    internal IEnumerable<string> Lines()
    {
        // Each visit becomes "day|actor|0 or 1", using the invariant culture.
        foreach(var day in Days)foreach(var actor in day.Value)
            yield return string.Format(CultureInfo.InvariantCulture,"{0}|{1}|{2}",
                day.Key,(int)actor.Key,actor.Value?1:0);
    }

    internal void Restore(IEnumerable<string> lines,int lastDay)
    {
        foreach(var line in lines)
        {
            var part=line.Split('|');
            // Lines that do not match that form, and days past lastDay, are skipped; Record
            // rejects days below 1.
            if(part.Length==3&&int.TryParse(part[0],out int day)&&day<=lastDay&&
               int.TryParse(part[1],out int actor)&&(part[2]=="1"||part[2]=="0"))
                Record(day,(Actors)actor,part[2]=="1");
        }
    }
}
