/*
 * Records a card's actor and whether it was confirmed; Finish claims the actor only when
 * completed, confirmed and not BossAaron.
 */
using System.Collections.Generic;
using SuperFantasyKingdom;

namespace VisitorCalendar;

internal struct CardResolution
{
    internal Actors Actor;
    internal bool Confirmed;

    internal void Finish(HashSet<Actors> claims, bool completed)
    {
        if (completed && Confirmed && Actor != Actors.BossAaron)
            claims.Add(Actor);
    }
}
