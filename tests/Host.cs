// Plays the loader's part for one test, as examples/Start does: fresh game managers with the
// hermit (day 2) and merchant (day 5), the partner plug-ins and Visitor Calendar created through
// the chain loader, the run loaded and one frame run. Dispose destroys every object it left.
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
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test makes one inside using, so Dispose runs even when an assertion fails. Parallel runs
/// are turned off above because Host overwrites the static manager instances, Paths.ConfigPath and
/// the chain loader's plug-in list.
/// </summary>
sealed class Host : IDisposable
{
    /// <summary>
    /// The default partner set. A test may pass a subset instead, and Visitor Calendar is appended
    /// after whichever set is used, so it is always created last.
    /// </summary>
    internal static readonly Type[] Partners = { typeof(WeeklyHermit.Plugin), typeof(DailyCaravan.Plugin),
        typeof(KingdomCharters.Plugin), typeof(WeeklyContracts.Plugin), typeof(CaravanCommissions.Plugin) };
    internal readonly GameObject Loader;
    /// <summary>
    /// A new GUID per Host, in the N format without hyphens, keeps each test's config files apart.
    /// Dispose deletes the folder and everything in it.
    /// </summary>
    internal readonly string Folder = Path.Combine(Path.GetTempPath(), "VisitorCalendarTests", Guid.NewGuid().ToString("N"));

    internal Host(string config = "", params Type[] partners)
    {
        Paths.ConfigPath = Folder;
        Directory.CreateDirectory(Folder);
        // The given text is written as Visitor Calendar's config file before any plug-in loads,
        // and the default argument writes an empty file.
        File.WriteAllText(Path.Combine(Folder, "sfk.visitorcalendar.cfg"), config);
        // Every manager is replaced before the plug-ins load, so nothing from an earlier test
        // carries into this one.
        WorldManager.Instance = new(); DaytimeManager.Instance = new(); DialogueManager.Instance = new(); RaceDataManager.Instance = new();
        GameDataManager.Instance = new(); OverlayManager.Instance = new(); TooltipManager.Instance = new(); GamepadManager.Instance = new();
        EventSystem.current = new GameObject("EventSystem").AddComponent<EventSystem>();
        foreach (var (type, actor, day) in new (Type, Actors, int)[] { (typeof(GuestHermit), Actors.ActorHermit, 2), (typeof(GuestMerchant), Actors.ActorMerchant, 5) })
        {
            var guest = (Guest)new GameObject(actor.ToString()).AddComponent(type);
            guest.day = day; guest.actor = actor;
            WorldManager.Instance.Guests.Add(guest);
            // The title drops the Actor prefix, so ActorHermit becomes Hermit. Only these two
            // actors get Cast entries, and tests rely on the caravan having none.
            DialogueManager.Instance.Cast[actor] = new Actor { title = actor.ToString().Replace("Actor", ""), avatar = new Sprite() };
        }
        RaceDataManager.Instance.Flags.UnionWith(new[] { RaceEvent.RaceEventHermitDiscovery, RaceEvent.RaceEventMerchantDiscovery, RaceEvent.RaceEventCaravanDiscovery });
        WorldManager.Instance.CaravansUnlocked = true;
        // The run ID "run-1" is the one the charter test books against.
        GameDataManager.Instance.m_GameData = new GameData { runID = "run-1", lastPlayed = "2026-12-24", hash = "h" };
        Loader = Chainloader.Start((partners.Length > 0 ? partners : Partners).Append(typeof(VisitorCalendar.Plugin)).ToArray());
        GameDataManager.Instance.Load();
        GameObject.Frame();
    }

    internal T Partner<T>() => Loader.GetComponent<T>();

    /// <summary>Opens a newly made calendar, so it binds the schedule as it stands now.</summary>
    internal UICalendar Open()
    {
        if (Object.FindObjectOfType<UICalendar>() is UICalendar old)
        {
            // A calendar that is still open is closed through the overlay manager before its
            // object is destroyed.
            if (OverlayManager.Instance.IsCalendarOpen()) OverlayManager.Instance.CloseOverlay();
            Object.Destroy(old.gameObject);
        }
        var calendar = OverlayManager.Instance.OpenCalendar().GetComponent<UICalendar>();
        // The frame after OpenCalendar lets the new calendar bind before the caller reads it.
        GameObject.Frame();
        return calendar;
    }

    internal string Hover(int day)
    {
        (Object.FindObjectOfType<UICalendar>() ?? Open()).OnEnterDay(day);
        return TooltipManager.Instance.Text;
    }

    internal static string Text(Transform root, string path) => root.Find(path).GetComponent<TextMeshProUGUI>().text;

    /// <summary>The day clock the badge attaches to, after the frames that start and draw it.</summary>
    internal static GameObject Clock()
    {
        // The frame after building the clock and its Label child is what gives the badge a chance
        // to attach as the "Visitor Calendar" child.
        var clock = new GameObject("Clock", typeof(RectTransform), typeof(Button), typeof(UIClockButtonDay));
        new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI)).transform.SetParent(clock.transform);
        GameObject.Frame();
        return clock;
    }

    public void Dispose()
    {
        Object.Destroy(Loader);
        while (Object.FindObjectOfType<Transform>() is Transform left) Object.Destroy(left.gameObject);
        Chainloader.PluginInfos.Clear();
        Directory.Delete(Folder, true);
    }
}
