/*
 * Patches the calendar screen, its overlay manager and two day displays, and keeps the calendar's
 * focus state in static fields shared by those patches. Awake loads the preferences, applies every
 * patch in the assembly and subscribes to guest arrivals, and OnDestroy undoes all three. Opening
 * the calendar remembers the selected object and hides the minimized-overlay button. Enabling the
 * calendar attaches and binds a CalendarView, which then takes over hover, key and back handling.
 * Closing the calendar shows the hidden button again and moves focus back to the remembered
 * object, or to that button when a gamepad is in use.
 */
using System;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using SuperFantasyKingdom;
using SuperFantasyKingdom.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VisitorCalendar;

[BepInPlugin(Id, "Visitor Calendar", "0.1.8")]
[BepInDependency(Visitors.Weekly, BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency(Visitors.Daily, BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency(Visitors.Charters, BepInDependency.DependencyFlags.SoftDependency)]
public sealed class Plugin : BaseUnityPlugin
{
    internal const string Id = "sfk.visitorcalendar";
    private static ManualLogSource log = null!;
    private Harmony? patches;
    /// <summary>
    /// Object that was selected when the calendar opened; set in Open.Prefix and cleared in
    /// Close.Postfix.
    /// </summary>
    private static GameObject? returnTo;
    /// <summary>
    /// Set together with hiddenMinimizedControls so only the overlay manager that hid the button
    /// restores it.
    /// </summary>
    private static OverlayManager? minimizedOwner;
    private static GameObject? hiddenMinimizedControls;
    internal static CalendarPreferences Preferences { get; private set; } = new();
    /// <summary>
    /// Set each time the calendar is enabled and cleared when it closes, so the patches act only
    /// while a calendar is bound.
    /// </summary>
    internal static CalendarView? View;

    /// <summary>
    /// Start runs after this object's Awake, so preferences and patches already exist when
    /// PartnerCalendar.Bind runs.
    /// </summary>
    private void Start() => PartnerCalendar.Bind();
    private void Awake()
    {
        string version = Application.version;
        // A version that fails to parse, or is newer than the tested one, only logs a warning and
        // loading continues.
        if (!Version.TryParse(version, out Version? current) || current > new Version("0.8.071"))
            Logger.LogWarning($"Super Fantasy Kingdom {version} is untested for this mod. Last tested on 0.8.071. If you encounter an issue while playing with this mod, report it at https://tracker.example/visitor-calendar/issues");
        log = Logger;
        Preferences = CalendarPreferences.Load(base.Config);
        patches = new Harmony(Id);
        // If PatchAll throws partway through, the patches already applied are removed before
        // rethrowing.
        try { patches.PatchAll(typeof(Plugin).Assembly); }
        catch { patches.UnpatchAll(patches.Id); throw; }
        WorldManager.OnGuestArriving += VisitState.Arrival;
        Logger.LogInfo("Visitor Calendar ready.");
    }
    private void OnDestroy()
    {
        WorldManager.OnGuestArriving -= VisitState.Arrival;
        patches?.UnpatchAll(patches.Id);
        // Shows the minimized-overlay button again if the plugin is destroyed while the calendar
        // is hiding it.
        RestoreMinimizedControls();
    }
    internal static void LogWarning(Exception e) => log.LogWarning(e.Message);
    internal static void Focus(GameObject? target)
    {
        // An inactive target is ignored, while null still goes through and clears the selection.
        if (target != null && !target.activeInHierarchy) return;
        GamepadManager.Instance.SetGameObjectToSelect(target!);
        EventSystem? events = EventSystem.current;
        // The EventSystem is only updated when its selection differs from the target.
        if (events != null && events.currentSelectedGameObject != target) events.SetSelectedGameObject(target);
    }
    private static void RestoreMinimizedControls()
    {
        // The button is reactivated only if its owner still has a minimized overlay, but both
        // fields are cleared either way.
        if (hiddenMinimizedControls && minimizedOwner && minimizedOwner!.HasMinimizedOverlay())
            hiddenMinimizedControls!.SetActive(true);
        hiddenMinimizedControls = null;
        minimizedOwner = null;
    }
    internal static bool IsPreviousFocus(GameObject target) => target == returnTo;

    [HarmonyPatch(typeof(UICalendar), "GetGuestImage")]
    private static class MissingActor
    {
        /// <summary>
        /// Returning false skips the original GetGuestImage for ids with no actor in Visitors.
        /// </summary>
        private static bool Prefix(int guestName) => Visitors.Actor((Actors)guestName) != null;
    }

    [HarmonyPatch(typeof(UICalendar), "GetGuestTitle")]
    private static class MissingTitle
    {
        private static bool Prefix(int guestName, ref string __result)
        {
            // Id 0 is left to the original method.
            if (guestName == 0) return true;
            LocalizedString? label = Visitors.Actor((Actors)guestName)?.stringTitle;
            // The original runs when the actor has a non-empty localized title; otherwise
            // Visitors.Title supplies the result.
            if (label != null && !label.IsEmpty) return true;
            __result = Visitors.Title((Actors)guestName);
            return false;
        }
    }

    [HarmonyPatch(typeof(OverlayManager), nameof(OverlayManager.OpenCalendar))]
    private static class Open
    {
        private static void Prefix()
        {
            // Captured before the original runs, because opening the calendar can change the
            // selection; falls back to the gamepad manager's pending object.
            returnTo = EventSystem.current?.currentSelectedGameObject;
            if (returnTo == null) returnTo = GamepadManager.Instance.GetGameObjectToSelect();
        }
        private static void Postfix(OverlayManager __instance, Transform __result, GameObject ___openMinimizedButton)
        {
            // The button is hidden only while it is active and a minimized overlay exists behind
            // the open calendar.
            if (__instance.IsCalendarOpen() && __instance.HasMinimizedOverlay() && ___openMinimizedButton && ___openMinimizedButton!.activeSelf)
            {
                minimizedOwner = __instance;
                hiddenMinimizedControls = ___openMinimizedButton;
                hiddenMinimizedControls.SetActive(false);
            }
            // Today is selected only when the bound view is the transform the original returned.
            if (View != null && View.transform == __result) View.SelectToday();
        }
    }

    [HarmonyPatch(typeof(UICalendar), "OnEnable")]
    private static class Bind
    {
        private static void Postfix(UICalendar __instance, Transform ___calendarDays, GameObject ___lastDay, LocalizedString ___stringBoss, LocalizedString ___stringDayX)
        {
            // An existing CalendarView is reused, but it is rebound on every enable with the
            // calendar's private fields.
            View = __instance.GetComponent<CalendarView>() ?? __instance.gameObject.AddComponent<CalendarView>();
            View.Bind(___calendarDays, ___lastDay, ___stringBoss, ___stringDayX);
        }
    }

    [HarmonyPatch(typeof(UICalendar), "OnEnterDay")]
    private static class Tooltip
    {
        private static bool Prefix(UICalendar __instance, int day)
        {
            CalendarView? view = __instance.GetComponent<CalendarView>();
            // When the view handles the hover, the original tooltip is skipped.
            return view == null || !view.Hover(day);
        }
    }

    [HarmonyPatch(typeof(UICalendar), "Update")]
    private static class CalendarKey
    {
        private static bool Prefix(UICalendar __instance)
        {
            // The original Update runs only when no view is bound to this calendar object.
            if (View == null || View.gameObject != __instance.gameObject) return true;
            View.KeyboardToggle();
            return false;
        }
    }

    [HarmonyPatch(typeof(OverlayManager), nameof(OverlayManager.Cancel))]
    private static class Back
    {
        /// <summary>
        /// Cancel runs normally unless the calendar is open and View.Back consumes it.
        /// </summary>
        private static bool Prefix(OverlayManager __instance) => !__instance.IsCalendarOpen() || View == null || !View.Back();
    }

    [HarmonyPatch(typeof(OverlayManager), nameof(OverlayManager.CloseOverlay))]
    private static class Close
    {
        /// <summary>
        /// __state records whether the calendar was open, so the postfix acts only on a change from
        /// open to closed.
        /// </summary>
        private static void Prefix(OverlayManager __instance, out bool __state) => __state = __instance.IsCalendarOpen();
        private static void Postfix(OverlayManager __instance, bool __state)
        {
            if (!__state || __instance.IsCalendarOpen()) return;
            // The minimized button is found before RestoreMinimizedControls clears the fields that
            // point to it.
            Button? minimized = minimizedOwner == __instance && hiddenMinimizedControls && __instance.HasMinimizedOverlay()
                ? hiddenMinimizedControls!.transform.Find("Button")?.GetComponent<Button>() : null;
            if (minimizedOwner == __instance) RestoreMinimizedControls();
            Selectable? target = returnTo ? returnTo!.GetComponent<Selectable>() : null;
            // The remembered object wins if it is active and either interactable or not a
            // Selectable; the minimized button is used only with a gamepad.
            if (returnTo && returnTo!.activeInHierarchy && (target == null || target.IsInteractable()))
                Focus(returnTo);
            else if (minimized && minimized!.isActiveAndEnabled && minimized.IsInteractable()
                && GamepadManager.Instance.IsGamepadInUse())
                Focus(minimized.gameObject);
            View = null;
            returnTo = null;
        }
    }

    [HarmonyPatch(typeof(UIClockButtonDay), nameof(UIClockButtonDay.Start))]
    private static class Clock { private static void Postfix(UIClockButtonDay __instance) => DayBadge.Attach(__instance.transform); }

    [HarmonyPatch(typeof(UIResourceAmount), "Start")]
    private static class ResourceDay
    {
        /// <summary>
        /// Only the day subclass of UIResourceAmount gets a badge.
        /// </summary>
        private static void Postfix(UIResourceAmount __instance) { if (__instance is UIResourceAmountDay) DayBadge.Attach(__instance.transform); }
    }
}
