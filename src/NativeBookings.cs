/*
 * Works out which day each guest is really due, so the calendar forecast matches the game after
 * other mods have changed it. A last-priority postfix on every listed guest type's GetDay records
 * the day that call finally returned, keyed by calendar actor. BeginLoad must run before a load
 * reads anything here: it clears what was recorded and checks which shared or per-guest methods
 * carry patches from other Harmony owners. FixedDay then prefers a recorded day, reports 0 for
 * guests whose dates are changed by others but not yet seen, and otherwise trusts the authored
 * day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using SuperFantasyKingdom;

namespace VisitorCalendar;

[HarmonyPatch]
internal static class NativeBookings
{
    internal static bool SharedArrivalOverride;
    internal static bool CaravanUnlockPatched;

    /// <summary>
    /// Maps each guest component type to the actor used by the calendar; only these types get the
    /// GetDay postfix, and unlisted types are ignored.
    /// </summary>
    static readonly Dictionary<Type, Actors> Guests=new()
    {{typeof(GuestHermit),Actors.ActorHermit},{typeof(GuestMerchant),Actors.ActorMerchant},
     {typeof(GuestMonsterHunter),Actors.ActorMonsterHunter},{typeof(GuestWitchDoctor),Actors.ActorWitch},
     {typeof(GuestGnomes),Actors.ActorGnomes},{typeof(GuestBuilder),Actors.ActorIronArmy},
     {typeof(GuestDemolisher),Actors.ActorDemolisher},{typeof(GuestCaravan),Actors.ActorCaravan},
     {typeof(GuestWizard),Actors.ActorWizard},{typeof(GuestResearcher),Actors.ActorResearcher}};
    static readonly Dictionary<Actors,int> effectiveDays=new();
    static readonly HashSet<Actors> patchedDates=new();
    internal static readonly HashSet<Actors> ArrivalOnly=new();

    static IEnumerable<MethodBase> TargetMethods()=>Guests.Keys.Select(t=>AccessTools.DeclaredMethod(t,"GetDay"));

    /// <summary>
    /// Priority.Last lets this postfix see the result after other mods' postfixes have changed it.
    /// </summary>
    [HarmonyPriority(Priority.Last)]
    static void Postfix(Guest __instance,int __result)
    {
        if(Guests.TryGetValue(__instance.GetType(),out var actor))effectiveDays[actor]=__result;
    }

    internal static void BeginLoad()
    {
        effectiveDays.Clear();patchedDates.Clear();ArrivalOnly.Clear();
        // A foreign patch on either shared arrival method makes arrivals unpredictable for every
        // guest, so the schedule keeps only observed visits.
        SharedArrivalOverride=Changed(typeof(Guest),"OnLoad")||Changed(typeof(WorldManager),"IsTodayGuest");
        CaravanUnlockPatched=Changed(typeof(WorldManager),"HasUnlockedCaravans");
        foreach(var g in Guests)
        {
            if(Changed(g.Key,"GetDay"))patchedDates.Add(g.Value);
            // Patched CheckDay or OnLoad means this guest can still arrive but its date cannot be
            // forecast, so it is only shown once it has arrived.
            if(Changed(g.Key,"CheckDay",g.Value)||Changed(g.Key,"OnLoad",g.Value))ArrivalOnly.Add(g.Value);
        }
    }

    /// <summary>
    /// Looks only at the type's own instance method; a missing method or one with no patches counts
    /// as unchanged. This plugin's patches are skipped, as are the listed partner patches: the
    /// weekly owner on the hermit, the daily and charter owners on the caravan, and one partner
    /// prefix on Guest.OnLoad.
    /// </summary>
    static bool Changed(Type type,string name,Actors actor=Actors.None)
    {
        var method=type.GetMethod(name,BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance|BindingFlags.DeclaredOnly);
        var info=method==null?null:Harmony.GetPatchInfo(method);
        if(info==null)return false;
        return info.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers).Concat(info.Finalizers).Any(patch=>
            patch.owner!=Plugin.Id&&
            (actor!=Actors.ActorHermit||patch.owner!=Visitors.Weekly)&&
            (actor!=Actors.ActorCaravan||(patch.owner!=Visitors.Daily&&patch.owner!=Visitors.Charters))&&
            !(type==typeof(Guest)&&name=="OnLoad"&&patch.owner==PartnerCalendar.Commissions&&patch.PatchMethod.DeclaringType?.FullName=="CaravanCommissions.Plugin+Arrival"&&
              patch.PatchMethod.Name=="Prefix"));
    }

    /// <summary>
    /// For example FixedDay(merchant, 10) gives 12 if GetDay was seen returning 12, 0 if another
    /// mod patched it and no call was seen, and 10 otherwise.
    /// </summary>
    internal static int FixedDay(Actors actor,int authored)=>effectiveDays.TryGetValue(actor,out var day)?day:patchedDates.Contains(actor)?0:authored;
}
