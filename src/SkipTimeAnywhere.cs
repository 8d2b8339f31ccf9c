/*
 * Speeds up the game clock to skip a chosen number of hours from anywhere, and stops the skip when
 * something worth waking for happens. Plugin binds every setting, applies the Harmony patch
 * classes and attaches two always-running components. Rest holds the static state the pieces
 * share: whether a skip of our own is running, how many hours it has left, its speed and the spot
 * the player passes time at. A skip starts by setting the game's Med time speed, whose
 * SetTimeSpeed postfix calls Keeper.Apply. The event patches route into Rest.Wake, and
 * ClockDisplay reads Rest every frame to draw the clock.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using UnityEngine;

namespace SoDQuickRest
{
    // Shows what the skip is doing, near the top of the screen and centred.
    public class ClockDisplay : MonoBehaviour
    {
        /// <summary>
        /// Built together on the first drawn frame in OnGUI and then reused; back is the 1x1
        /// texture used as the background of box.
        /// </summary>
        GUIStyle style;
        GUIStyle box;
        Texture2D back;
        /// <summary>
        /// Worked out in Update each frame so that OnGUI only draws; while it is false OnGUI
        /// returns at once.
        /// </summary>
        bool visible;
        string shown = "";
        /// <summary>
        /// The IntPtr constructor lets the IL2CPP interop layer wrap the native Unity object behind
        /// this component.
        /// </summary>
        public ClockDisplay(IntPtr ptr) : base(ptr) { }

        void Update()
        {
            try
            {
                bool editing = false;
                // Counts only the game's pass-time mode without its alarm-setting mode. The inner
                // catch leaves editing false rather than hiding the clock through the outer catch.
                try { editing = Player.Instance != null && Player.Instance.spendingTimeMode && !Player.Instance.setAlarmMode; } catch { }
                // The clock shows for a skip of our own, or while the pass-time menu is open, and
                // only once a session exists.
                visible = Plugin.ShowClock.Value && SessionData.Instance != null && (Rest.Own || editing);
                if (!visible) return;

                // The clock, and where a skip will end up.
                string now = Rest.Fmt(Rest.Clock);
                // The target only appears with more than 0.01 hours left. For example, clock 22.5
                // with 2 hours left gives "22:30   until 00:30", because Fmt wraps past midnight.
                shown = Rest.Own && Rest.HoursLeft > 0.01f
                    ? now + "   until " + Rest.Fmt(Rest.Clock + Rest.HoursLeft)
                    : now;
            }
            catch { visible = false; }
        }

        void OnGUI()
        {
            if (!visible) return;
            try
            {
                // Everything is scaled against a 1080-pixel-high screen. At 2160 pixels k is 2,
                // giving an 80-point font and an 840x128 box placed 280 pixels from the top.
                float k = Screen.height / 1080f;
                // style is the only one tested, so all three objects must stay created together.
                if (style == null)
                {
                    back = new Texture2D(1, 1);
                    back.SetPixel(0, 0, new Color(0.08f, 0.06f, 0.10f, 0.80f));
                    back.Apply();
                    box = new GUIStyle();
                    box.normal.background = back;
                    style = new GUIStyle();
                    style.normal.textColor = new Color(1f, 0.55f, 0.65f, 1f);
                }
                // Set on every frame rather than once, so a resolution change resizes the text.
                style.fontSize = Mathf.RoundToInt(40f * k);

                float w = 420f * k;
                float h = 64f * k;
                // Near the top of the screen, centred.
                Rect r = new Rect((Screen.width - w) / 2f, 140f * k, w, h);
                GUI.Box(r, GUIContent.none, box);
                // The text is measured so it can be centred inside the box both ways. The label
                // rect is 4 pixels larger than the measured size.
                Vector2 sz = style.CalcSize(new GUIContent(shown));
                GUI.Label(new Rect(r.x + (w - sz.x) / 2f, r.y + (h - sz.y) / 2f, sz.x + 4f, sz.y + 4f), shown, style);
            }
            catch { }
        }
    }

    /// <summary>
    /// The plugin id here is the same string as the Harmony id created in Load.
    /// </summary>
    [BepInPlugin("alnotra.sod.skiptimeanywhere", "Skip Time Anywhere", VER)]
    // Skip Time Anywhere. Binds the settings, hooks the game and adds the helper components.
    public sealed class Plugin : BasePlugin
    {
        public const string VER = "1.2.0";
        /// <summary>
        /// Set first thing in Load; Rest and Patches log through it.
        /// </summary>
        internal static ManualLogSource L;

        /// <summary>
        /// Each entry is bound once in Load and read through Value where it is used, not copied.
        /// </summary>
        internal static ConfigEntry<float> Speed, SkipSpeed;
        internal static ConfigEntry<bool> BoostGameRest;
        internal static ConfigEntry<string> WatchKey, FullSkipKey, EarlierKey, LaterKey, PadHidingHour;
        internal static ConfigEntry<bool> WakeOnPhone, WakeOnKnock, WakeOnSpotted, WakeOnHit, WakeOnSomeoneNear, WaitWhileHiding;
        internal static ConfigEntry<float> TimeLeftEvery;
        internal static ConfigEntry<bool> ShowClock;
        internal static ConfigEntry<bool> WakeOnMurder, WakeOnBodyFound, WakeOnNewCase;
        internal static ConfigEntry<float> WakeWhenColder, WakeWhenHurt;
        internal static ConfigEntry<bool> ShowWatchHint;
        internal static ConfigEntry<bool> StandingMenu;
        internal static ConfigEntry<float> StandingMenuDelay;
        internal static ConfigEntry<bool> ReplaceHoursToggle;
        internal static ConfigEntry<string> PadAlarm, PadHour, PromptAlarmSlot, PromptHourSlot;

        /// <summary>
        /// All settings are bound before any patch is applied, because the patched methods read
        /// these entries as soon as the game calls them. Patching first could hit entries that are
        /// still null.
        /// </summary>
        public override void Load()
        {
            L = Log;
            Speed = Config.Bind("Speed", "RestSpeed", 80f, "How many times faster than normal the clock runs while you wait or sleep. The game's own speed is 40.");
            SkipSpeed = Config.Bind("Speed", "SkipSpeed", 1000f, "Speed for Ctrl+Shift+Alt+R, the near-instant skip. The world still runs, just very fast, so wake-ups still work.");
            BoostGameRest = Config.Bind("Speed", "BoostGameRest", true, "Also speed up the game's own sleeping and waiting in beds and chairs. Turn off if another mod already changes that.");
            WatchKey = Config.Bind("Keys", "SkipHourKey", "T", "With the watch held up, or while sitting or lying down to pass time: skip one hour. Unity key name, empty = off.");
            FullSkipKey = Config.Bind("Keys", "SkipToWatchTimeKey", "Y", "Skip straight to the time set on the watch. Unity key name, empty = off.");
            EarlierKey = Config.Bind("Keys", "WatchEarlierKey", "Comma", "With the watch held up: set the watch time 15 minutes earlier. Unity key name.");
            LaterKey = Config.Bind("Keys", "WatchLaterKey", "Period", "With the watch held up: set the watch time 15 minutes later. Unity key name.");
            WakeOnPhone = Config.Bind("Wake", "PhoneRings", true, "Wake when a phone rings where you are.");
            WakeOnKnock = Config.Bind("Wake", "DoorKnock", true, "Wake when someone knocks on a door near you.");
            WaitWhileHiding = Config.Bind("Keys", "WaitWhileHiding", true,
                "While hiding in a closet or under a bed, the skip keys wait there too, even while trespassing. Being spotted still wakes you.");
            PadHidingHour = Config.Bind("Controller", "HidingHourButtonV2", "",
                "Controller button that waits one hour while hiding, for example JoystickButton5 (RB). Empty = off. Y and X are taken by the hiding spot.");
            WakeOnSomeoneNear = Config.Bind("Wake", "SomeoneEntersRoom", true,
                "While trespassing, wake when someone awake comes into the room you are in.");
            WakeOnHit = Config.Bind("Wake", "AnyDamage", true, "Wake as soon as someone hits you.");
            WakeOnSpotted = Config.Bind("Wake", "Spotted", true, "Wake when someone spots you somewhere you should not be, or starts chasing you.");
            ShowClock = Config.Bind("Display", "ShowClock", true, "While time passes, a small clock at the top of the screen shows the time, and where a skip ends.");
            // The default of 0 leaves the repeated time-left message off.
            TimeLeftEvery = Config.Bind("Display", "TimeLeftEverySecondsV2", 0f,
                "While time passes, show how long is left every this many real seconds. 0 = off.");
            WakeOnMurder = Config.Bind("Wake", "Murder", true, "Wake when a murder happens.");
            WakeOnBodyFound = Config.Bind("Wake", "BodyFound", true, "Wake when a body is found.");
            WakeOnNewCase = Config.Bind("Wake", "NewCase", true, "Wake when a new case opens, such as a case added by another mod.");
            PromptAlarmSlot = Config.Bind("Prompts", "AlarmPromptButton", "crouch", "Game button slot for the Skip To Alarm prompt while time passes (game names such as flashlight, crouch, alternative). The prompt shows the real key or controller button. Empty = the alarm menu's own button.");
            PromptHourSlot = Config.Bind("Prompts", "HourPromptButton", "", "Game button slot for the Skip One Hour prompt while time passes. Empty = the alarm menu's own button.");
            PadAlarm = Config.Bind("Controller", "SkipToAlarmPadButton", "JoystickButton1", "Controller button that skips to the alarm while time passes (JoystickButton1 = B on an Xbox pad, the button the prompt shows). Empty = off.");
            PadHour = Config.Bind("Controller", "SkipHourButton", "", "Controller button that skips one hour while time passes (JoystickButton2 = X on an Xbox pad). Empty = off.");
            ReplaceHoursToggle = Config.Bind("Watch", "SkipToAlarmPrompt", true,
                "In the pass-time menu (standing, chairs, beds), the Switch Hours/Minutes prompt becomes Skip To Alarm. Alarm Forward/Back still step the alarm.");
            StandingMenu = Config.Bind("Watch", "StandingMenu", true,
                "Look at your watch and hold still to get the game's own pass-time menu while standing.");
            StandingMenuDelay = Config.Bind("Watch", "StandingMenuDelay", 1.5f,
                "Seconds of holding still with the watch raised before the menu opens.");
            ShowWatchHint = Config.Bind("Keys", "ShowWatchHint", true,
                "Show the pass time keys each time you raise the watch.");
            // A value of 0 turns this wake-up off. The same holds for HealthBelow below.
            WakeWhenColder = Config.Bind("Wake", "ColdBelow", 0.15f,
                "Wake when your warmth drops to this or lower (0 = freezing, 1 = warm) and is still dropping, so you do not freeze to death outside. " +
                "Warming up somewhere warm never wakes you. 0 = off.");
            WakeWhenHurt = Config.Bind("Wake", "HealthBelow", 0.5f,
                "Wake when your health is dropping and at this share of the maximum or lower. Healing while hurt does not wake you. 0 = off.");

            var harmony = new Harmony("alnotra.sod.skiptimeanywhere");
            // Each PatchAll call applies only the annotated methods of the class it is given, so a
            // new patch class needs its own line here.
            harmony.PatchAll(typeof(PromptText));
            harmony.PatchAll(typeof(Patches));
            harmony.PatchAll(typeof(StandMenuPatches));
            harmony.PatchAll(typeof(SkipPromptPatches));
            harmony.PatchAll(typeof(SkipButtonPatches));
            // BasePlugin.AddComponent registers the type with IL2CPP and attaches it to a
            // persistent object, so its Update and OnGUI run every frame.
            AddComponent<Keeper>();
            AddComponent<ClockDisplay>();
            L.LogInfo($"Skip Time Anywhere {VER} loaded");
        }
    }

    // Skip hours from wherever you are. A skip of your own runs the game's clock at a faster
    // speed until its hours are used up, and anything that wakes you stops it.
    internal static class Rest
    {
        /// <summary>
        /// Set by the PassTime prefix in Patches and used by Wake to cancel the game's pass-time at
        /// that interactable.
        /// </summary>
        internal static Interactable Spot;       // what you are sleeping on or passing time at
        internal static bool Own;                // a skip of your own is running
        /// <summary>
        /// Starts at -1 and is set to the current clock whenever a skip of our own begins.
        /// </summary>
        internal static float LastClock = -1f;   // the clock at the last check on the skip
        /// <summary>
        /// Capped at 24 by StartOrExtend and Skip.
        /// </summary>
        internal static float HoursLeft;         // how much of the skip is left
        internal static float OwnSpeed;          // the speed it runs at

        // The game's own sleeping or waiting, at its pass-time speed.
        internal static bool GameResting
        {
            get
            {
                // Only the Med speed counts, so pass-time mode at any other speed is not resting.
                // Any exception, such as SessionData not existing yet, reads as false.
                try { return Player.Instance != null && Player.Instance.spendingTimeMode && SessionData.Instance.currentTimeSpeed == SessionData.TimeSpeed.Med; }
                catch { return false; }
            }
        }

        internal static bool Resting => Own || GameResting;
        /// <summary>
        /// Hours as a decimal. For example, 13.5 is 13:30 when passed through Fmt.
        /// </summary>
        internal static float Clock => SessionData.Instance.decimalClock;

        /// <summary>
        /// Starts at -1 so the first press always passes Debounce.
        /// </summary>
        static float lastSkipPress = -1f;

        // Start a skip in hours, or add an hour to one running.
        internal static void StartOrExtend(bool skip)
        {
            // The first call starts from zero hours and records the clock. It then switches to Med
            // speed, whose patched postfix reapplies our speed through Keeper.Apply.
            if (!Own)
            {
                Own = true;
                HoursLeft = 0;
                LastClock = Clock;
                try { SessionData.Instance.SetTimeSpeed(SessionData.TimeSpeed.Med); } catch { }
            }
            // Each call adds one hour, up to 24. For example, 23.5 hours left becomes 24, not
            // 24.5.
            HoursLeft = Math.Min(HoursLeft + 1f, 24f);
            // The latest press decides the speed, so a skip press during a wait switches the whole
            // remaining time to SkipSpeed.
            OwnSpeed = skip ? Plugin.SkipSpeed.Value : Plugin.Speed.Value;
            Note((skip ? "Skipping" : "Waiting") + " until " + Fmt(Clock + HoursLeft) + ". Press again for another hour, Esc or move to stop.");
        }

        // How far ahead the alarm is, in game hours, or -1 with no alarm that near.
        static internal float AlarmHoursAhead()
        {
            try
            {
                // An alarm of 0 or less is taken to mean no alarm is set.
                float a = Player.Instance.alarm, clock = Clock;
                if (a <= 0) return -1f;
                // Wraps across midnight. An alarm at 6 with the clock at 22 gives -16, then 8
                // hours.
                float d = (a % 24f) - clock;
                if (d < 0) d += 24f;
                // An alarm just behind the clock wraps to nearly a day ahead and is rejected. At
                // 6.1 with the alarm at 6, d is 23.9 and the result is -1; an alarm exactly now
                // gives 0.
                return d > 23.75f ? -1f : d;
            }
            catch { return -1f; }
        }

        // Skip a set number of hours, from wherever you are.
        internal static void Skip(float hours, string what)
        {
            // Set before the speed change below, so its postfix applies the skip speed.
            OwnSpeed = Plugin.SkipSpeed.Value;
            // Starts a skip exactly as StartOrExtend does, except that OwnSpeed is already set by
            // the time the speed change runs.
            if (!Own)
            {
                Own = true;
                LastClock = Clock;
                try { SessionData.Instance.SetTimeSpeed(SessionData.TimeSpeed.Med); } catch { }
                HoursLeft = 0;
            }
            // hours may be fractional, such as the result of AlarmHoursAhead, and the total still
            // stops at 24.
            HoursLeft = Math.Min(HoursLeft + hours, 24f);
            Plugin.L.LogInfo($"[REST] skip {hours:0.00} h ({what}), until {Fmt(Clock + HoursLeft)}");
            Note($"Skipping to {Fmt(Clock + HoursLeft)}.");
        }

        internal static void StopOwn(string why)
        {
            // Returns without touching the speed when the game's own rest is running, so only our
            // own skip is stopped here.
            if (!Own) return;
            Own = false;
            try { SessionData.Instance.SetTimeSpeed(SessionData.TimeSpeed.Normal); } catch { }
            // An empty reason shows no message; Wake passes one so that only its own message
            // appears.
            if (why.Length > 0) Note(why);
        }

        internal static void Wake(string why)
        {
            // Once a first wake sets Normal speed, neither kind of rest is active, so further
            // events in a row do nothing.
            if (!Resting) return;
            Plugin.L.LogInfo($"[REST] waking: {why}");
            // Read before StopOwn clears Own, so the message can tell our own wait apart from the
            // game's sleep.
            bool ours = Own;
            if (ours) StopOwn("");
            try
            {
                // The game's pass-time is cancelled only when a spot was remembered and the player
                // is still in pass-time mode.
                if (Spot != null && Player.Instance.spendingTimeMode)
                    ActionController.Instance.CancelPassTime(Spot, Spot.node, Player.Instance);
                // Also covers the game's own rest, which StopOwn leaves alone.
                if (SessionData.Instance.currentTimeSpeed != SessionData.TimeSpeed.Normal)
                    SessionData.Instance.SetTimeSpeed(SessionData.TimeSpeed.Normal);
            }
            catch (Exception ex) { Plugin.L.LogWarning("[REST] wake failed: " + ex.Message); }
            if (StandMenu.Active) StandMenu.Close();
            Note((ours ? "You stopped waiting: " : "You woke up: ") + why);
        }

        internal static string Fmt(float h)
        {
            // Wraps clock-plus-hours sums. For example, 25.75 becomes 1.75 and prints "01:45".
            h %= 24f;
            // Minutes are truncated, not rounded, so 13.999 prints "13:59".
            int hh = (int)h, mm = (int)((h - hh) * 60f);
            return $"{hh:00}:{mm:00}";
        }

        // Lets a skip press count again only after 0.3 seconds.
        internal static bool Debounce()
        {
            // Uses unscaled time so a fast clock does not shorten the gap. A rejected press does
            // not restart the 0.3 seconds.
            if (Time.unscaledTime - lastSkipPress < 0.3f) return false;
            lastSkipPress = Time.unscaledTime;
            return true;
        }

        // A short message through the game's own message display.
        internal static void Note(string msg)
        {
            // Failures are swallowed, for example when the interface does not exist yet, so a
            // message can never break a skip or a wake.
            try
            {
                InterfaceController.Instance.NewGameMessage(InterfaceController.GameMessageType.Normal,
                    0, msg, InterfaceControls.Icon.epoint, null, false, default, -1, 0f, null,
                    GameMessageController.PingOnComplete.no, null, null, null);
            }
            catch { }
        }
    }

    /// <summary>
    /// Marks the class so that PatchAll(typeof(Patches)) picks up the method-level attributes
    /// below.
    /// </summary>
    [HarmonyPatch]
    internal static class Patches
    {
        // Remember the interactable you are sitting or lying at or on.
        [HarmonyPatch(typeof(ActionController), "PassTime")]
        [HarmonyPrefix]
        static void PassTime(Interactable what) { Rest.Spot = what; }

        // Whenever the game sets the time speed, apply ours again.
        [HarmonyPatch(typeof(SessionData), "SetTimeSpeed")]
        [HarmonyPostfix]
        static void SpeedSet() { Keeper.Apply(false); }

        // A phone calling where you are.
        [HarmonyPatch(typeof(TelephoneController), "AddActiveCall")]
        [HarmonyPostfix]
        static void Call(TelephoneController.PhoneCall newCall)
        {
            // Harmony fills newCall, and amount and fromWho below, by matching the patched
            // method's parameter names, so renaming them breaks the patch.
            if (!Plugin.WakeOnPhone.Value || !Rest.Resting) return;
            try
            {
                var here = Player.Instance.currentGameLocation;
                // Only calls whose callee is at the player's current location count.
                if (newCall?.toNS != null && here != null && newCall.toNS.location == here) Rest.Wake("the phone is ringing");
            }
            catch { }
        }

        // Someone knocking on a door nearby.
        [HarmonyPatch(typeof(NewDoor), "OnKnock")]
        [HarmonyPostfix]
        static void Knock(NewDoor __instance)
        {
            if (!Plugin.WakeOnKnock.Value || !Rest.Resting) return;
            // Knocks more than 15 world units away are ignored.
            try { if (Vector3.Distance(__instance.transform.position, Player.Instance.transform.position) < 15f) Rest.Wake("someone is knocking"); }
            catch { }
        }

        // Any damage, from anyone.
        [HarmonyPatch(typeof(Player), "RecieveDamage")]
        [HarmonyPostfix]
        static void Hit(float amount, Actor fromWho)
        {
            // Damage of zero or less, or damage with no source, never wakes.
            if (!Plugin.WakeOnHit.Value || !Rest.Resting || amount <= 0f || fromWho == null) return;
            string who = "";
            // The name is only used for the log line; a source that is not a Human logs as
            // "someone".
            try { who = fromWho.TryCast<Human>()?.GetCitizenName() ?? ""; } catch { }
            Plugin.L.LogInfo($"[REST] hit for {amount:0.00} by {(who.Length > 0 ? who : "someone")}");
            Rest.Wake("someone is attacking you");
        }

        // A murder.
        [HarmonyPatch(typeof(MurderController), "OnVictimKilled")]
        [HarmonyPostfix]
        static void Killed() { if (Plugin.WakeOnMurder.Value) Rest.Wake("there has been a murder"); }

        // A body is found.
        [HarmonyPatch(typeof(MurderController), "OnVictimDiscovery")]
        [HarmonyPostfix]
        static void Found() { if (Plugin.WakeOnBodyFound.Value) Rest.Wake("a body has been found"); }

        // A new case opens, including ones added by another mod.
        [HarmonyPatch(typeof(CasePanelController), "CreateNewCase")]
        [HarmonyPostfix]
        static void NewCase(Case __result)
        {
            // A null result means no case was made, so no wake.
            if (Plugin.WakeOnNewCase.Value && __result != null) Rest.Wake("a new case has opened");
        }
    }
}
