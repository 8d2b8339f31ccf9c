using SoDQuickRest;
using Xunit;

// Keeper's danger check: only someone new wakes a rest, and each setting turns its wake off.
public class DangerTests : Host
{
    [Fact]
    public void Someone_newly_spotting_or_chasing_you_wakes_a_rest()
    {
        // Seen with no rest running: nothing, and it is the baseline of the rest that starts.
        P.witnessesToIllegalActivity.Add(new Human());
        Frame();
        StartWait();
        P.persuedBy.Add(new Human { isAsleep = true });
        Frame();
        Assert.Equal(80f, Multiplier);
        P.persuedBy.Add(new Human());
        Frame();
        Assert.Equal("You stopped waiting: someone is chasing you", LastMessage);

        P.persuedBy.Clear();
        P.witnessesToIllegalActivity.Clear();
        Frame();
        StartWait();
        Plugin.WakeOnSpotted.Value = false;
        P.witnessesToIllegalActivity.Add(new Human());
        Frame();
        Plugin.WakeOnSpotted.Value = true;
        Assert.Equal(80f, Multiplier);
    }

    [Fact]
    public void Someone_awake_entering_your_room_wakes_a_rest_only_while_trespassing()
    {
        var room = P.currentRoom.currentOccupants;
        StartWait();
        room.Add(new Human());
        Frame();
        Assert.Equal(80f, Multiplier);
        // The one already in the room and the dead don't count.
        P.isTrespassing = true;
        room.Add(new Human { isDead = true });
        Frame();
        Plugin.WakeOnSomeoneNear.Value = false;
        room.Add(new Human());
        Frame();
        Plugin.WakeOnSomeoneNear.Value = true;
        Assert.Equal(80f, Multiplier);

        room.Add(new Human());
        Frame();
        Assert.Equal("You stopped waiting: someone came into the room", LastMessage);
    }
}
