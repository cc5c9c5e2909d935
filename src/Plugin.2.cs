/*
 * Hooks the game's calendar and UI so a CalendarView can take over the day grid, tooltips, keys
 * and Back, and so day badges appear on clock and resource widgets. Awake applies every Harmony
 * patch in the assembly and listens for guest arrivals; OnDestroy undoes both. Opening the
 * calendar remembers the focused object, binding attaches a single CalendarView to the UICalendar
 * and selects today, and closing clears the view and returns focus. The static View and returnTo
 * fields hold this state between those patches.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using SuperFantasyKingdom;
using SuperFantasyKingdom.UI;
using UnityEngine.Localization;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VisitorCalendar;

[BepInPlugin(Id,"Visitor Calendar","0.1.0"),
 BepInDependency("calsatro.superfantasykingdom.weeklyhermit",BepInDependency.DependencyFlags.SoftDependency),
 BepInDependency("sfk.dailycaravan",BepInDependency.DependencyFlags.SoftDependency),
 BepInDependency("calsatro.sfk.kingdomcharters",BepInDependency.DependencyFlags.SoftDependency)]
public sealed class Plugin:BaseUnityPlugin
{
    internal const string Id="sfk.visitorcalendar";
    static ManualLogSource log=null!;
    Harmony patches=null!;
    static GameObject? returnTo;
    internal static CalendarView? View;

    void Awake()
    {
        log=Logger;
        patches=new Harmony(Id);
        // A partial failure is rolled back so no half-patched state stays active; the exception
        // still propagates.
        try{patches.PatchAll(typeof(Plugin).Assembly);}
        catch{patches.UnpatchSelf();throw;}
        WorldManager.OnGuestArriving+=VisitState.Arrival;
        Logger.LogInfo("Visitor Calendar 0.1.0 ready.");
    }

    void OnDestroy()
    {
        WorldManager.OnGuestArriving-=VisitState.Arrival;
        patches?.UnpatchSelf();
    }

    internal static void LogWarning(System.Exception e)=>log.LogWarning(e.Message);
    /// <summary>
    /// An inactive target is left alone. A null target still reaches the gamepad manager and the
    /// event system, which clears the selection.
    /// </summary>
    internal static void Focus(GameObject target)
    {
        if(target!=null&&!target.activeInHierarchy)return;
        GamepadManager.Instance.SetGameObjectToSelect(target,true);
        var current=EventSystem.current;
        if(current!=null&&current.currentSelectedGameObject!=target)current.SetSelectedGameObject(target);
    }
    internal static bool IsPreviousFocus(GameObject target)=>target==returnTo;

    [HarmonyPatch(typeof(UICalendar),"GetGuestImage")]
    static class MissingActor
    {
        /// <summary>
        /// Returning false skips the game's image lookup for actors that have no actor data.
        /// </summary>
        static bool Prefix(int guestName)=>Visitors.Actor((Actors)guestName)!=null;
    }

    [HarmonyPatch(typeof(UICalendar),"GetGuestTitle")]
    static class MissingTitle
    {
        /// <summary>
        /// Zero and actors whose localized title is present and not empty keep the game's own
        /// title; any other actor gets a fallback title from Visitors.Title instead.
        /// </summary>
        static bool Prefix(int guestName,ref string __result)
        {
            if(guestName==0)return true;
            var actor=(Actors)guestName;
            var title=Visitors.Actor(actor)?.stringTitle;
            if(title!=null&&!title.IsEmpty)return true;
            __result=Visitors.Title(actor);
            return false;
        }
    }

    [HarmonyPatch(typeof(OverlayManager),"OpenCalendar")]
    static class Open
    {
        static void Prefix()
        {
            // Falls back to the gamepad manager's target when the event system is missing or has
            // nothing selected.
            returnTo=EventSystem.current?.currentSelectedGameObject;
            if(returnTo==null)returnTo=GamepadManager.Instance.GetGameObjectToSelect();
        }
        /// <summary>
        /// Only selects today when the overlay returned is the calendar this view is bound to.
        /// </summary>
        static void Postfix(Transform __result)
        {if(View!=null&&View.transform==__result)View.SelectToday();}
    }

    [HarmonyPatch(typeof(UICalendar),"OnEnable")]
    static class Bind
    {
        static void Postfix(UICalendar __instance,Transform ___calendarDays,GameObject ___lastDay,
            LocalizedString ___stringBoss,LocalizedString ___stringDayX)
        {
            // Reuses a view already attached, since OnEnable runs each time the calendar is shown.
            View=__instance.GetComponent<CalendarView>()??__instance.gameObject.AddComponent<CalendarView>();
            View.Bind(___calendarDays,___lastDay,___stringBoss,___stringDayX);
        }
    }

    [HarmonyPatch(typeof(UICalendar),"OnEnterDay")]
    static class Tooltip
    {
        /// <summary>
        /// The game's tooltip runs only when there is no view or the view did not handle that day.
        /// </summary>
        static bool Prefix(UICalendar __instance,int day)
        {var calendar=__instance.GetComponent<CalendarView>();return calendar==null||!calendar.Hover(day);}
    }

    [HarmonyPatch(typeof(UICalendar),"Update")]
    static class CalendarKey
    {
        /// <summary>
        /// For the bound calendar the game's Update is skipped entirely and the view handles keys;
        /// any other calendar runs normally.
        /// </summary>
        static bool Prefix(UICalendar __instance)
        {
            if(View==null||View.gameObject!=__instance.gameObject)return true;
            View.KeyboardToggle();
            return false;
        }
    }

    [HarmonyPatch(typeof(OverlayManager),"Cancel")]
    static class Back
    {
        /// <summary>
        /// Cancel is swallowed only while the calendar is open and the view used Back itself, such
        /// as leaving a detail state.
        /// </summary>
        static bool Prefix(OverlayManager __instance)=>!__instance.IsCalendarOpen()||View==null||!View.Back();
    }

    [HarmonyPatch(typeof(OverlayManager),"CloseOverlay")]
    static class Close
    {
        /// <summary>
        /// Records whether the calendar was open before closing, so the postfix acts only on a real
        /// open-to-closed change.
        /// </summary>
        static void Prefix(OverlayManager __instance,out bool __state)=>__state=__instance.IsCalendarOpen();
        static void Postfix(OverlayManager __instance,bool __state)
        {
            if(!__state||__instance.IsCalendarOpen())return;
            if(returnTo!=null&&returnTo.activeInHierarchy)Focus(returnTo);
            View=null;returnTo=null;
        }
    }

    [HarmonyPatch(typeof(UIClockButtonDay),"Start")]
    static class Clock
    {
        static void Postfix(UIClockButtonDay __instance)=>DayBadge.Attach(__instance.transform);
    }

    /// <summary>
    /// Only the day subtype of resource widgets gets a badge.
    /// </summary>
    [HarmonyPatch(typeof(UIResourceAmount),"Start")]
    static class ResourceDay
    {
        static void Postfix(UIResourceAmount __instance)
        {if(__instance is UIResourceAmountDay)DayBadge.Attach(__instance.transform);}
    }
}
