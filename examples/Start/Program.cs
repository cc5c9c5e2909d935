// The host's part: BepInEx loads the partner plug-ins and Visitor Calendar on its manager object,
// then the stand-in game plays a short run while the engine runs its frames.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using SuperFantasyKingdom;
using SuperFantasyKingdom.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Plays a scripted run against the stub engine and game, then prints what the Visitor Calendar
// shows at each step. It seeds four guests with dialogue actors and discovery flags, loads the
// partner plug-ins through the chain loader and plays days 1 to 6, printing the HUD day badge
// after each frame. Next it opens the calendar, hovers each day, inspects and steps appointments,
// pages it, and closes it by shortcut. Last it saves and reloads. The game data has to be set
// before Load, and the clock has to be built before the first Frame, which is the one that sends
// Start to UIClockButtonDay.
Paths.ConfigPath = args.FirstOrDefault(a => a != "without-daily-caravan") ?? Path.Combine(Path.GetTempPath(), "VisitorCalendarStart");
Directory.CreateDirectory(Paths.ConfigPath);
EventSystem.current = new GameObject("EventSystem").AddComponent<EventSystem>();
var world = WorldManager.Instance;
// Each guest arrives when StartDay reaches its day. So days 1 to 6 bring the hermit (2), the
// merchant (5) and the monster hunter (6), while the witch doctor (9) is still ahead.
foreach (var (type, actor, day) in new (Type, Actors, int)[] { (typeof(GuestHermit), Actors.ActorHermit, 2), (typeof(GuestMerchant), Actors.ActorMerchant, 5),
    (typeof(GuestMonsterHunter), Actors.ActorMonsterHunter, 6), (typeof(GuestWitchDoctor), Actors.ActorWitch, 9) })
{
    var guest = (Guest)new GameObject(actor.ToString()).AddComponent(type);
    guest.day = day; guest.actor = actor;
    world.Guests.Add(guest);
    // The title drops the prefix, so ActorHermit becomes "Hermit".
    DialogueManager.Instance.Cast[actor] = new Actor { title = actor.ToString().Replace("Actor", ""), avatar = new Sprite() };
}
// The witch discovery flag is left unset, unlike the other three guests and the caravan.
RaceDataManager.Instance.Flags.UnionWith(new[] { RaceEvent.RaceEventHermitDiscovery, RaceEvent.RaceEventMerchantDiscovery, RaceEvent.RaceEventMonsterDiscovery, RaceEvent.RaceEventCaravanDiscovery });
world.CaravansUnlocked = true;
// Load sets the current day to the saved day plus one, so the saved day 0 starts the run on day 1.
GameDataManager.Instance.m_GameData = new GameData { runID = "run-1", lastPlayed = "2026-12-24", day = 0 };

// "without-daily-caravan" leaves that partner out, so the charter books the caravan's first visit.
bool dailyCaravan = !args.Contains("without-daily-caravan");
// Plug-ins load in this array's order. The filter removes only DailyCaravan, and only when the
// flag is given.
var loader = Chainloader.Start(new[] { typeof(WeeklyHermit.Plugin), typeof(DailyCaravan.Plugin), typeof(KingdomCharters.Plugin),
    typeof(WeeklyContracts.Plugin), typeof(CaravanCommissions.Plugin), typeof(VisitorCalendar.Plugin) }.Where(t => dailyCaravan || t != typeof(DailyCaravan.Plugin)).ToArray());
// Start puts every plug-in on the one manager object it returns, so each partner is found there.
T Partner<T>() => loader.GetComponent<T>();
GameDataManager.Instance.Load();
var clock = new GameObject("Clock", typeof(RectTransform), typeof(Button), typeof(UIClockButtonDay));
new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI)).transform.SetParent(clock.transform);
GameObject.Frame();
string Badge() => string.Join(" / ", BadgeTexts(clock));
// Lists the text of each active child under the clock's "Visitor Calendar" child, with line breaks
// turned into spaces. It gives "(no badge)" when that child is absent.
static string[] BadgeTexts(GameObject clock) => clock.transform.Find("Visitor Calendar") is Transform badge
    ? badge.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<TextMeshProUGUI>()?.text).Where(t => t != null).Select(t => t.Replace("\n", " ")).ToArray()
    : new[] { "(no badge)" };

Partner<KingdomCharters.Plugin>().Charter("run-1", KingdomCharters.Choice.Merchant, 16);
Partner<WeeklyContracts.Plugin>().Accept("Baron Ost", 12, "Planks", 8);
Partner<CaravanCommissions.Plugin>().Prepay(9);
for (int day = 1; day <= 6; day++)
{
    world.StartDay(day);
    if (dailyCaravan && day >= 3) Partner<DailyCaravan.Plugin>().Arrive(1);
    if (dailyCaravan && day == 4) Partner<DailyCaravan.Plugin>().Claim("Iron");
    if (day == 5)
    {
        // Init clears the callback, so SetCallback must come after it. The card's Callback then
        // finds this overlay as its parent and passes its sibling index 0 to world.Guests[1], the
        // merchant, so its Picked becomes 0.
        var overlay = new GameObject("Merchant").AddComponent<UIOverlayMerchant>();
        var card = new GameObject("Card").AddComponent<UICard>();
        card.transform.SetParent(overlay.transform);
        overlay.Init(); overlay.SetCallback(world.Guests[1].Offer);
        card.Callback();
    }
    // The frame runs Start, Update and LateUpdate before the badge is read.
    GameObject.Frame();
    Console.WriteLine($"Day {day} badge: {Badge()}");
}

var overlays = OverlayManager.Instance;
var calendar = overlays.OpenCalendar().GetComponent<UICalendar>();
GameObject.Frame();
Console.WriteLine("Calendar opened; selected: " + EventSystem.current.currentSelectedGameObject?.name);
for (int day = 1; day <= 16; day++)
{
    calendar.OnEnterDay(day);
    Console.WriteLine("Hover: " + TooltipManager.Instance.Text.Replace("\n", " | "));
}
calendar.OnExitDay();
Console.WriteLine("Tooltip visible after leaving: " + TooltipManager.Instance.Visible);
// Takes the seventh child of the Days grid.
var week = calendar.transform.Find("Panel/Days").GetChild(6).GetComponent<Button>();
week.onClick.Invoke();
Console.WriteLine("Inspect: " + string.Join(" | ", new[] { "Day", "Name", "Status" }.Select(n => calendar.transform.Find("Panel/Appointment/" + n).GetComponent<TextMeshProUGUI>().text)));
calendar.transform.Find("Panel/Appointment/Next").GetComponent<Button>().onClick.Invoke();
Console.WriteLine("Next: " + string.Join(" | ", new[] { "Day", "Name", "Status" }.Select(n => calendar.transform.Find("Panel/Appointment/" + n).GetComponent<TextMeshProUGUI>().text)));
overlays.Cancel(true);
Console.WriteLine("Back to month: grid shown " + calendar.transform.Find("Panel/Days").gameObject.activeSelf + ", calendar open " + overlays.IsCalendarOpen());
VisitorCalendar.CalendarPageApi.SetPage(calendar, 8, null);
// If the first cell has no "Visitor portraits" child, this prints "no visitors".
var firstCell = calendar.transform.Find("Panel/Days").GetChild(0).Find("Visitor portraits");
Console.WriteLine("Page from day 8, first cell: " + (firstCell == null ? "no visitors" : string.Join(", ", firstCell.Cast<Transform>().Select(t => t.gameObject.name))));
VisitorCalendar.CalendarPageApi.SetPage(calendar, 1, null);
GameObject.Frame();
GamepadManager.Instance.GetPlayerInput().actions.FindAction("Overlay/Calendar").Perform();
// The frame after Perform lets the behaviours' Update run before the open state is checked.
GameObject.Frame();
Console.WriteLine("Shortcut closed the calendar: " + !overlays.IsCalendarOpen());

// In the stub, the save stores the current day minus one, and Load adds one back. After day 6 that
// is saved 5, then resumed 6.
var save = GameDataManager.Instance.GenerateGameData();
// Counts the lines of each .visits file in the plug-in's config folder.
Console.WriteLine("Saved: " + string.Join(", ", Directory.GetFiles(Path.Combine(Paths.ConfigPath, "VisitorCalendar"), "*.visits").Select(f => File.ReadAllLines(f).Length + " visits in " + Path.GetFileName(f))));
GameDataManager.Instance.Load();
overlays.OpenCalendar();
calendar.OnEnterDay(4);
Console.WriteLine("After reload, " + TooltipManager.Instance.Text.Replace("\n", " | "));
