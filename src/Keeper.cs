// Watches each frame: controller / key input, the wait-in-place keys,
// the standing menu, the body-check while resting, and keeping the rest speed up.
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace SoDQuickRest;

/// <summary>
/// Checks the rest keys, the standing menu and the body every frame.
/// </summary>
public partial class Keeper : MonoBehaviour
{
    // Key caches, so each entry in the file is parsed once, not every frame.
    private static KeyCode? hourKey, fullKey, earlier, later;
    private static KeyCode? padAlarm, padHour, padHide;

    // What was shown or held in the last frame, so each hint appears once.
    static bool wasRunning;
    static bool watchShown;
    static bool wasHiding;
    private float nextBody;
    private float lastHit;
    private bool wasSpotted;
    private int othersBefore;
    private float nextLeft;
    // Warmth and health from the last body check, for the wake-on-cold test.
    private float lastHeat = -1f, lastHealth = -1f;
    private float lowestHeat = 2f;
    private string lastDanger = "";

    // The last lowered speed that was logged, so each change is logged once.
    static float loggedLower = -1f;

    public Keeper(System.IntPtr ptr) : base(ptr) { }

    // ----------------------------------------------------------------- Apply

    internal static void Apply(bool everyFrame = false)
    {
        try
        {
            // The own rest uses its own speed; a game rest is only raised when boosting is on.
            // Zero means no raise at all.
            float speed = Rest.Own ? Rest.OwnSpeed
                : (Plugin.BoostGameRest.Value && Rest.GameResting ? Plugin.Speed.Value : 0f);
            float current = SessionData.Instance.currentTimeMultiplier;
            // The speed is only ever raised, never lowered, so a faster setting from elsewhere is
            // kept.
            if (speed > 0 && current < speed)
            {
                // Something else can lower this while a rest is still under way.
                if (everyFrame && current != loggedLower)
                {
                    loggedLower = current;
                    Plugin.L.LogInfo($"[REST] time speed was lowered to x{current:0} by something else, set back to x{speed:0}");
                }
                SessionData.Instance.currentTimeMultiplier = speed;
            }
        }
        catch { }
    }

    // ----------------------------------------------------------- Key helpers

    private static string Or(string text, string pad)
    {
        return string.IsNullOrWhiteSpace(pad) ? text : text + " or " + PadName(pad);
    }

    private static string PadName(string key)
    {
        return key switch
        {
            "JoystickButton0" => "A",
            "JoystickButton1" => "B",
            "JoystickButton2" => "X",
            "JoystickButton3" => "Y",
            "JoystickButton4" => "LB",
            "JoystickButton5" => "RB",
            "JoystickButton6" => "Back",
            "JoystickButton7" => "Start",
            "JoystickButton8" => "left stick",
            "JoystickButton9" => "right stick",
            _ => key,
        };
    }

    private static bool KeyDown(ref KeyCode? cache, ConfigEntry<string> entry)
    {
        if (cache == null)
        {
            string name = entry.Value?.Trim() ?? "";
            // An empty or unknown key name caches KeyCode.None, so that key stays off without
            // being parsed again each frame.
            cache = name.Length > 0 && System.Enum.TryParse<KeyCode>(name, true, out var parsed)
                ? parsed : KeyCode.None;
        }
        return cache != KeyCode.None && Input.GetKeyDown(cache.Value);
    }

    internal static string Pretty(string key)
    {
        return key switch
        {
            "Comma" => ",",
            "Period" => ".",
            _ => key,
        };
    }

    private static bool HoldingWatch()
    {
        try
        {
            var item = FirstPersonItemController.Instance?.currentItem;
            var name = item?.name ?? "";
            return name.IndexOf("watch", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }
        catch { return false; }
    }

    // ---------------------------------------------------------------- Update

    private void Update()
    {
        bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        bool alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
        if (Rest.Resting)
            Apply(everyFrame: true); // keep the speed set, even if something else lowers it

        // ----- Hold still to pass time: watch the held watch and choose time.
        try
        {
            bool watch = HoldingWatch();
            StandMenu.Tick(watch);

            if (watch && !watchShown && Plugin.ShowWatchHint.Value)
                Rest.Note("Hold still to pass time.");
            watchShown = watch;

            // Waiting in place while hiding: pass an hour at a time by
            // pressing the key again.
            bool hiding = false;
            try { hiding = Plugin.WaitWhileHiding.Value && Player.Instance != null && Player.Instance.isHiding; } catch { }

            // Each key can have a controller partner.
            if (hiding && KeyDown(ref padHide, Plugin.PadHidingHour) && Rest.Debounce())
            {
                // Keep the current time as the anchor.
                Rest.LastClock = Rest.Clock;
                Rest.Skip(1f, "one hour, hiding");
            }
            if (hiding && !wasHiding && Plugin.ShowWatchHint.Value)
            {
                Rest.Note("Hiding: " + Plugin.WatchKey.Value
                    + (string.IsNullOrWhiteSpace(Plugin.PadHidingHour.Value) ? "" : " or " + PadName(Plugin.PadHidingHour.Value))
                    + $" waits an hour. Raise your watch, set it with {Pretty(Plugin.EarlierKey.Value)} and {Pretty(Plugin.LaterKey.Value)},"
                    + $" then {Plugin.FullSkipKey.Value} to wait until then.");
            }
            wasHiding = hiding;

            // "Pass time" on the watch do-it menu (spendingTimeMode) or on the
            // alarm clock (setAlarmMode) also works as the pass state.
            bool clockMenu = false;
            try { clockMenu = Player.Instance != null && (Player.Instance.spendingTimeMode || Player.Instance.setAlarmMode); } catch { }

            // Ctrl is excluded so the Ctrl+Shift+R start does not also trigger these keys.
            if ((watch || hiding) && !ctrl)
            {
                // Move the watch time by a quarter hour; the first press starts
                // from the current time if the alarm is not already ahead.
                if (KeyDown(ref earlier, Plugin.EarlierKey) || KeyDown(ref later, Plugin.LaterKey))
                {
                    Player p = Player.Instance;
                    // Which of the two keys went down is read from the cache the KeyDown calls
                    // just filled; later is only parsed when earlier was not pressed, and an
                    // unparsed cache reads as KeyCode.None, which is never down, so the step goes
                    // earlier.
                    bool lt = Input.GetKeyDown(later.GetValueOrDefault());
                    if (!p.setAlarmMode)
                    {
                        p.SetSettingAlarmMode(true);
                        // If the alarm is less than a quarter hour ahead (or behind), it is reset
                        // to now first, so the first press lands 15 minutes from the current time
                        // rather than from a stale setting.
                        if (Rest.AlarmHoursAhead() < 0.25f)
                            p.alarm = Rest.Clock;
                    }
                    p.AddToAlarmTime(lt ? 0.25f : -0.25f);
                    Plugin.L.LogInfo($"[REST] watch set to {p.alarm:0.00} (setAlarmMode={p.setAlarmMode})");
                    Rest.Note($"Watch set to {Rest.Fmt(p.alarm)}. {Plugin.FullSkipKey.Value} to skip there, {Plugin.WatchKey.Value} for one hour.");
                }
            }

            // The hour skip while standing is handled here.
            if ((watch || clockMenu || hiding) && !ctrl && KeyDown(ref hourKey, Plugin.WatchKey))
            {
                Rest.LastClock = Rest.Clock;
                Rest.Skip(1f, "one hour");
            }

            if ((watch || clockMenu || hiding) && !ctrl && KeyDown(ref fullKey, Plugin.FullSkipKey))
            {
                float ahead = Rest.AlarmHoursAhead();
                // A watch time at most 0.01 h ahead counts as unset.
                if (ahead <= 0.01f) Rest.Note("Set a time on the watch first.");
                else
                {
                    // Pin the anchor to now.
                    Rest.LastClock = Rest.Clock;
                    Rest.Skip(ahead, "the watch time");
                }
            }

            // A pass is running: time is being spent and the alarm is not being set.
            bool running = false;
            try { running = Player.Instance != null && Player.Instance.spendingTimeMode && !Player.Instance.setAlarmMode; }
            catch { }

            if (running && !wasRunning && Plugin.ShowWatchHint.Value)
                Rest.Note(Or("Skip to alarm: R", Plugin.PadAlarm.Value) + ". "
                    + Or("One hour: " + Plugin.WatchKey.Value, Plugin.PadHour.Value) + ".");
            wasRunning = running;

            // The controller hour skip, wherever a pass is running.
            if (running && KeyDown(ref padHour, Plugin.PadHour) && Rest.Debounce())
            {
                Rest.LastClock = Rest.Clock;
                Rest.Skip(1f, "one hour");
            }

            // Skip to the current alarm setting, only while a pass is running.
            if (!ctrl && Plugin.ReplaceHoursToggle.Value &&
                (Input.GetKeyDown(KeyCode.R) || (running && KeyDown(ref padAlarm, Plugin.PadAlarm))))
            {
                if (Rest.Debounce())
                {
                    if (running)
                    {
                        float ahead = Rest.AlarmHoursAhead();
                        Plugin.L.LogInfo($"[REST] Skip To Alarm pressed while resting, {ahead:0.00} h ahead");
                        if (ahead <= 0.01f) Rest.Note("Set the alarm on your watch first.");
                        else
                        {
                            Rest.LastClock = Rest.Clock;
                            Rest.Skip(ahead, "the alarm");
                        }
                    }
                }
            }

            // Ctrl+Shift+R starts a rest or extends it.
            if (ctrl && shift && Input.GetKeyDown(KeyCode.R)
                && SessionData.Instance != null && Player.Instance != null)
            {
                // Anchor the clock only for a new rest.
                if (!Rest.Own) Rest.LastClock = Rest.Clock;
                Rest.StartOrExtend(alt);
            }

            if (Rest.Own)
            {
                // Escape, W, A, S or D stops the wait; otherwise count down
                // the hours that have passed.
                if (Input.GetKeyDown(KeyCode.Escape)
                    || Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.A)
                    || Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.D))
                {
                    Rest.StopOwn("You stopped waiting.");
                }
                else
                {
                    float now = Rest.Clock;
                    // When the clock wraps past midnight, add 24: last 23.5, now 0.5 gives 0.5 +
                    // 24 - 23.5 = 1 hour passed.
                    float passed = now >= Rest.LastClock ? now - Rest.LastClock : now + 24f - Rest.LastClock;
                    Rest.HoursLeft -= passed;
                    Rest.LastClock = now;
                    // Holding x30 each frame keeps the own rest at that speed if something else
                    // changes it.
                    if (Rest.HoursLeft <= 0f)
                        Rest.StopOwn(""); // finished
                    else if (SessionData.Instance.currentTimeSpeed != SessionData.TimeSpeed.x30)
                        SessionData.Instance.SetTimeSpeed(SessionData.TimeSpeed.x30);
                }
            }
        }
        catch { }

        BodyCheck();
        Apply();
    }

    // ----------------------------------------------------------- Body check

    private void TimeLeft()
    {
        if (!Rest.Resting || Plugin.TimeLeftEvery.Value <= 0f || Time.unscaledTime < nextLeft) return;
        nextLeft = Time.unscaledTime + Plugin.TimeLeftEvery.Value;
        float left = Rest.Own ? Rest.HoursLeft : Rest.AlarmHoursAhead();
        // Less than about a minute left is not shown.
        if (left <= 0.02f) return;
        int h = (int)left;
        // 1.75 hours gives h = 1, m = 45, shown as 1:45.
        int m = (int)((left - h) * 60f);
        Rest.Note($"{h}:{m:00} to go");
    }

    private void BodyCheck()
    {
        DangerCheck();
        TimeLeft();

        if (!Rest.Resting)
        {
            // The rest finished (by the alarm, an interruption or anything else):
            // say how low the body got, so the wake can be tuned by reading.
            if (lowestHeat < 2f)
                Plugin.L.LogInfo($"[REST] rest over: lowest warmth {lowestHeat:0.00} (wakes at {Plugin.WakeWhenColder.Value:0.00} while dropping)");
            // 2 sits above any warmth seen, so the first sample of a rest always becomes the
            // lowest; the log above only fires once a sample was taken.
            lowestHeat = 2f;
            // Resetting to -1 makes the first check of the next rest a baseline only, so a change
            // between rests is never taken as a drop.
            lastHeat = lastHealth = -1f;
            return;
        }

        if (Time.unscaledTime < nextBody) return;
        // The body is sampled four times a second of real time, so the comparison does not depend
        // on the sped-up game time.
        nextBody = Time.unscaledTime + 0.25f;

        try
        {
            Player p = Player.Instance;
            float heat = p.heat, health = p.currentHealth;
            // Falling warmth is only counted after one earlier sample exists; -1 marks no sample
            // yet, and the small margin keeps rounding noise from counting as a drop.
            bool dropping = lastHeat >= 0f && heat < lastHeat - 0.0001f;
            bool bleeding = lastHealth >= 0f && health < lastHealth - 0.0001f;
            lastHeat = heat;
            if (heat < lowestHeat) lowestHeat = heat;
            lastHealth = health;

            // Waking needs both a low value and a falling one, so a player who is already cold but
            // warming up keeps resting. A setting of zero or less turns the test off.
            if (Plugin.WakeWhenColder.Value > 0f && heat <= Plugin.WakeWhenColder.Value && dropping)
                Rest.Wake("you are getting cold");
            else if (Plugin.WakeWhenHurt.Value > 0f && p.maximumHealth > 0f
                     && p.currentHealth / p.maximumHealth <= Plugin.WakeWhenHurt.Value && bleeding)
                Rest.Wake("you are getting hurt");
        }
        catch { }
    }

}

/// <summary>
/// The standing menu: hold still with the watch raised and the game's own
/// pass-time menu opens at your feet, on an interactable made from the game's
/// chair preset. The skips themselves are done by the game's menu.
/// </summary>
internal static class StandMenu
{
    internal static bool Active;
    private static Vector3 lastPos;
    internal static Interactable? Spot;
    private static GameObject? spotObject;
    internal static float HoldUntil;
    private static InteractablePreset? chairPreset;

    // Where the player stood when the menu opened.
    private static Vector3 standPos;
    private static Quaternion standRot;
    internal static float GuardUntil;

    // After the menu closes, movement is watched for a while and large jumps
    // are logged.
    static Vector3 guardPos;
    static bool loggedMove;

    internal static void Tick(bool watch)
    {
        if (!Plugin.StandingMenu.Value) return;
        Player p = Player.Instance;
        if (p == null) return;

        // After the menu closed, log any large jump in position.
        if (!Active && Time.unscaledTime < GuardUntil)
        {
            Vector3 now = p.transform.position;
            float d = Vector3.Distance(now, guardPos);
            // A jump over 3 m within one frame after resting is logged.
            if (d > 3f) Plugin.L.LogInfo($"[REST] moved {d:0.0} m in one step after resting (to {now})");
            guardPos = now;
        }

        if (Time.unscaledTime < HoldUntil) return;

        if (Active)
        {
            // Keep it only while it is still the interaction being passed with.
            Interactable? locked = InteractionController.Instance.lockedInInteraction;
            // Interactables are compared by Pointer because the wrappers for the same native
            // object need not be the same managed instance.
            bool still = locked != null && Spot != null && locked.Pointer == Spot.Pointer;
            bool passing = p.spendingTimeMode && Spot != null && Rest.Spot != null && Rest.Spot.Pointer == Spot.Pointer;
            // The menu stays open while either the spot is locked in or a pass started from it is
            // running; only when both end is it torn down.
            if (!still && !passing)
            {
                Plugin.L.LogInfo($"[REST] stand menu closed (now locked into '{(locked == null ? "nothing" : locked.GetName())}', passing time {p.spendingTimeMode})");
                Active = false;
                if (chairPreset != null) AllowWhileTrespassing(chairPreset, false);
                Cleanup();
                // A one-second hold keeps the still-standing check from reopening the menu at once
                // after it closes.
                HoldUntil = Time.unscaledTime + 1f;
                StartGuard();
                return; // the next hold-still check makes a fresh menu if wanted
            }
            float moved = Vector3.Distance(p.transform.position, standPos);
            if (moved > 3f && !loggedMove)
            {
                loggedMove = true;
                Plugin.L.LogInfo($"[REST] moved {moved:0.0} m while the watch menu is open");
            }
            return;
        }

        // Turn off a pass-time state that no interaction holds.
        if (p.spendingTimeMode && InteractionController.Instance.lockedInInteraction == null && !Rest.Own)
        {
            Plugin.L.LogInfo("[REST] cleared a leftover pass-time state");
            try { p.SetSettingAlarmMode(false); } catch { }
            try { p.spendingTimeMode = false; } catch { }
        }

        // Any of these resets the still timer, so the delay only counts a continuous stretch of
        // standing with the watch out.
        if (!watch || p.isHiding || p.spendingTimeMode || InteractionController.Instance.lockedInInteraction != null)
        {
            stillSince = -1f;
            return;
        }

        Vector3 pos = p.transform.position;
        // Moving more than 0.05 m restarts the still timer from the new spot.
        if (stillSince < 0f || Vector3.Distance(pos, lastPos) > 0.05f)
        {
            stillSince = Time.unscaledTime;
            lastPos = pos;
            return;
        }
        if (Time.unscaledTime - stillSince < Plugin.StandingMenuDelay.Value) return;

        // The timer is cleared before opening, so a failed open waits a full delay before trying
        // again.
        stillSince = -1f;
        Open(p);
    }

    /// <summary>True for a while after the menu closed.</summary>
    internal static bool InGuard => Time.unscaledTime < GuardUntil;

    private static float stillSince = -1f;

    static void StartGuard()
    {
        loggedMove = false;
        // Movement is watched for ten seconds after the menu closes.
        GuardUntil = Time.unscaledTime + 10f;
        guardPos = Player.Instance != null ? Player.Instance.transform.position : standPos;
    }

    private static void Open(Player p)
    {
        try
        {
            // Settings left by a chair rest, an alarm setting or another pass-time
            // path can get in the way of the new interaction: clear them before
            // building it.
            if (p.spendingTimeMode || p.setAlarmMode)
            {
                Plugin.L.LogInfo($"[REST] stand menu: clearing leftover state (passing time {p.spendingTimeMode}, alarm {p.setAlarmMode})");
                try { p.SetSettingAlarmMode(false); } catch { }
                try { p.spendingTimeMode = false; } catch { }
            }

            standPos = p.transform.position;
            standRot = p.transform.rotation;

            InteractablePreset? preset = ChairPreset();
            if (preset == null) { Plugin.L.LogInfo("[REST] stand menu: no chair preset"); return; }

            spotObject = new GameObject("SkipTimeSpot");
            spotObject.transform.position = p.transform.position;
            spotObject.transform.rotation = p.transform.rotation;

            Spot = InteractableCreator.Instance.CreateTransformInteractable(preset, spotObject.transform, null, null, Vector3.zero, Vector3.zero, null);
            if (Spot == null) { Plugin.L.LogInfo("[REST] stand menu: could not create the spot"); Cleanup(); return; }

            Active = true;
            // This runs before locking in, so the chair actions are usable even in a place where
            // the player is trespassing.
            AllowWhileTrespassing(preset, true);
            InteractionController.Instance.SetLockedInInteractionMode(Spot, 0, false);
            // The time-pass menu appears with the interactable locked in; the
            // spend is given the room node and the player.
            ActionController.Instance.PassTime(Spot, Spot.node ?? p.currentNode, p);

            if (Plugin.ShowWatchHint.Value)
                Rest.Note($"Set the time: scroll, or {Keeper.Pretty(Plugin.EarlierKey.Value)} and {Keeper.Pretty(Plugin.LaterKey.Value)} for 15 minutes. Click to wait until then, R to skip there.");
            Plugin.L.LogInfo($"[REST] stand menu open at your feet ({Vector3.Distance(Spot.wPos, p.transform.position):0.0} m)");
        }
        catch (System.Exception e)
        {
            Active = false;
            Cleanup();
            Plugin.L.LogWarning("[REST] stand menu failed: " + e);
        }
    }

    private static InteractablePreset? ChairPreset()
    {
        if (chairPreset != null) return chairPreset;
        // The chair preset is searched for once by name and kept; a miss returns null and the
        // search repeats on the next open.
        foreach (var o in Resources.FindObjectsOfTypeAll(Il2CppInterop.Runtime.Il2CppType.Of<InteractablePreset>()))
        {
            var ip = o.TryCast<InteractablePreset>();
            if (ip != null && ip.name == "Chair") { chairPreset = ip; break; }
        }
        return chairPreset;
    }

    private static void Cleanup()
    {
        try { Spot?.SafeDelete(false); } catch { }
        Spot = null;
        try { if (spotObject != null) UnityEngine.Object.Destroy(spotObject); } catch { }
        spotObject = null;
    }

    // The chair actions that are not illegal themselves are allowed while
    // trespassing as long as the menu is open, and put back when it closes.
    static readonly List<InteractablePreset.InteractionAction> unlocked = new List<InteractablePreset.InteractionAction>();

    static void AllowWhileTrespassing(InteractablePreset preset, bool on)
    {
        try
        {
            if (on)
            {
                // Modes 0 to 3 are the action lists walked here.
                for (int mode = 0; mode < 4; mode++)
                {
                    var list = preset.GetActions(mode);
                    if (list == null) continue;
                    foreach (var a in list)
                    {
                        if (a == null) continue;
                        // Actions already allowed or illegal in themselves are left alone and not
                        // recorded, so closing the menu only turns back what was changed here.
                        if (a.availableWhileIllegal || a.actionIsIllegal) continue;
                        a.availableWhileIllegal = true;
                        unlocked.Add(a);
                    }
                }
                Plugin.L.LogInfo($"[REST] stand menu: {unlocked.Count} chair actions allowed while trespassing");
            }
            else
            {
                foreach (var a in unlocked) if (a != null) a.availableWhileIllegal = false;
                unlocked.Clear();
            }
        }
        catch (System.Exception e) { Plugin.L.LogWarning("[REST] trespass unlock: " + e.Message); }
    }

    internal static void Close()
    {
        Active = false;
        // Actions opened for trespassing are put back before the spot goes away.
        if (chairPreset != null) AllowWhileTrespassing(chairPreset, false);
        try { Player.Instance.SetSettingAlarmMode(false); } catch { }
        try { InteractionController.Instance.SetLockedInInteractionMode(null, 0, false); } catch { }
        Cleanup();
        // The same one-second hold as an ordinary close applies here.
        HoldUntil = Time.unscaledTime + 1f;
        StartGuard();
        Plugin.L.LogInfo("[REST] stand menu: got up");
    }
}
