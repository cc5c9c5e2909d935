/*
 * Reads the calendar's display settings from the BepInEx config and applies them to each day's
 * visitor list. Load binds every option, so keys that are missing are written with the field
 * initialisers as their defaults. VisibleVisitors then drops visitors whose kind is switched off.
 * For days beyond the forecast range, it also drops visitors without an observed visit.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using SuperFantasyKingdom;

namespace VisitorCalendar;

internal sealed class CalendarPreferences
{
    internal ForecastRange Forecasts;
    internal BadgeDensity Badge;
    internal bool ShowHermit = true;
    internal bool ShowMerchant = true;
    internal bool ShowCaravan = true;
    internal bool ShowOtherVisitors = true;
    internal bool ShowContractDeadlines = true;
    internal bool ShowPrepaidCommissions = true;

    internal static CalendarPreferences Load(ConfigFile config)
    {
        var preferences = new CalendarPreferences();
        preferences.Forecasts = config.Bind("Calendar", "ForecastRange", preferences.Forecasts, "Days ahead to show visitor forecasts, measured from the current game day. Observed visits and delivery reminders have their own visibility rules.").Value;
        preferences.Badge = config.Bind("HUD", "BadgeDensity", preferences.Badge, "Full shows today's visible visitors and their statuses, Compact shows a count, ButtonOnly shows a launcher, and Hidden uses the native calendar controls.").Value;
        preferences.ShowHermit = config.Bind("Visitors", "ShowHermit", preferences.ShowHermit, "Show Hermit forecasts and visits in the calendar and HUD badge.").Value;
        preferences.ShowMerchant = config.Bind("Visitors", "ShowMerchant", preferences.ShowMerchant, "Show Merchant forecasts and visits in the calendar and HUD badge.").Value;
        preferences.ShowCaravan = config.Bind("Visitors", "ShowCaravan", preferences.ShowCaravan, "Show Caravan forecasts and visits in the calendar and HUD badge.").Value;
        preferences.ShowOtherVisitors = config.Bind("Visitors", "ShowOtherVisitors", preferences.ShowOtherVisitors, "Show other discovered or observed guests in the calendar and HUD badge.").Value;
        preferences.ShowContractDeadlines = config.Bind("Reminders", "ShowContractDeadlines", preferences.ShowContractDeadlines, "Show deadlines for accepted contracts when Weekly Contracts is installed.").Value;
        preferences.ShowPrepaidCommissions = config.Bind("Reminders", "ShowPrepaidCommissions", preferences.ShowPrepaidCommissions, "Show prepaid commission deliveries and forecasts, including an undated Next Caravan reminder, when Caravan Commissions is installed.").Value;
        return preferences;
    }

    /// <summary>
    /// True when any setting differs from its default, meaning some appointments may be filtered
    /// out.
    /// </summary>
    internal bool FiltersAppointments =>
        Forecasts != default || !ShowHermit || !ShowMerchant || !ShowCaravan || !ShowOtherVisitors || !ShowContractDeadlines || !ShowPrepaidCommissions;

    internal List<Actors> VisibleVisitors(Schedule schedule, int day)
    {
        var visitors = schedule.ForDay(day);
        // Widened to long so the subtraction cannot overflow; days before today give a negative
        // offset, which passes every ranged check.
        var offset = (long)day - schedule.Today;
        // Example: with Next3Days and today 10, day 13 gives offset 3 and shows forecasts, while
        // day 15 gives 5 and does not; range values not listed show everything.
        var showForecast = Forecasts switch
        {
            ForecastRange.Off => false,
            ForecastRange.TodayOnly => offset == 0,
            ForecastRange.Next3Days => offset <= 3,
            ForecastRange.Next7Days => offset <= 7,
            ForecastRange.Next14Days => offset <= 14,
            _ => true
        };
        // Reads as hidden kind OR (no forecast AND no recorded visit), so outside the range only
        // observed visits survive.
        visitors.RemoveAll(actor => !ShowsVisitor(actor) || !showForecast && !schedule.HasVisit(day, actor, out _));
        return visitors;
    }

    /// <summary>
    /// Any actor other than Hermit, Merchant or Caravan is governed by ShowOtherVisitors.
    /// </summary>
    bool ShowsVisitor(Actors actor) => actor switch
    {
        Actors.ActorHermit => ShowHermit,
        Actors.ActorMerchant => ShowMerchant,
        Actors.ActorCaravan => ShowCaravan,
        _ => ShowOtherVisitors
    };
}
