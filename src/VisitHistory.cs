/*
 * Stores, for each day, which actors visited and whether each was claimed. Lines writes each entry
 * as "day|actor|claimed" in invariant culture, and Restore reads those rows back through Record.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SuperFantasyKingdom;

namespace VisitorCalendar;

internal sealed class VisitHistory
{
    internal readonly Dictionary<int, Dictionary<Actors, bool>> Days = new();
    internal void Record(int day, Actors actor, bool claimed)
    {
        if (day < 1 || actor == Actors.None) return;
        if (!Days.TryGetValue(day, out Dictionary<Actors, bool>? actors)) Days.Add(day, actors = new());
        // A claim is never undone: recording true and then false for the same day and actor keeps
        // true.
        if (!actors.ContainsKey(actor) || claimed) actors[actor] = claimed;
    }

    internal void RecordCaravan(int day, CaravanDecision decision)
    {
        // Only claimed or declined caravans are recorded.
        if (decision == CaravanDecision.Claimed || decision == CaravanDecision.Declined)
            Record(day, Actors.ActorCaravan, decision == CaravanDecision.Claimed);
    }
    internal IEnumerable<string> Lines()
    {
        foreach (KeyValuePair<int, Dictionary<Actors, bool>> day in Days)
            foreach (KeyValuePair<Actors, bool> actor in day.Value)
                yield return string.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2}", day.Key, (int)actor.Key, actor.Value ? 1 : 0);
    }
    internal void Restore(IEnumerable<string> lines, int lastDay)
    {
        foreach (string row in lines)
        {
            string[] values = row.Split('|');
            // Malformed rows and days after lastDay are skipped, and Record rejects days below 1.
            if (values.Length == 3 && int.TryParse(values[0], out int day) && day <= lastDay
                && int.TryParse(values[1], out int actor) && (values[2] == "1" || values[2] == "0"))
                Record(day, (Actors)actor, values[2] == "1");
        }
    }
}
