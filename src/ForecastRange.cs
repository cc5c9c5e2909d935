namespace VisitorCalendar;

/// <summary>
/// Days ahead of today that show visitor forecasts; All shows every forecast.
/// </summary>
internal enum ForecastRange { All, Off, TodayOnly, Next3Days, Next7Days, Next14Days }

/// <summary>
/// How much the HUD day badge shows.
/// </summary>
internal enum BadgeDensity { Full, Compact, ButtonOnly, Hidden }
