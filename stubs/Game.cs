// Stand-in for the game's own types (Super Fantasy Kingdom's Assembly-CSharp): managers that keep
// the run's day, guests, discoveries and save data, and the calendar, HUD and merchant screens
// whose methods the plug-in patches. Patched methods have real bodies and are never inlined.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using SuperFantasyKingdom.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;

public sealed class MainManager
{
    public static MainManager Instance { get; set; } = new();
    public bool Challenge;
    public bool IsChallenge() => Challenge;
}

namespace SuperFantasyKingdom
{
    public enum Actors
    {
        None = 0, ActorHermit = 1, ActorMerchant, ActorMonsterHunter, ActorWitch, ActorGnomes, ActorIronArmy, ActorDemolisher,
        ActorCaravan, ActorWizard, ActorResearcher, ActorBlacksmith, ActorConsortCrumpet, BossAaron, Caravaneer, GuestMerchantOfCharters
    }

    public enum RaceEvent
    {
        RaceEventHermitDiscovery, RaceEventMerchantDiscovery, RaceEventMonsterDiscovery, RaceEventWitchDiscovery, RaceEventGnomesDiscovery,
        RaceEventBuilderDiscovery, RaceEventCaravanDiscovery, RaceEventDemolisherDiscovery, RaceEventWizardDiscovery,
        RaceEventResearcherDiscovery, RaceEventBlacksmithDiscovery
    }

    public sealed class Actor
    {
        public Sprite avatar;
        public LocalizedString stringTitle, stringName;
        public string title;
    }

    public sealed class DialogueCollection
    {
        private Actors actor;
        public DialogueCollection(Actors actor) => this.actor = actor;
    }

    public sealed class ResourceAmount { public string resource; public int amount; }

    /// <summary>A visitor that arrives on the day GetDay returns.</summary>
    public class Guest : MonoBehaviour
    {
        public int day;
        public Actors actor;
        public DialogueCollection GetDialogueCollection() => new(actor);
        [MethodImpl(MethodImplOptions.NoInlining)] public virtual int GetDay() => day;
        public int Picked = -1;
        /// <summary>The guest's card offer, handed to the merchant overlay as its callback.</summary>
        public void Offer(int index, ResourceAmount[] cost) => Picked = index;
    }
    public class GuestHermit : Guest { [MethodImpl(MethodImplOptions.NoInlining)] public override int GetDay() => day; }
    public class GuestMerchant : Guest { [MethodImpl(MethodImplOptions.NoInlining)] public override int GetDay() => day; }
    public class GuestMonsterHunter : Guest { [MethodImpl(MethodImplOptions.NoInlining)] public override int GetDay() => day; }
    public class GuestWitchDoctor : Guest { [MethodImpl(MethodImplOptions.NoInlining)] public override int GetDay() => day; }
    public class GuestGnomes : Guest { [MethodImpl(MethodImplOptions.NoInlining)] public override int GetDay() => day; }
    public class GuestBuilder : Guest { [MethodImpl(MethodImplOptions.NoInlining)] public override int GetDay() => day; }
    public class GuestSiege : Guest { }
    public class GuestDemolisher : Guest { [MethodImpl(MethodImplOptions.NoInlining)] public override int GetDay() => day; }
    public class GuestCaravan : Guest { [MethodImpl(MethodImplOptions.NoInlining)] public override int GetDay() => day; }
    public class GuestWizard : Guest { [MethodImpl(MethodImplOptions.NoInlining)] public override int GetDay() => day; }
    public class GuestResearcher : Guest { [MethodImpl(MethodImplOptions.NoInlining)] public override int GetDay() => day; }
    public class GuestBlacksmith : Guest { }

    public sealed class ChallengeData
    {
        public int guestHermit, guestMerchant, guestMonsterHunter, guestWitchDoctor, guestGnomes, guestBuilder, guestCaravan,
            guestDemolisher, guestWizard, guestResearcher;
    }

    public sealed class ChallengeManager
    {
        public static ChallengeManager Instance { get; set; } = new();
        public ChallengeData Loaded;
        public ChallengeData GetLoadedChallenge() => Loaded;
    }

    public sealed class RaceDataManager
    {
        public static RaceDataManager Instance { get; set; } = new();
        public readonly HashSet<RaceEvent> Flags = new();
        public readonly int[] GuestWeeks = new int[4];
        readonly Dictionary<Actors, List<string>> dialogs = new();
        public bool HasRaceEventFlag(RaceEvent flag) => Flags.Contains(flag);
        public List<string> Dialogs(Actors actor) => dialogs.TryGetValue(actor, out var list) ? list : dialogs[actor] = new();
        public List<string> GetDialogData(Actors actor) => Dialogs(actor);
        public int GetGuestWeek1() => GuestWeeks[0];
        public int GetGuestWeek2() => GuestWeeks[1];
        public int GetGuestWeek3() => GuestWeeks[2];
        public int GetGuestWeek4() => GuestWeeks[3];
    }

    public sealed class DaytimeManager
    {
        public static DaytimeManager Instance { get; set; } = new();
        public int Day = 1, DayLimit = 29;
        public int CurrentDay() => Day;
        public int GetDayLimit() => DayLimit;
    }

    public sealed class DialogueManager
    {
        public static DialogueManager Instance { get; set; } = new();
        public readonly Dictionary<Actors, Actor> Cast = new();
        public readonly HashSet<Actors> Spoken = new();
        public Actor GetActor(Actors id) => Cast.TryGetValue(id, out var actor) ? actor : null;
        public bool HasSpokenToThisRun(Actors id) => Spoken.Contains(id);
    }

    /// <summary>Keeps the run's guests; each new day the guests whose GetDay matches arrive.</summary>
    public sealed class WorldManager
    {
        public static WorldManager Instance { get; set; } = new();
        public static event Action<Guest> OnGuestArriving;
        public readonly List<Guest> Guests = new();
        public bool CaravansUnlocked;
        [MethodImpl(MethodImplOptions.NoInlining)] public bool HasUnlockedCaravans() => CaravansUnlocked;
        [MethodImpl(MethodImplOptions.NoInlining)] public bool IsTodayGuest(Guest guest) => guest.GetDay() == DaytimeManager.Instance.CurrentDay();
        public void StartDay(int day)
        {
            DaytimeManager.Instance.Day = day;
            foreach (var guest in Guests.ToList()) if (IsTodayGuest(guest)) Arrive(guest);
        }
        public void Arrive(Guest guest)
        {
            DialogueManager.Instance.Spoken.Add(guest.actor);
            OnGuestArriving?.Invoke(guest);
        }
    }

    public sealed class GameData { public string runID, lastPlayed, hash; public int day; }

    public sealed class GameDataManager
    {
        public static GameDataManager Instance { get; set; } = new();
        public GameData m_GameData;
        public string RunID = "run";
        public string GetRunID() => RunID;
        /// <summary>Snapshot of the run as a save holds it; day counts the days already completed.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GameData GenerateGameData() => m_GameData = new GameData
        {
            runID = RunID, day = DaytimeManager.Instance.CurrentDay() - 1,
            lastPlayed = m_GameData?.lastPlayed ?? DateTime.UtcNow.ToString("o"),
            hash = Helper.GenerateHash(RunID + DaytimeManager.Instance.CurrentDay())
        };
        /// <summary>Loads m_GameData, resuming on the day after the saved one.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Load()
        {
            RunID = m_GameData.runID;
            DaytimeManager.Instance.Day = m_GameData.day + 1;
        }
    }

    public sealed class SettingsManager
    {
        public static SettingsManager Instance { get; set; } = new();
        public int Profile;
        public float UIScaling = 1f;
        public int GetProfile() => Profile;
        public float GetUIScaling() => UIScaling;
    }

    public static class Helper
    {
        public static string GenerateHash(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
    }

    public sealed class GameManager
    {
        public static GameManager Instance { get; set; } = new();
        public bool Loaded = true, Unloading;
        public bool IsGameLoaded() => Loaded;
        public bool IsUnloading() => Unloading;
    }

    public sealed class UIManager
    {
        public static UIManager Instance { get; set; } = new();
        public bool WorldInteractable = true, Cheats;
        public bool IsWorldInteractable() => WorldInteractable;
        public bool CheatsEnabled() => Cheats;
    }

    public sealed class PauseMenuManger
    {
        public static PauseMenuManger Instance { get; set; } = new();
        public bool Paused;
        public bool InMenu() => Paused;
    }

    public sealed class PrefabsManager : UnityEngine.Object
    {
        public static PrefabsManager Instance { get; set; } = new();
        public Clickable.DropChest DropChest;
        public Clickable.DropChest GetDropChest() => DropChest;
    }

    public sealed class GameInputManager : MonoBehaviour
    {
        private Button calendarButton;
        public void Bind(Button button) => calendarButton = button;
    }

    /// <summary>Player input with the keyboard actions the calendar reads.</summary>
    public sealed class GamepadManager
    {
        public static GamepadManager Instance { get; set; } = new();
        public readonly PlayerInput Input = new();
        public bool GamepadInUse;
        GameObject toSelect;
        public GamepadManager()
        {
            var keyboard = new InputDevice { layout = "Keyboard", displayName = "Keyboard" };
            Input.devices.Add(keyboard);
            Input.currentControlScheme = "Keyboard";
            foreach (var (name, key) in new[] { ("Game/Calendar", "c"), ("Overlay/Calendar", "c"), ("Overlay/Left", "a"), ("Overlay/Right", "d") })
            {
                var action = new InputAction { name = name };
                action.bindings.Add(new InputBinding { effectivePath = "<Keyboard>/" + key, groups = "Keyboard" });
                action.controls.Add(new InputControl { device = keyboard, displayName = key });
                Input.actions.all.Add(action);
            }
        }
        public PlayerInput GetPlayerInput() => Input;
        public bool IsGamepadInUse() => GamepadInUse;
        public void SetGameObjectToSelect(GameObject target, bool force = false) => toSelect = target;
        public GameObject GetGameObjectToSelect() => toSelect;
        public Sprite GetButtonPrompt(string path, bool alternative) => null;
    }

    /// <summary>One text tooltip that the screens display at a point and hide.</summary>
    public sealed class TooltipManager
    {
        public enum AnchorPresets { Top, Right }
        public static TooltipManager Instance { get; set; } = new();
        public string Text;
        public bool Visible;
        public AnchorPresets Anchor;
        public void StopFollowMouse() { }
        public void SetAnchor(AnchorPresets anchor) => Anchor = anchor;
        public void Display(string text, Vector3 position, bool followMouse) { Text = text; Visible = true; }
        public void Hide() => Visible = false;
    }

    /// <summary>Opens and closes the game's overlays; the calendar is one of them.</summary>
    public sealed class OverlayManager : UnityEngine.Object
    {
        public static OverlayManager Instance { get; set; } = new();
        private GameObject openMinimizedButton;
        public GameObject Minimized;
        GameObject calendar;
        readonly Stack<GameObject> open = new();
        public OverlayManager()
        {
            openMinimizedButton = new GameObject("OpenMinimized");
            new GameObject("Button", typeof(Button)).transform.SetParent(openMinimizedButton.transform);
            openMinimizedButton.SetActive(false);
        }
        /// <summary>Leaves an overlay minimized behind the calendar, which shows its reopen button.</summary>
        public void Minimize(GameObject overlay) { Minimized = overlay; openMinimizedButton.SetActive(true); }
        public bool HasMinimizedOverlay() => Minimized != null;
        public bool IsOpen() => open.Count > 0;
        public bool IsCalendarOpen() => open.Count > 0 && open.Peek() == calendar;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Transform OpenCalendar()
        {
            if (calendar == null)
            {
                calendar = new GameObject("Calendar");
                calendar.SetActive(false);
                calendar.AddComponent<UICalendar>();
            }
            open.Push(calendar);
            calendar.SetActive(true);
            return calendar.transform;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Cancel(bool playSound) { if (IsOpen()) CloseOverlay(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CloseOverlay() { if (open.Count > 0) open.Pop().SetActive(false); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Confirm() { }
    }
}

namespace SuperFantasyKingdom.Clickable
{
    public sealed class DropChest : MonoBehaviour { }
}

namespace SuperFantasyKingdom.UI
{
    /// <summary>The month grid: 28 day cells with a Day label and market image, and the final day.</summary>
    public sealed class UICalendar : MonoBehaviour
    {
        private Transform calendarDays;
        private GameObject lastDay;
        private LocalizedString stringBoss = new("Boss Attack"), stringDayX = new("Day {0}");
        private void Awake()
        {
            var panel = new GameObject("Panel", typeof(RectTransform)).transform;
            panel.SetParent(transform);
            calendarDays = new GameObject("Days", typeof(RectTransform)).transform;
            calendarDays.SetParent(panel);
            ((RectTransform)calendarDays).sizeDelta = new Vector2(436, 400);
            for (int day = 1; day <= 28; day++) Cell(calendarDays, day);
            lastDay = new GameObject("LastDay", typeof(RectTransform));
            lastDay.transform.SetParent(panel);
            Cell(lastDay.transform, 29);
        }
        void Cell(Transform parent, int day)
        {
            var cell = new GameObject("Day " + day, typeof(RectTransform), typeof(Button));
            cell.transform.SetParent(parent);
            ((RectTransform)cell.transform).sizeDelta = new Vector2(60, 60);
            var label = new GameObject("Day", typeof(RectTransform), typeof(TextMeshProUGUI));
            label.transform.SetParent(cell.transform);
            label.GetComponent<TextMeshProUGUI>().text = day.ToString();
            new GameObject("Image", typeof(RectTransform), typeof(Image)).transform.SetParent(cell.transform);
        }
        [MethodImpl(MethodImplOptions.NoInlining)] private void OnEnable() { }
        [MethodImpl(MethodImplOptions.NoInlining)] private void Update() { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEnterDay(int day) => TooltipManager.Instance.Display(stringDayX.GetLocalizedString(day), default, false);
        public void OnExitDay() => TooltipManager.Instance.Hide();
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Sprite GetGuestImage(int guestName) => DialogueManager.Instance.GetActor((Actors)guestName).avatar;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetGuestTitle(int guestName) => DialogueManager.Instance.GetActor((Actors)guestName).stringTitle.GetLocalizedString();
    }

    public sealed class UIClockButtonDay : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)] public void Start() { }
    }

    public class UIResourceAmount : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)] private void Start() { }
    }

    public sealed class UIResourceAmountDay : UIResourceAmount { }

    /// <summary>The trade screen: its cards pass the chosen index and cost to the callback.</summary>
    public sealed class UIOverlayMerchant : MonoBehaviour
    {
        private Action<int, ResourceAmount[]> m_Callback;
        [MethodImpl(MethodImplOptions.NoInlining)] public void Init() => m_Callback = null;
        [MethodImpl(MethodImplOptions.NoInlining)] public void SetCallback(Action<int, ResourceAmount[]> cb) => m_Callback = cb;
        internal void Choose(UICard card)
        {
            m_Callback?.Invoke(card.transform.GetSiblingIndex(), card.Cost);
            OverlayManager.Instance.Confirm();
        }
    }

    public class UICard : MonoBehaviour
    {
        public ResourceAmount[] Cost = Array.Empty<ResourceAmount>();
        [MethodImpl(MethodImplOptions.NoInlining)] public void Callback() => GetComponentInParent<UIOverlayMerchant>()?.Choose(this);
    }

    public sealed class UICardUnit : UICard { }
}
