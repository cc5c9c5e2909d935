using System;
using BepInEx.Bootstrap;

namespace VisitorCalendar;

internal delegate bool ReadContract(out string name, out int quantity, out string item, out int dueDay);
internal delegate bool ReadCommission(out int day);

/// <summary>
/// Binds the readers of the Weekly Contracts and Caravan Commissions plug-ins; a reader stays null
/// while its plug-in is absent.
/// </summary>
internal static class PartnerCalendar
{
    internal const string Contracts = "calsatro.sfk.weeklycontracts";
    internal const string Commissions = "calsatro.sfk.caravancommissions";
    internal static ReadContract Contract;
    internal static ReadCommission Commission;

    internal static void Bind()
    {
        Contract = Read<ReadContract>(Contracts, "TryGetContract");
        Commission = Read<ReadCommission>(Commissions, "TryGetDelivery");
    }

    static T Read<T>(string guid, string method) where T : Delegate =>
        Chainloader.PluginInfos.TryGetValue(guid, out var info) && info.Instance != null
            ? (T)Delegate.CreateDelegate(typeof(T), info.Instance, method, false, false)
            : null;
}
