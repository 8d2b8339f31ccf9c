/*
 * Each test drives the loaded plug-in through Host's helpers (key frames, real seconds of Run,
 * StartWait's Ctrl+Shift+R) and then checks what the player sees: the last message, the time
 * multiplier, the clock and the prompts. Host's constructor gives every test a fresh world at
 * 21:00, and the settings file written once in Host's static constructor supplies the remapped
 * keys, pad buttons and display interval. Tests run one at a time, because they share the static
 * game singletons.
 */
using SoDQuickRest;
using UnityEngine;
using Xunit;
using static InteractablePreset;
using static UnityEngine.KeyCode;

// One test a job of shared/JOBS.md, in its order.
public class JobTests : Host
{
    [Fact]
    public void Load_reads_the_settings_file_patches_and_runs_both_components()
    {
        // Loaded holds the console output captured while Plugin.Load ran in Host's static
        // constructor.
        Assert.Contains("Skip Time Anywhere 1.2.0 loaded", Loaded);
        Assert.Equal("Skip To Alarm (R)", Strings.Get("ui.interaction", "Skip To Alarm"));
        StartWait();
        Frame();
        // One press from 21:00 targets an hour later, and the on-screen label shows both the
        // current time and the target.
        Assert.Equal("21:00   until 22:00", GUI.Labels.Single());
        // Time left is off by default; the file sets it to every 2 seconds.
        Run(2.5f);
        Assert.Contains("0:", LastMessage);
        Assert.EndsWith(" to go", LastMessage);
    }

    [Fact]
    public void Own_wait_runs_an_hour_a_press_and_stops_on_a_move_key()
    {
        StartWait();
        // Presses add up: 21:00 plus two hours gives the 23:00 target.
        StartWait();
        Assert.StartsWith("Waiting until 23:00.", LastMessage);
        // 80 is the rest speed that the remaining tests also check for.
        Assert.Equal(80f, Multiplier);
        Run(11f);
        AssertClock(23f);
        // Once the target is reached the speed drops back to normal.
        Assert.Equal(1f, Multiplier);

        // Adding Alt to the wait keys gives the faster x1000 rest.
        Frame(LeftControl, LeftShift, LeftAlt, R);
        Assert.Equal(1000f, Multiplier);
        // A movement key ends an own wait.
        Frame(W);
        Assert.Equal("You stopped waiting.", LastMessage);
        Assert.Equal(1f, Multiplier);
    }

    [Fact]
    public void Watch_keys_skip_an_hour_set_the_watch_and_skip_to_it()
    {
        // Holding the watch shows the hint. Y skips to the watch time, so it refuses until Period
        // has moved the watch from 21:00 to 21:15.
        FirstPersonItemController.Instance.currentItem = World.Watch;
        Frame();
        Assert.Equal("Hold still to pass time.", LastMessage);
        Frame(Y);
        Assert.Equal("Set a time on the watch first.", LastMessage);
        Frame(Period);
        Assert.StartsWith("Watch set to 21:15.", LastMessage);
        Frame(Y);
        Run(0.3f);
        AssertClock(21.25f);
        // T then skips one hour from 21:15, to 22:15.
        Frame(T);
        Run(0.6f);
        AssertClock(22.25f);
    }

    [Fact]
    public void Hiding_waits_an_hour_on_the_key_or_the_pad_button()
    {
        P.isHiding = true;
        Frame();
        Assert.StartsWith("Hiding: T or RB waits an hour.", LastMessage);
        // JoystickButton5 is the hour button the settings file gives for hiding.
        Frame(JoystickButton5);
        Run(0.6f);
        AssertClock(22f);
    }

    [Fact]
    public void R_skips_the_games_own_pass_to_the_alarm()
    {
        // Sit and Go enter the game's own pass-time rest. R needs an alarm before it can skip.
        World.Sit();
        World.Go();
        Frame();
        Assert.Equal("Skip to alarm: R. One hour: T.", LastMessage);
        Frame(R);
        Assert.Equal("Set the alarm on your watch first.", LastMessage);

        P.alarm = 23f;
        // The run puts time between the two R presses, because presses close together are
        // debounced.
        Run(0.4f);
        Frame(R);
        Run(1.5f);
        AssertClock(23f);
        // Reaching the alarm ends the game's pass-time mode.
        Assert.False(P.spendingTimeMode);
    }

    [Fact]
    public void Standing_menu_opens_at_your_feet_and_escape_gets_up()
    {
        // Holding the watch still for two seconds opens a standing menu named after the watch.
        // While the menu is open, Get Up is allowed while trespassing and the unstuck teleport
        // leaves the player where they stand.
        Vector3 at = P.transform.position;
        var getUp = World.ChairPreset.actions[0].Single(a => a.interactionName == "Get Up");
        FirstPersonItemController.Instance.currentItem = World.Watch;
        Run(2f);
        Assert.Equal("Watch", InteractionController.Instance.lockedInInteraction.GetName());
        Assert.True(P.spendingTimeMode && P.setAlarmMode);
        Assert.True(getUp.availableWhileIllegal);
        World.Unstuck.UnstuckTeleportPlayer();
        Assert.Equal(at, P.transform.position);

        // Returning from the menu closes it, keeps the position, and sets Get Up's flag back.
        ActionController.Instance.Return(InteractionController.Instance.lockedInInteraction, null, P);
        Assert.Null(InteractionController.Instance.lockedInInteraction);
        Assert.Contains("stand menu: got up", Log);
        Assert.Equal(at, P.transform.position);
        Assert.False(getUp.availableWhileIllegal);
    }

    [Fact]
    public void Pass_time_menu_prompts_skip_and_read_their_keys()
    {
        // Sitting without passing time already shows Skip To Alarm in place of the game's Switch
        // Hours/Minutes prompt.
        World.Sit();
        Frame();
        Assert.Contains("Skip To Alarm", Prompts());
        Assert.DoesNotContain("Switch Hours/Minutes", Prompts());

        P.alarm = 23f;
        World.Go();
        Frame();
        var shown = InteractionController.Instance.lockedInInteraction.currentActions;
        // During the pass the skip prompt sits on the crouch key.
        Assert.Equal("Skip To Alarm", shown[InteractionKey.crouch].currentAction.interactionName);
        // The hour prompt's slot in the file does not parse: it keeps the Alarm Forward button.
        Assert.Equal("Skip One Hour", shown[InteractionKey.scrollAxisUp].currentAction.interactionName);
        // Triggering the hour action through the chair skips from 21:00 to 22:00.
        World.Chair.OnInteraction(shown[InteractionKey.scrollAxisUp].currentAction, P);
        Run(0.6f);
        AssertClock(22f);

        Assert.Equal("Skip One Hour (T)", Strings.Get("ui.interaction", "Skip One Hour"));
        // The control hint for the replaced game action is relabelled as well.
        var hint = new ControlDisplayController { actionName = "Switch Hours/Minutes" };
        hint.UpdateDisplay();
        Assert.Equal("Skip To Alarm", hint.actionName);
    }

    [Fact]
    public void Game_buttons_skip_to_the_alarm_and_an_hour()
    {
        World.Sit();
        P.alarm = 23f;
        // The game's hours/minutes button is used as skip-to-alarm.
        ActionController.Instance.HoursMinutesToggle(World.Chair, null, P);
        Run(1.5f);
        AssertClock(23f);

        // With the alarm at 03:00, the forward button skips only one hour, from 23:00 to midnight;
        // AssertClock's modulo handles the wrap.
        P.alarm = 3f;
        World.Go();
        ActionController.Instance.WatchForward(World.Chair, null, P);
        Run(0.6f);
        AssertClock(0f);
    }

    [Fact]
    public void Speed_is_raised_for_the_games_rest_and_held_for_an_own_wait_but_never_lowered()
    {
        World.Sit();
        World.Go();
        Frame();
        // The game's own rest is raised to 80.
        Assert.Equal(80f, Multiplier);
        World.Sit();

        StartWait();
        // A lower speed set during an own wait is put back to 80 on each frame, and the lowering
        // is logged only once. A higher speed is kept.
        SessionData.Instance.currentTimeMultiplier = 5f;
        Frame();
        SessionData.Instance.currentTimeMultiplier = 5f;
        Frame();
        Assert.Equal(80f, Multiplier);
        Assert.Single(Log.Split('\n'), l => l.Contains("lowered to x5"));
        SessionData.Instance.currentTimeMultiplier = 2000f;
        Frame();
        Assert.Equal(2000f, Multiplier);
    }

    [Fact]
    public void Each_event_wakes_a_rest_and_a_far_knock_or_a_call_elsewhere_does_not()
    {
        StartWait();
        // These must not wake the rest: a knock at a door farther away than the later knock at
        // x=12, and a call to some other location.
        new NewDoor { transform = { position = new Vector3(22f, 0f, 3f) } }.OnKnock(new Human());
        TelephoneController.Instance.AddActiveCall(new TelephoneController.PhoneCall { toNS = new Telephone { location = new NewGameLocation() } });
        Assert.Equal(80f, Multiplier);

        var events = new (string why, Action happen)[]
        {
            ("the phone is ringing", () => TelephoneController.Instance.AddActiveCall(
                new TelephoneController.PhoneCall { toNS = new Telephone { location = P.currentGameLocation } })),
            ("someone is knocking", () => new NewDoor { transform = { position = new Vector3(12f, 0f, 3f) } }.OnKnock(new Human())),
            ("someone is attacking you", () => P.RecieveDamage(5f, new Human())),
            ("there has been a murder", MurderController.Instance.OnVictimKilled),
            ("a body has been found", MurderController.Instance.OnVictimDiscovery),
            ("a new case has opened", () => CasePanelController.Instance.CreateNewCase(Case.CaseType.murder, Case.CaseStatus.handInNotCollected)),
        };
        // Each event gets a freshly started wait, so that a wake from one event cannot hide the
        // next.
        foreach (var (why, happen) in events)
        {
            StartWait();
            happen();
            Assert.Equal("You stopped waiting: " + why, LastMessage);
            Assert.Equal(1f, Multiplier);
        }

        // The game's pass in the standing menu: cancelled, and the menu closed.
        FirstPersonItemController.Instance.currentItem = World.Watch;
        // The standing menu opens, and Go then starts the game's pass inside it.
        Run(2f);
        World.Go();
        Frame();
        MurderController.Instance.OnVictimKilled();
        Assert.Equal("You woke up: there has been a murder", LastMessage);
        Assert.False(P.spendingTimeMode);
        Assert.Null(InteractionController.Instance.lockedInInteraction);
    }

    [Fact]
    public void Falling_warmth_or_health_wakes_but_warming_or_healing_does_not()
    {
        // Warmth is set directly, and health as a fraction of maximum health.
        var bodies = new (Action<float> set, string why)[] { (v => P.heat = v, "cold"), (v => P.currentHealth = v * P.maximumHealth, "hurt") };
        foreach (var (set, why) in bodies)
        {
            set(0.1f);
            StartWait();
            Run(0.3f);
            set(0.12f);
            Run(0.3f);
            Assert.Equal(80f, Multiplier);
            set(0.05f);
            Run(0.3f);
            Assert.Equal("You stopped waiting: you are getting " + why, LastMessage);
        }
        Assert.Contains("lowest warmth 0.05", Log);
    }

    [Fact]
    public void Quick_menu_rows_wait_and_stop_and_are_hidden_outside_a_game()
    {
        // Each menu entry holds a label function (Item2), where null hides the row, and an action
        // (Item3).
        static string[] Rows() => QuickMenuHook.Entries().Select(e => e.Item2()).Where(l => l != null).ToArray();
        Assert.Equal(new[] { "Wait one hour" }, Rows());
        P.alarm = 23f;
        // The until-alarm row appears only when an alarm is set.
        Assert.Equal(new[] { "Wait one hour", "Wait until 23:00" }, Rows());

        // Starting an hour's wait turns the last row into Stop waiting. Running it ends the wait.
        QuickMenuHook.Entries().First().Item3();
        Assert.Equal("Stop waiting", Rows().Last());
        QuickMenuHook.Entries().Last().Item3();
        Assert.Equal("You stopped waiting.", LastMessage);

        // With no player, every row is hidden.
        Player.Instance = null;
        Assert.Empty(Rows());
    }
}
