/*
 * These tests check edge rules behind the jobs: how the alarm counts ahead, the one-day cap on
 * skips, debounced presses, and key settings that turn a key off. They also cover midnight
 * wrap-around, when pass prompts are added and removed, and when the standing menu opens and
 * closes.
 */
using SoDQuickRest;
using UnityEngine;
using Xunit;
using static UnityEngine.KeyCode;

// The rules the jobs rest on: Rest, Keeper, SkipPrompts and StandMenu.
public class RuleTests : Host
{
    [Fact]
    public void Alarm_counts_ahead_across_midnight_but_not_within_the_last_quarter_hour()
    {
        // The second quick-menu entry is the wait-until-alarm row.
        var untilRow = QuickMenuHook.Entries().ElementAt(1);
        // At 21:00 an alarm at 01:00 is four hours ahead across midnight.
        P.alarm = 1f;
        Assert.Equal("Wait until 01:00", untilRow.Item2());
        untilRow.Item3();
        Assert.Equal("Skipping to 01:00.", LastMessage);
        Run(2f);
        AssertClock(1f);
        // With the clock now at 01:00, the alarm at 0.95 is three minutes behind it. That is
        // within the last quarter hour, so the row is hidden rather than offering almost a full
        // day.
        P.alarm = 0.95f;
        Assert.Null(untilRow.Item2());
    }

    [Fact]
    public void Skips_are_capped_at_a_day_presses_are_debounced_and_a_stop_leaves_the_games_rest()
    {
        var hourRow = QuickMenuHook.Entries().First();
        // Twenty-five hour presses from 21:00 stop at the one-day cap, which lands on 21:00 the
        // next day.
        for (int i = 0; i < 25; i++) hourRow.Item3();
        Assert.Equal("Skipping to 21:00.", LastMessage);
        Frame(Escape);

        World.Sit();
        P.alarm = 23f;
        ActionController.Instance.HoursMinutesToggle(World.Chair, null, P);
        ActionController.Instance.HoursMinutesToggle(World.Chair, null, P);
        // Two presses in a row log only one.
        Assert.Single(Log.Split('\n'), l => l.Contains("Skip To Alarm pressed"));
        Frame(Escape);

        World.Go();
        Frame();
        // Stopping through the quick menu during the game's rest leaves that rest at its raised
        // speed.
        QuickMenuHook.Entries().Last().Item3();
        Assert.Equal(80f, Multiplier);
    }

    [Fact]
    public void Key_names_that_are_empty_or_unknown_turn_the_key_off()
    {
        FirstPersonItemController.Instance.currentItem = World.Watch;
        // The settings file names an unknown key for watch-earlier, so Comma does nothing.
        Frame(Comma);
        Assert.DoesNotContain(InterfaceController.Instance.messages, m => m.StartsWith("Watch set"));
        FirstPersonItemController.Instance.currentItem = null;

        World.Sit();
        P.alarm = 23f;
        World.Go();
        // The pad button for skip-to-alarm is set empty in the file, so pressing it leaves the
        // rest going.
        Frame(JoystickButton1);
        Assert.Equal(80f, Multiplier);
    }

    [Fact]
    public void An_own_wait_counts_down_across_midnight()
    {
        // One hour from 23:30 is 00:30. The wait is still running after four seconds, and ends
        // after the wrap.
        SessionData.Instance.decimalClock = 23.5f;
        StartWait();
        Run(4f);
        Assert.Equal(80f, Multiplier);
        Run(2f);
        AssertClock(0.5f);
        Assert.Equal(1f, Multiplier);
    }

    [Fact]
    public void Pass_prompts_need_both_game_prompts_come_once_and_go_with_the_pass()
    {
        // An object whose menu has only the hours/minutes prompt keeps it, because the swap needs
        // both game prompts.
        var alarmClock = new InteractablePreset();
        alarmClock.actions[0] = new() { new InteractablePreset.InteractionAction { interactionName = "Switch Hours/Minutes" } };
        Assert.Equal("Switch Hours/Minutes", alarmClock.GetActions(0).Single().interactionName);

        World.Sit();
        P.alarm = 22f;
        World.Go();
        Frame();
        // A second frame does not add the prompts again.
        Frame();
        Assert.Equal(new[] { "Cancel", "Skip To Alarm", "Skip One Hour" }, World.ChairPreset.GetActions(1).Select(a => a.interactionName));
        // Once the 22:00 alarm is reached the pass ends, and only the game's Cancel remains.
        Run(6f);
        Assert.False(P.spendingTimeMode);
        Assert.Equal(new[] { "Cancel" }, World.ChairPreset.GetActions(1).Select(a => a.interactionName));
    }

    [Fact]
    public void Standing_menu_waits_for_a_still_stretch_and_closes_with_its_interaction()
    {
        FirstPersonItemController.Instance.currentItem = World.Watch;
        Run(1f);
        // Moving restarts the still stretch. One second later there is no menu yet, and 1.7
        // seconds later one has opened.
        P.transform.position = new Vector3(3f, 0f, 3f);
        Run(1f);
        Assert.Null(InteractionController.Instance.lockedInInteraction);
        Run(0.7f);
        Assert.NotNull(InteractionController.Instance.lockedInInteraction);

        // Cancelling the pass and clearing the locked-in interaction closes the menu on the next
        // frame and resets Get Up.
        ActionController.Instance.CancelPassTime(null, null, P);
        InteractionController.Instance.SetLockedInInteractionMode(null);
        Frame();
        Assert.Contains("stand menu closed", Log);
        Assert.False(World.ChairPreset.actions[0].Single(a => a.interactionName == "Get Up").availableWhileIllegal);
    }

    [Fact]
    public void No_standing_menu_without_the_chair_preset()
    {
        // Without the chair preset no standing menu opens, and the reason is logged.
        UnityEngine.Object.Destroy(World.ChairPreset);
        FirstPersonItemController.Instance.currentItem = World.Watch;
        Run(2f);
        Assert.Null(InteractionController.Instance.lockedInInteraction);
        Assert.Contains("stand menu: no chair preset", Log);
    }
}
