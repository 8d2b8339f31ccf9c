// The danger check while resting: someone newly spotting or chasing you, or, while trespassing,
// someone awake newly coming into the room you are in.
using Il2CppSystem.Collections.Generic;

namespace SoDQuickRest;

public partial class Keeper
{
    // ---------------------------------------------------------- Danger check

    // The people in a set who are awake and alive; you yourself never count.
    private static int Awake(HashSet<Actor> set)
    {
        int n = 0;
        if (set != null)
            foreach (var a in set)
                if (a != null && !a.isPlayer && !a.isAsleep && !a.isDead) n++;
        return n;
    }

    private void DangerCheck()
    {
        Player p = Player.Instance;
        if (p == null) return;
        string danger = "";
        int others = 0;
        try
        {
            // A chase goes before being seen, so a chase that starts after you were spotted is
            // still a new danger.
            if (Awake(p.persuedBy) > 0) danger = "someone is chasing you";
            else if (Awake(p.witnessesToIllegalActivity) > 0) danger = "someone has spotted you";
            others = p.currentRoom != null ? Awake(p.currentRoom.currentOccupants) : 0;
        }
        catch { }

        // The state is kept every frame, resting or not, so what is already there when a rest
        // starts is the baseline and only a change from it wakes you.
        if (Rest.Resting && Plugin.WakeOnSpotted.Value && danger.Length > 0 && danger != lastDanger)
            Rest.Wake(danger);
        else if (Rest.Resting && Plugin.WakeOnSomeoneNear.Value && p.isTrespassing && others > othersBefore)
        {
            Plugin.L.LogInfo($"[REST] {others} awake in the room, {othersBefore} before");
            Rest.Wake("someone came into the room");
        }
        lastDanger = danger;
        othersBefore = others;
    }
}
