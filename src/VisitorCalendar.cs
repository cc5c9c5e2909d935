/*
 * Builds a snapshot of which kingdom visitors come when, and tracks who arrived or had an offer
 * claimed each day. Visitors.Read gathers fixed visit days, discovery flags, weekly invitations,
 * other plugins' settings and VisitState's per-day sets into a Schedule. VisitState is fed by
 * Harmony patches: arrivals and weekly hermit offers add to Arrived, and resolved merchant cards
 * go through CardResolution into Claimed. CheckDay moves the finished day's sets into History when
 * the day changes. Load restores History and today's sets from a per-run file, and Snapshot writes
 * History back out after game data is generated.
 */
using System;
using System.Collections.Generic;

namespace VisitorCalendar
{
    internal static class Visitors
    {
        /// <summary>
        /// GUIDs of other plugins, looked up in the BepInEx chainloader; each feature that uses
        /// them does nothing or falls back to 0 when the plugin is absent or has no instance.
        /// </summary>
        internal const string Weekly = "calsatro.superfantasykingdom.weeklyhermit";
        internal const string Daily = "sfk.dailycaravan";
        internal const string Charters = "calsatro.sfk.kingdomcharters";

        /// <summary>
        /// Private field read only for guest types defined outside the game assembly; null if the
        /// field does not exist, in which case Identity returns 0 for those guests.
        /// </summary>
        static readonly System.Reflection.FieldInfo DialogueId = typeof(SuperFantasyKingdom.DialogueCollection).GetField("actor", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        /// <summary>
        /// Maps a guest to its actor id, or 0 when the guest is null or not recognised; callers
        /// treat 0 as "no visitor".
        /// </summary>
        internal static SuperFantasyKingdom.Actors Identity(SuperFantasyKingdom.Guest guest)
        {
            if (guest == null) return 0;
            var assembly = guest.GetType().Assembly;
            // Guests from other assemblies are not matched by type and are identified by their
            // dialogue collection instead.
            if (assembly != typeof(SuperFantasyKingdom.Guest).Assembly)
            {
                var dialogue = guest.GetDialogueCollection();
                return dialogue != null && DialogueId?.GetValue(dialogue) is SuperFantasyKingdom.Actors actor ? actor : 0;
            }
            if (guest is SuperFantasyKingdom.GuestHermit) return SuperFantasyKingdom.Actors.ActorHermit;
            if (guest is SuperFantasyKingdom.GuestMerchant) return SuperFantasyKingdom.Actors.ActorMerchant;
            if (guest is SuperFantasyKingdom.GuestMonsterHunter) return SuperFantasyKingdom.Actors.ActorMonsterHunter;
            if (guest is SuperFantasyKingdom.GuestWitchDoctor) return SuperFantasyKingdom.Actors.ActorWitch;
            if (guest is SuperFantasyKingdom.GuestGnomes) return SuperFantasyKingdom.Actors.ActorGnomes;
            // Builder and siege guests both count as the Iron Army, so either one marks that
            // actor.
            if (guest is SuperFantasyKingdom.GuestBuilder || guest is SuperFantasyKingdom.GuestSiege) return SuperFantasyKingdom.Actors.ActorIronArmy;
            if (guest is SuperFantasyKingdom.GuestDemolisher) return SuperFantasyKingdom.Actors.ActorDemolisher;
            if (guest is SuperFantasyKingdom.GuestCaravan) return SuperFantasyKingdom.Actors.ActorCaravan;
            if (guest is SuperFantasyKingdom.GuestWizard) return SuperFantasyKingdom.Actors.ActorWizard;
            if (guest is SuperFantasyKingdom.GuestResearcher) return SuperFantasyKingdom.Actors.ActorResearcher;
            if (guest is SuperFantasyKingdom.GuestBlacksmith) return SuperFantasyKingdom.Actors.ActorBlacksmith;
            return 0;
        }
        /// <summary>
        /// Reads an int entry from section "Schedule" of another plugin's config; returns 0 if the
        /// plugin is missing, not instantiated, or has no int entry under that key.
        /// </summary>
        static int Setting(string guid, string key)
        {
            return BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(guid, out var info)
                && info.Instance != null
                && info.Instance.Config.TryGetEntry(new BepInEx.Configuration.ConfigDefinition("Schedule", key), out BepInEx.Configuration.ConfigEntry<int> entry)
                    ? entry.Value
                    : 0;
        }

        /// <summary>
        /// Assembles a fresh Schedule each call; nothing in it is cached between calls, so it
        /// reflects game state at the moment of reading.
        /// </summary>
        internal static Schedule Read()
        {
            var race = SuperFantasyKingdom.RaceDataManager.Instance;
            var day = SuperFantasyKingdom.DaytimeManager.Instance;
            // Must run before History and Arrived are read so a day that has just ended is moved
            // into History and today's sets start empty.
            VisitState.CheckDay(day.CurrentDay());
            bool challenge = MainManager.Instance.IsChallenge();
            // Outside a challenge, or when no challenge is loaded, each Map call below uses its
            // literal day instead of the challenge's guest day.
            SuperFantasyKingdom.ChallengeData loaded = challenge ? SuperFantasyKingdom.ChallengeManager.Instance.GetLoadedChallenge() : null;
            var s = new Schedule
            {
                Today = day.CurrentDay(), LastDay = day.GetDayLimit(), Challenge = loaded != null,
                HermitInterval = Setting(Weekly, "IntervalDays"), CaravanStart = Setting(Daily, "FirstDay"),
                History = VisitState.History,
                CaravanGateOpened = race.HasRaceEventFlag(SuperFantasyKingdom.RaceEvent.RaceEventCaravanDiscovery),
                CaravansUnlocked = SuperFantasyKingdom.WorldManager.Instance.HasUnlockedCaravans()
            };

            // Each actor is mapped once here, so FixedDays gets one entry per fixed-day visitor;
            // NativeBookings.FixedDay decides the day finally stored.
            Map(SuperFantasyKingdom.Actors.ActorHermit, loaded != null ? loaded.guestHermit : 2, SuperFantasyKingdom.RaceEvent.RaceEventHermitDiscovery, s);
            Map(SuperFantasyKingdom.Actors.ActorMerchant, loaded != null ? loaded.guestMerchant : 5, SuperFantasyKingdom.RaceEvent.RaceEventMerchantDiscovery, s);
            Map(SuperFantasyKingdom.Actors.ActorMonsterHunter, loaded != null ? loaded.guestMonsterHunter : 6, SuperFantasyKingdom.RaceEvent.RaceEventMonsterDiscovery, s);
            Map(SuperFantasyKingdom.Actors.ActorWitch, loaded != null ? loaded.guestWitchDoctor : 9, SuperFantasyKingdom.RaceEvent.RaceEventWitchDiscovery, s);
            Map(SuperFantasyKingdom.Actors.ActorGnomes, loaded != null ? loaded.guestGnomes : 12, SuperFantasyKingdom.RaceEvent.RaceEventGnomesDiscovery, s);
            Map(SuperFantasyKingdom.Actors.ActorIronArmy, loaded != null ? loaded.guestBuilder : 13, SuperFantasyKingdom.RaceEvent.RaceEventBuilderDiscovery, s);
            Map(SuperFantasyKingdom.Actors.ActorCaravan, loaded != null ? loaded.guestCaravan : 16, SuperFantasyKingdom.RaceEvent.RaceEventCaravanDiscovery, s);
            Map(SuperFantasyKingdom.Actors.ActorDemolisher, loaded != null ? loaded.guestDemolisher : 19, SuperFantasyKingdom.RaceEvent.RaceEventDemolisherDiscovery, s);
            Map(SuperFantasyKingdom.Actors.ActorWizard, loaded != null ? loaded.guestWizard : 23, SuperFantasyKingdom.RaceEvent.RaceEventWizardDiscovery, s);
            Map(SuperFantasyKingdom.Actors.ActorResearcher, loaded != null ? loaded.guestResearcher : 26, SuperFantasyKingdom.RaceEvent.RaceEventResearcherDiscovery, s);
            // The blacksmith gets no fixed day and is only marked known by its discovery flag here
            // or by Fallback.
            if (race.HasRaceEventFlag(SuperFantasyKingdom.RaceEvent.RaceEventBlacksmithDiscovery)) s.Known.Add(SuperFantasyKingdom.Actors.ActorBlacksmith);
            // Slots 0 to 3 hold the guests for weeks 1 to 4, stored as ints and cast back in the
            // KnownByDialogue loop.
            s.Invitations[0] = race.GetGuestWeek1(); s.Invitations[1] = race.GetGuestWeek2();
            s.Invitations[2] = race.GetGuestWeek3(); s.Invitations[3] = race.GetGuestWeek4();
            // Values other patches have collected during loading are copied so the Schedule does
            // not change if those fields change later.
            s.SharedArrivalOverride = NativeBookings.SharedArrivalOverride;
            s.ArrivalOnly.UnionWith(NativeBookings.ArrivalOnly);
            s.VanillaCaravanUnlock = !NativeBookings.CaravanUnlockPatched;
            // When the charters plugin is loaded, its first merchant visit for this run decides
            // the consumed caravan day.
            if (BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(Charters, out var kingdom) && kingdom.Instance != null)
            {
                int? first = MerchantBooking.FirstVisit(kingdom.Instance, SuperFantasyKingdom.GameDataManager.Instance.GetRunID(), s.Challenge,
                    BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(Daily));
                // A null first visit gives 0 here but leaves PendingMerchantCharter false; only an
                // explicit 0 sets it, for example first = 0 gives day 0 and pending true.
                s.ConsumedCaravanDay = first ?? 0;
                s.PendingMerchantCharter = first == 0;
            }
            // A caravan the daily plugin reports as claimed or declined today counts as arrived,
            // so Fallback below can mark it known.
            var caravan = DailyCaravanDecision(s.Today);
            if (caravan == CaravanDecision.Claimed || caravan == CaravanDecision.Declined) VisitState.Arrived.Add(SuperFantasyKingdom.Actors.ActorCaravan);
            s.Arrived.UnionWith(VisitState.Arrived); s.Arrived.UnionWith(VisitState.Claimed);
            // Visitors seen in history or today go through Fallback, which marks fixed-day
            // visitors and the blacksmith as known outright. Invited visitors need dialogue
            // evidence through KnownByDialogue.
            foreach (var visits in s.History.Days.Values)
                foreach (var actor in visits.Keys) Fallback(actor, s);
            foreach (var actor in s.Arrived) Fallback(actor, s);
            foreach (int actor in s.Invitations) KnownByDialogue((SuperFantasyKingdom.Actors)actor, s);
            // Depends on Arrived already holding today's arrivals, claims and the weekly offer's
            // hermit.
            s.HermitOfferPossible = s.Arrived.Contains(SuperFantasyKingdom.Actors.ActorHermit);
            return s;
        }
        /// <summary>
        /// Reads the daily caravan plugin's state by reflection and trusts it only for the same
        /// game-data instance and the requested day; any mismatch, missing plugin or missing field
        /// gives Unavailable.
        /// </summary>
        internal static CaravanDecision DailyCaravanDecision(int day)
        {
            if (!BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(Daily, out var plugin)) return CaravanDecision.Unavailable;
            if (plugin.Instance == null) return CaravanDecision.Unavailable;
            var instance = plugin.Instance;
            var type = instance.GetType();
            var scene = HarmonyLib.AccessTools.Field(type, "scene")?.GetValue(instance);
            var current = HarmonyLib.AccessTools.Field(type, "day")?.GetValue(instance);
            // Equals compares the boxed field with the boxed int, so a missing "day" field (null)
            // also counts as a mismatch.
            if (!ReferenceEquals(scene, SuperFantasyKingdom.GameDataManager.Instance) || !Equals(current, day)) return CaravanDecision.Unavailable;
            return CaravanReplay.Read(HarmonyLib.AccessTools.Field(type, "Visit")?.GetValue(instance));
        }
        internal static SuperFantasyKingdom.Actor Actor(SuperFantasyKingdom.Actors id)
        {
            return SuperFantasyKingdom.DialogueManager.Instance.GetActor(id);
        }
        internal static UnityEngine.Sprite Portrait(SuperFantasyKingdom.Actors id)
        {
            var actor = Actor(id);
            return actor != null ? actor.avatar : null;
        }
        /// <summary>
        /// Prefers the localized title, then the localized name, then the plain title string;
        /// without an actor, or with all of these empty, it falls back to the enum name.
        /// </summary>
        internal static string Title(SuperFantasyKingdom.Actors id)
        {
            var actor = Actor(id);
            if (actor != null)
            {
                foreach (var name in new[] { actor.stringTitle, actor.stringName })
                {
                    if (name != null && !name.IsEmpty)
                    {
                        string value = name.GetLocalizedString();
                        if (!string.IsNullOrWhiteSpace(value)) return value;
                    }
                }
                if (!string.IsNullOrWhiteSpace(actor.title)) return actor.title;
            }
            // An id that is not a defined enum value, such as an int cast from another source,
            // shows as "Visitor".
            return Enum.IsDefined(typeof(SuperFantasyKingdom.Actors), id) ? id.ToString() : "Visitor";
        }

        /// <summary>
        /// Records the actor's fixed day and marks it known once its discovery event has been
        /// flagged.
        /// </summary>
        static void Map(SuperFantasyKingdom.Actors actor, int day, SuperFantasyKingdom.RaceEvent discovery, Schedule s)
        {
            s.FixedDays.Add(actor, NativeBookings.FixedDay(actor, day));
            var race = SuperFantasyKingdom.RaceDataManager.Instance;
            bool spoke = race.HasRaceEventFlag(discovery);
            // The hermit also counts as known if it has stored dialog data or was spoken to this
            // run, even without the discovery flag.
            if (actor == SuperFantasyKingdom.Actors.ActorHermit)
                spoke |= race.GetDialogData(actor).Count > 0 || SuperFantasyKingdom.DialogueManager.Instance.HasSpokenToThisRun(actor);
            if (spoke) s.Known.Add(actor);
        }
        static void Fallback(SuperFantasyKingdom.Actors actor, Schedule s)
        {
            if (s.FixedDays.ContainsKey(actor) || actor == SuperFantasyKingdom.Actors.ActorBlacksmith) { s.Known.Add(actor); return; }
            KnownByDialogue(actor, s);
        }
        /// <summary>
        /// Marks a non-fixed visitor known only if it has been spoken to this run or has dialog
        /// data; 0, already known, fixed-day actors and the consort are skipped, as are ids the
        /// dialogue manager has no actor for.
        /// </summary>
        static void KnownByDialogue(SuperFantasyKingdom.Actors actor, Schedule s)
        {
            if (actor == 0 || s.Known.Contains(actor) || s.FixedDays.ContainsKey(actor) || actor == SuperFantasyKingdom.Actors.ActorConsortCrumpet) return;
            var race = SuperFantasyKingdom.RaceDataManager.Instance;
            if (Actor(actor) == null) return;
            if (SuperFantasyKingdom.DialogueManager.Instance.HasSpokenToThisRun(actor) || race.GetDialogData(actor).Count > 0) s.Known.Add(actor);
        }
    }
    /// <summary>
    /// Static state shared by every patch below; it lives for the whole process, which is why Load
    /// clears it and CheckDay resets it per day.
    /// </summary>
    internal static class VisitState
    {
        internal static readonly HashSet<SuperFantasyKingdom.Actors> Arrived = new HashSet<SuperFantasyKingdom.Actors>();
        internal static readonly HashSet<SuperFantasyKingdom.Actors> Claimed = new HashSet<SuperFantasyKingdom.Actors>();
        internal static readonly VisitHistory History = new VisitHistory();
        /// <summary>
        /// day is the day Arrived and Claimed belong to, scene is the game-data instance they
        /// belong to, and resolving is the card resolution currently running.
        /// </summary>
        static int day; static SuperFantasyKingdom.GameDataManager scene; static CardResolution resolving;

        /// <summary>
        /// For the caravan, the daily plugin's decision wins whenever it is available; otherwise
        /// the Claimed set decides.
        /// </summary>
        internal static bool IsClaimed(SuperFantasyKingdom.Actors id)
        {
            if (id == SuperFantasyKingdom.Actors.ActorCaravan)
            {
                var decision = Visitors.DailyCaravanDecision(SuperFantasyKingdom.DaytimeManager.Instance.CurrentDay());
                if (decision != CaravanDecision.Unavailable) return decision == CaravanDecision.Claimed;
            }
            return Claimed.Contains(id);
        }
        /// <summary>
        /// Does nothing while scene is unset or belongs to another instance, so calls during
        /// loading cannot flush half-restored sets.
        /// </summary>
        internal static void CheckDay(int currentDay)
        {
            if (scene != SuperFantasyKingdom.GameDataManager.Instance || day == currentDay) return;
            // Remember must run before day changes and the sets are cleared, since it records them
            // under the old day.
            Remember(); day = currentDay; Arrived.Clear(); Claimed.Clear();
        }
        /// <summary>
        /// Writes the current day's caravan decision, arrivals and claims into History; claims are
        /// recorded after arrivals and flagged true.
        /// </summary>
        static void Remember()
        {
            History.RecordCaravan(day, Visitors.DailyCaravanDecision(day));
            foreach (var actor in Arrived) History.Record(day, actor, false);
            foreach (var actor in Claimed) History.Record(day, actor, true);
        }
        /// <summary>
        /// One history file per profile, run and last-played value, named by a hash of those
        /// fields, so different runs never share a file; returns null if the run id or last-played
        /// value is missing.
        /// </summary>
        static string HistoryPath(SuperFantasyKingdom.GameData data)
        {
            if (data == null || string.IsNullOrEmpty(data.runID) || string.IsNullOrEmpty(data.lastPlayed)) return null;
            string identity = string.Join("|",
                SuperFantasyKingdom.SettingsManager.Instance.GetProfile(),
                data.runID,
                data.lastPlayed);
            return System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "VisitorCalendar", SuperFantasyKingdom.Helper.GenerateHash(identity) + ".visits");
        }
        /// <summary>
        /// Path of the older per-save file, whose hash also includes the save's day and hash, so
        /// each save point has its own file listing claimed actors.
        /// </summary>
        static string PathFor(SuperFantasyKingdom.GameData data)
        {
            if (data == null || string.IsNullOrEmpty(data.runID) || string.IsNullOrEmpty(data.lastPlayed)) return null;
            string hash = SuperFantasyKingdom.Helper.GenerateHash(string.Join("|",
                SuperFantasyKingdom.SettingsManager.Instance.GetProfile(),
                data.runID,
                data.day, data.lastPlayed, data.hash));
            return System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "VisitorCalendar", hash + ".txt");
        }
        internal static void Arrival(SuperFantasyKingdom.Guest guest)
        {
            CheckDay(SuperFantasyKingdom.DaytimeManager.Instance.CurrentDay());
            var actor = Visitors.Identity(guest);
            if (actor != 0) Arrived.Add(actor);
        }

        [HarmonyLib.HarmonyPatch(typeof(SuperFantasyKingdom.GameDataManager), "Load")]
        static class Load
        {
            /// <summary>
            /// Clearing all state and unsetting scene first keeps data from a previous run out of
            /// the new one and keeps CheckDay idle until Postfix runs.
            /// </summary>
            static void Prefix(SuperFantasyKingdom.GameData ___m_GameData)
            {
                Claimed.Clear(); Arrived.Clear(); scene = null; History.Days.Clear();
                NativeBookings.BeginLoad();
                try
                {
                    string path = HistoryPath(___m_GameData);
                    if (path != null && System.IO.File.Exists(path))
                    {
                        // The saved day plus one is treated as today, for example a save on day 7
                        // restores day 8's entries into Arrived and Claimed.
                        int current = ___m_GameData.day + 1;
                        History.Restore(System.IO.File.ReadAllLines(path), current);
                        if (History.Days.TryGetValue(current, out var loaded))
                            foreach (var pair in loaded) { Arrived.Add(pair.Key); if (pair.Value) Claimed.Add(pair.Key); }
                        return;
                    }
                    // Used only when no history file exists; each line is an actor name, and lines
                    // that do not parse or parse to 0 are skipped.
                    path = PathFor(___m_GameData);
                    if (path == null || !System.IO.File.Exists(path)) return;
                    foreach (var line in System.IO.File.ReadAllLines(path))
                        if (Enum.TryParse(line, out SuperFantasyKingdom.Actors actor) && actor != 0)
                            Claimed.Add(actor);
                }
                catch (System.IO.IOException e) { Plugin.LogWarning(e); }
                catch (System.UnauthorizedAccessException e) { Plugin.LogWarning(e); }
            }
            /// <summary>
            /// Runs after loading so CheckDay starts tracking from the loaded day for this
            /// game-data instance.
            /// </summary>
            static void Postfix(SuperFantasyKingdom.GameDataManager __instance)
            {
                scene = __instance;
                day = SuperFantasyKingdom.DaytimeManager.Instance.CurrentDay();
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(SuperFantasyKingdom.GameDataManager), "GenerateGameData")]
        static class Snapshot
        {
            /// <summary>
            /// Only game data generated by the tracked instance is handled; Remember records today
            /// without clearing, so today's sets keep collecting.
            /// </summary>
            static void Postfix(SuperFantasyKingdom.GameDataManager __instance, SuperFantasyKingdom.GameData __result)
            {
                if (__instance != scene || __result == null) return;
                Remember();
                // With no recorded days there is nothing to write, so any existing file is left as
                // it is.
                if (History.Days.Count == 0) return;
                try
                {
                    string path = HistoryPath(__result);
                    if (path == null) return;
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                    // Writing to a temporary file first and then replacing or moving it means an
                    // interrupted write leaves the previous history file whole.
                    string temp = path + ".tmp";
                    System.IO.File.WriteAllLines(temp, History.Lines());
                    if (System.IO.File.Exists(path)) System.IO.File.Replace(temp, path, null);
                    else System.IO.File.Move(temp, path);
                }
                catch (System.IO.IOException e) { Plugin.LogWarning(e); }
                catch (System.UnauthorizedAccessException e) { Plugin.LogWarning(e); }
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(SuperFantasyKingdom.UI.UIOverlayMerchant), "Init")]
        static class ResetSpeaker
        {
            /// <summary>
            /// Clears the weekly flag when the overlay is initialised, so a reused overlay does not
            /// carry it into a later offer.
            /// </summary>
            static void Postfix(SuperFantasyKingdom.UI.UIOverlayMerchant __instance)
            {
                var speaker = __instance.GetComponent<MerchantSpeaker>(); if (speaker != null) speaker.WeeklyOffer = false;
            }
        }

        /// <summary>
        /// Gives Resolve access to the overlay's private callback so it can see which guest the
        /// offer belongs to.
        /// </summary>
        static readonly HarmonyLib.AccessTools.FieldRef<SuperFantasyKingdom.UI.UIOverlayMerchant, Action<int, SuperFantasyKingdom.ResourceAmount[]>> Callback =
            HarmonyLib.AccessTools.FieldRefAccess<SuperFantasyKingdom.UI.UIOverlayMerchant, Action<int, SuperFantasyKingdom.ResourceAmount[]>>("m_Callback");
        [HarmonyLib.HarmonyPatch(typeof(SuperFantasyKingdom.UI.UIOverlayMerchant), "SetCallback")]
        static class WeeklyOffer
        {
            /// <summary>
            /// Marks the overlay as a weekly hermit offer only when the callback's method is
            /// declared in the weekly plugin's assembly; any other callback leaves the flag
            /// cleared.
            /// </summary>
            static void Postfix(SuperFantasyKingdom.UI.UIOverlayMerchant __instance, Action<int, SuperFantasyKingdom.ResourceAmount[]> cb)
            {
                var owner = __instance.GetComponent<MerchantSpeaker>(); if (owner != null) owner.WeeklyOffer = false;
                if (cb == null || !BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(Visitors.Weekly, out var weekly) || weekly.Instance == null
                    || cb.Method.DeclaringType?.Assembly != weekly.Instance.GetType().Assembly) return;
                var speaker = __instance.GetComponent<MerchantSpeaker>() ?? __instance.gameObject.AddComponent<MerchantSpeaker>();
                // CheckDay runs before the hermit is added so the arrival lands in today's set
                // rather than one about to be flushed.
                speaker.WeeklyOffer = true; CheckDay(SuperFantasyKingdom.DaytimeManager.Instance.CurrentDay());
                Arrived.Add(SuperFantasyKingdom.Actors.ActorHermit);
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(SuperFantasyKingdom.UI.UICard), "Callback")]
        static class Resolve
        {
            /// <summary>
            /// Saves the outer resolution in __state so a card callback that runs inside another
            /// still restores it in the Finalizer.
            /// </summary>
            static void Prefix(SuperFantasyKingdom.UI.UICard __instance, out CardResolution __state)
            {
                __state = resolving; resolving = default;
                var overlay = __instance.GetComponentInParent<SuperFantasyKingdom.UI.UIOverlayMerchant>();
                if (overlay == null) return;
                // A callback whose target is a guest identifies the actor directly; otherwise only
                // unit cards on a weekly-offer overlay count as the hermit.
                var callback = Callback(overlay); var target = callback?.Target;
                if (target is SuperFantasyKingdom.Guest guest)
                {
                    resolving.Actor = Visitors.Identity(guest);
                    return;
                }
                var speaker = overlay.GetComponent<MerchantSpeaker>();
                if (speaker != null && speaker.WeeklyOffer && __instance is SuperFantasyKingdom.UI.UICardUnit) resolving.Actor = SuperFantasyKingdom.Actors.ActorHermit;
            }
            /// <summary>
            /// Runs whether or not the callback threw; Finish receives Claimed and whether the
            /// callback finished without an exception, and then the outer resolution is put back.
            /// </summary>
            static void Finalizer(CardResolution __state, Exception __exception)
            {
                resolving.Finish(Claimed, __exception == null);
                resolving = __state;
            }
        }
        [HarmonyLib.HarmonyPatch(typeof(SuperFantasyKingdom.OverlayManager), "Confirm")]
        static class Confirm
        {
            /// <summary>
            /// Marks the running resolution confirmed only when the original Confirm actually ran.
            /// </summary>
            static void Postfix(bool __runOriginal) { if (__runOriginal) resolving.Confirmed = true; }
        }
    }
    /// <summary>
    /// Added to merchant overlays to remember that the current offer came from the weekly plugin.
    /// </summary>
    internal sealed class MerchantSpeaker : UnityEngine.MonoBehaviour { internal bool WeeklyOffer; }
    /// <summary>
    /// Unavailable means the daily plugin's state cannot be used for the day asked; callers then
    /// fall back to their own sets.
    /// </summary>
    internal enum CaravanDecision { Unavailable, Pending, Declined, Claimed }
}
