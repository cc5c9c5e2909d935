// Stand-ins for the partner plug-ins Visitor Calendar reads: the weekly hermit, the daily
// caravan, kingdom charters, weekly contracts and caravan commissions. Each keeps its own state
// and config entries and answers from them.
using System;
using BepInEx;
using SuperFantasyKingdom;
using SuperFantasyKingdom.UI;

namespace WeeklyHermit
{
    /// <summary>Brings the hermit back every IntervalDays days with a unit offer.</summary>
    [BepInPlugin("calsatro.superfantasykingdom.weeklyhermit", "Weekly Hermit", "1.0.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        private void Awake() => Config.Bind("Schedule", "IntervalDays", 5, "Days between the hermit's visits.");
        /// <summary>Opens the merchant overlay with this plug-in's offer as its callback.</summary>
        public void Offer(UIOverlayMerchant overlay) { overlay.Init(); overlay.SetCallback(Take); }
        public int Taken = -1;
        void Take(int index, ResourceAmount[] cost) => Taken = index;
    }
}

namespace DailyCaravan
{
    public sealed class CaravanVisit { public int kingdom; public string selected; public bool declined; }

    /// <summary>Sends a caravan every day from FirstDay; each day's visit is claimed or declined.</summary>
    [BepInPlugin("sfk.dailycaravan", "Daily Caravan", "1.0.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        private GameDataManager scene;
        private int day;
        private CaravanVisit Visit;
        private void Awake() => Config.Bind("Schedule", "FirstDay", 3, "First day of the caravan.");
        public void Arrive(int kingdom)
        {
            scene = GameDataManager.Instance;
            day = DaytimeManager.Instance.CurrentDay();
            Visit = new CaravanVisit { kingdom = kingdom };
        }
        public void Claim(string item) => Visit.selected = item;
        public void Decline() => Visit.declined = true;
    }
}

namespace KingdomCharters
{
    public enum Choice { None, Merchant, Builder }
    public sealed class CharterRun { public Choice choice; public int firstVisit; }

    /// <summary>Keeps the charter chosen for a run; a Merchant charter books its first visit.</summary>
    [BepInPlugin("calsatro.sfk.kingdomcharters", "Kingdom Charters", "1.0.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        public string RunId;
        public CharterRun Run;
        public void Charter(string runId, Choice choice, int firstVisit) { RunId = runId; Run = new CharterRun { choice = choice, firstVisit = firstVisit }; }
    }
}

namespace WeeklyContracts
{
    /// <summary>Holds the accepted contract: who ordered what, and the day it is due.</summary>
    [BepInPlugin("calsatro.sfk.weeklycontracts", "Weekly Contracts", "1.0.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        string client, item;
        int quantity, due;
        public void Accept(string client, int quantity, string item, int due) { this.client = client; this.quantity = quantity; this.item = item; this.due = due; }
        public bool TryGetContract(out string name, out int quantity, out string item, out int dueDay)
        {
            (name, quantity, item, dueDay) = (client, this.quantity, this.item, due);
            return client != null;
        }
    }
}

namespace CaravanCommissions
{
    /// <summary>Holds a prepaid commission and the day its delivery is due.</summary>
    [BepInPlugin("calsatro.sfk.caravancommissions", "Caravan Commissions", "1.0.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        int? delivery;
        public void Prepay(int day) => delivery = day;
        public bool TryGetDelivery(out int day)
        {
            day = delivery ?? 0;
            return delivery.HasValue;
        }
    }
}
