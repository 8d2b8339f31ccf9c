// Stand-in for the world as the game's load makes it: the controllers, the session, the player in a
// room at a location, the watch, and a chair with the game's "Chair" preset. Shared by the
// example and the tests.
using Il2CppSystem.Collections.Generic;
using UnityEngine;
using static InteractablePreset;

public static class World
{
    public static InteractablePreset ChairPreset;
    public static Interactable Chair;
    public static FirstPersonItem Watch;
    public static PlayerUnstuck Unstuck;

    // Unloads the last world (the plug-in's own components stay) and loads a new one at 21:00.
    public static void Load()
    {
        foreach (var o in Object.Live.ToArray())
            if (o.GetType().Assembly == typeof(World).Assembly) Object.Destroy(o);

        SessionData.Instance = new SessionData { decimalClock = 21f };
        InteractionController.Instance = new InteractionController();
        ActionController.Instance = new ActionController();
        InteractableCreator.Instance = new InteractableCreator();
        FirstPersonItemController.Instance = new FirstPersonItemController();
        InterfaceController.Instance = new InterfaceController();
        TelephoneController.Instance = new TelephoneController();
        MurderController.Instance = new MurderController();
        CasePanelController.Instance = new CasePanelController();
        Unstuck = new PlayerUnstuck();

        var node = new NewNode { position = new Vector3(0f, 0f, 0f) };
        var room = new NewRoom();
        Player.Instance = new Player
        {
            name = "You", isPlayer = true, currentGameLocation = new NewGameLocation(), currentNode = node, currentRoom = room,
        };
        Player.Instance.transform.position = new Vector3(2f, 0f, 3f);
        room.currentOccupants.Add(Player.Instance);
        Watch = new FirstPersonItem { name = "Watch" };

        ChairPreset = new InteractablePreset { name = "Chair" };
        // Phase 0 is the pass-time menu while the alarm is set, phase 1 a pass running.
        foreach (var (phase, interaction, aiAction, key) in new[] {
            (0, "Alarm Forward", "WatchForward", InteractionKey.scrollAxisUp), (0, "Alarm Back", "", InteractionKey.scrollAxisDown),
            (0, "Switch Hours/Minutes", "HoursMinutesToggle", InteractionKey.alternative), (0, "Get Up", "Return", InteractionKey.jump),
            (1, "Cancel", "CancelPassTime", InteractionKey.secondary) })
        {
            if (!ChairPreset.actions.ContainsKey(phase)) ChairPreset.actions[phase] = new List<InteractionAction>();
            ChairPreset.actions[phase].Add(new InteractionAction
            {
                interactionName = interaction, action = new AIActionPreset { name = aiAction }, keyOverride = key, availableWhileLockedIn = true,
            });
        }
        var seat = new GameObject("Chair");
        seat.transform.position = new Vector3(4f, 0f, 3f);
        Chair = InteractableCreator.Instance.CreateTransformInteractable(ChairPreset, seat.transform, null, null, Vector3.zero, Vector3.zero, null);
        Chair.node = node;
    }

    // Sits on the chair and opens the game's pass-time menu there.
    public static void Sit()
    {
        InteractionController.Instance.SetLockedInInteractionMode(Chair);
        ActionController.Instance.PassTime(Chair, Chair.node, Player.Instance);
    }

    // Leaves alarm setting: the game's pass runs at its speed until the alarm.
    public static void Go()
    {
        Player.Instance.SetSettingAlarmMode(false);
        SessionData.Instance.SetTimeSpeed(SessionData.TimeSpeed.Med);
    }
}
