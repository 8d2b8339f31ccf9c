// Stand-in for the game: its types, in the global namespace, with the members the plug-in uses and
// plain behaviour, so the plug-in runs and what it does can be seen. The world it loads is World.cs.
using System;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppSystem.Collections.Generic;
using UnityEngine;

public class SessionData : MonoBehaviour
{
    public enum TimeSpeed { Normal, Med, x30 }

    public static SessionData Instance;
    public TimeSpeed currentTimeSpeed;
    public float currentTimeMultiplier = 1f;
    public float decimalClock;

    public void SetTimeSpeed(TimeSpeed newTimeSpeed)
    {
        currentTimeSpeed = newTimeSpeed;
        currentTimeMultiplier = newTimeSpeed switch { TimeSpeed.Med => 40f, TimeSpeed.x30 => 30f, _ => 1f };
    }

    // The clock runs 0.0025 game hours a real second at x1; a running pass ends at the alarm.
    void Update()
    {
        float step = Time.deltaTime * currentTimeMultiplier * 0.0025f;
        Player p = Player.Instance;
        if (p != null && p.spendingTimeMode && !p.setAlarmMode && (p.alarm % 24f - decimalClock + 24f) % 24f <= step)
        {
            decimalClock = p.alarm % 24f;
            Interactable at = InteractionController.Instance.lockedInInteraction;
            ActionController.Instance.CancelPassTime(at, at?.node, p);
            return;
        }
        decimalClock = (decimalClock + step) % 24f;
    }
}

public class NewGameLocation : Il2CppObjectBase { }
public class NewNode : Il2CppObjectBase { public Vector3 position; }
public class NewRoom : Il2CppObjectBase { public HashSet<Actor> currentOccupants = new(); }

public class Actor : MonoBehaviour
{
    public bool isHiding, isTrespassing, isAsleep, isDead, isPlayer;
    public float currentHealth = 100f, maximumHealth = 100f;
    public NewGameLocation currentGameLocation;
    public NewNode currentNode;
    public NewRoom currentRoom;
    public HashSet<Actor> persuedBy = new();
    public HashSet<Actor> witnessesToIllegalActivity = new();

    public virtual void RecieveDamage(float amount, Actor fromWho) { currentHealth = Math.Max(0f, currentHealth - amount); }
}

public class Human : Actor
{
    public float heat = 1f;
    public string GetCitizenName() => name;
}

public class Player : Human
{
    public static Player Instance;
    public float alarm;
    public bool setAlarmMode, spendingTimeMode;
    Vector3? seatedFrom;

    public void SetSettingAlarmMode(bool val) { setAlarmMode = val; }
    public void AddToAlarmTime(float plusTime) { alarm = (alarm + plusTime + 24f) % 24f; }

    // Moves the player onto a seat, and back from it.
    public void TransformPlayerController(Interactable newInteractable)
    {
        seatedFrom = transform.position;
        transform.position = newInteractable.wPos;
    }

    public void ReturnFromTransform(bool immediate = false, bool restorePlayerTransform = true)
    {
        if (seatedFrom != null && restorePlayerTransform) transform.position = seatedFrom.Value;
        seatedFrom = null;
    }

    public override void RecieveDamage(float amount, Actor fromWho) { base.RecieveDamage(amount, fromWho); }
}

public class AIActionPreset : ScriptableObject { }

public class InteractablePreset : ScriptableObject
{
    public enum InteractionKey { none, primary, secondary, alternative, scrollAxisUp, scrollAxisDown, jump, crouch, sprint, flashlight }
    public enum SpecialCase { none }
    public class IfSwitchState : Il2CppObjectBase { }
    public class SwitchState : Il2CppObjectBase { }

    public class InteractionAction : Il2CppObjectBase
    {
        public string interactionName;
        public AIActionPreset action;
        public bool useDefaultKeySetting;
        public InteractionKey keyOverride;
        public List<IfSwitchState> onlyActiveIf;
        public List<SwitchState> effectSwitchStates;
        public bool availableWhileLockedIn, availableWhileIllegal, availableWhileWitnessesToIllegal, actionIsIllegal;
        public SpecialCase specialCase;
    }

    // The actions of each locked-in phase; the list itself is handed out.
    public readonly System.Collections.Generic.Dictionary<int, List<InteractionAction>> actions = new();

    public List<InteractionAction> GetActions(int lockedInPhase = 0) => actions.TryGetValue(lockedInPhase, out var list) ? list : null;
}

public class Evidence : Il2CppObjectBase
{
    public enum DataKey { name }
}

public class Interactable : Il2CppObjectBase
{
    public class InteractableCurrentAction : Il2CppObjectBase { public InteractablePreset.InteractionAction currentAction; }
    public class Passed : Il2CppObjectBase { }

    public InteractablePreset preset;
    public NewNode node;
    public Vector3 wPos;
    public Dictionary<InteractablePreset.InteractionKey, InteractableCurrentAction> currentActions = new();

    public string GetName() => preset.name;

    // The actions of phase 1 while a pass runs, else of phase 0; one a button: its own key, or the primary one.
    public void UpdateCurrentActions()
    {
        currentActions.Clear();
        int phase = Player.Instance.spendingTimeMode && !Player.Instance.setAlarmMode ? 1 : 0;
        foreach (var a in preset.GetActions(phase) ?? new List<InteractablePreset.InteractionAction>())
            currentActions[a.useDefaultKeySetting ? InteractablePreset.InteractionKey.primary : a.keyOverride] = new InteractableCurrentAction { currentAction = a };
    }

    public void SafeDelete(bool removeFromInventory = false) { }

    // An action runs the ActionController method its AI action is named after.
    public void OnInteraction(InteractablePreset.InteractionAction action, Actor who, bool allowDelays = true, float additionalDelay = 0f)
    {
        typeof(ActionController).GetMethod(action?.action?.name ?? "")?.Invoke(ActionController.Instance, new object[] { this, node, who });
    }
}

public class InteractableCreator : MonoBehaviour
{
    public static InteractableCreator Instance;

    public Interactable CreateTransformInteractable(InteractablePreset preset, Transform trans, Human belongsTo, Evidence evidence,
        Vector3 localPos, Vector3 localEuler, List<Interactable.Passed> passedVars)
    {
        return new Interactable { preset = preset, wPos = trans.position };
    }
}

public class InteractionController : MonoBehaviour
{
    public static InteractionController Instance;
    public Interactable lockedInInteraction;

    // Locking in seats the player on it; unlocking stands them up.
    public void SetLockedInInteractionMode(Interactable val, int reference = 0, bool dropCarriedCheck = true)
    {
        bool was = lockedInInteraction != null;
        lockedInInteraction = val;
        if (val != null) { Player.Instance.TransformPlayerController(val); val.UpdateCurrentActions(); }
        else if (was) Player.Instance.ReturnFromTransform();
    }

    // The prompts of what you are locked into are kept up to date.
    void Update() { lockedInInteraction?.UpdateCurrentActions(); }
}

public class ActionController : MonoBehaviour
{
    public static ActionController Instance;
    bool minutes;

    // Opens the pass-time menu: time is spent once the alarm is set.
    public void PassTime(Interactable what, NewNode where, Actor who)
    {
        Player.Instance.spendingTimeMode = true;
        Player.Instance.SetSettingAlarmMode(true);
    }

    public void CancelPassTime(Interactable what, NewNode where, Actor who)
    {
        Player.Instance.spendingTimeMode = false;
        Player.Instance.SetSettingAlarmMode(false);
        SessionData.Instance.SetTimeSpeed(SessionData.TimeSpeed.Normal);
    }

    public void HoursMinutesToggle(Interactable what, NewNode where, Actor who) { minutes = !minutes; }

    public void WatchForward(Interactable what, NewNode where, Actor who) { Player.Instance.AddToAlarmTime(minutes ? 1f / 60f : 1f); }

    // Gets up from what you are locked into.
    public void Return(Interactable what, NewNode where, Actor who)
    {
        if (Player.Instance.spendingTimeMode) CancelPassTime(what, where, who);
        InteractionController.Instance.SetLockedInInteractionMode(null);
    }
}

public class FirstPersonItem : ScriptableObject { }

public class FirstPersonItemController : MonoBehaviour
{
    public static FirstPersonItemController Instance;
    public FirstPersonItem currentItem;
}

public class AudioEvent : ScriptableObject { }
public static class InterfaceControls { public enum Icon { epoint } }
public static class GameMessageController { public enum PingOnComplete { no } }

public class InterfaceController : MonoBehaviour
{
    public enum GameMessageType { Normal }
    public static InterfaceController Instance;
    // The messages shown, oldest first.
    public readonly System.Collections.Generic.List<string> messages = new();

    public void NewGameMessage(GameMessageType newType, int newNumerical, string newMessage, InterfaceControls.Icon newIcon,
        AudioEvent additionalSFX, bool colourOverride, Color col, int newMergeType, float newMessageDelay, RectTransform moveToOnDestroy,
        GameMessageController.PingOnComplete ping, Evidence keyMergeEvidence, List<Evidence.DataKey> keyMergeKeys, Sprite iconOverride)
    {
        messages.Add(newMessage);
        Console.WriteLine("[Message] " + newMessage);
    }
}

public class Telephone : Il2CppObjectBase { public NewGameLocation location; }

public class TelephoneController : MonoBehaviour
{
    public class PhoneCall : Il2CppObjectBase { public Telephone toNS; }
    public static TelephoneController Instance;
    public void AddActiveCall(PhoneCall newCall) { }
}

public class NewDoor : MonoBehaviour
{
    public void OnKnock(Actor actor, int knockCount = 2, float forceAdditionalUrgency = 0f) { }
}

public class MurderController : MonoBehaviour
{
    public static MurderController Instance;
    public void OnVictimKilled() { }
    public void OnVictimDiscovery() { }
}

public class Case : Il2CppObjectBase
{
    public enum CaseType { murder }
    public enum CaseStatus { handInNotCollected }
}

public class CasePanelController : MonoBehaviour
{
    public static CasePanelController Instance;

    public Case CreateNewCase(Case.CaseType newType, Case.CaseStatus newStatus, bool isSilent = false, string caseName = "New Case") => new Case();
}

public static class Strings
{
    // The text for a key: the game's English texts are their keys.
    public static string Get(string dictionary, string key) => key;
}

public class ControlDisplayController : MonoBehaviour
{
    public string actionName;
    public InteractablePreset.InteractionKey key;

    public bool SetControlText(InteractablePreset.InteractionKey key, string newText, bool useContext = false)
    {
        this.key = key;
        actionName = newText;
        return true;
    }

    public bool UpdateDisplay() => actionName != null;
}

public class PlayerUnstuck : MonoBehaviour
{
    public float currentAttemptedSecondsOfMovement;
    public float secondsUntilUnstuck = 2f;

    void Update()
    {
        if (currentAttemptedSecondsOfMovement >= secondsUntilUnstuck) UnstuckTeleportPlayer();
    }

    // Puts the player back on the node they are at.
    public void UnstuckTeleportPlayer()
    {
        currentAttemptedSecondsOfMovement = 0f;
        Player.Instance.transform.position = Player.Instance.currentNode.position;
    }
}
