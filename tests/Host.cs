using BepInEx;
using SoDQuickRest;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The plug-in is loaded once, as the loader does, with a settings file; each test gets a new world.
public abstract class Host
{
    static readonly StringWriter log = new();
    protected static readonly string Loaded;

    static Host()
    {
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(Paths.ConfigPath, "alnotra.sod.skiptimeanywhere.cfg"),
            "[Keys]\nWatchEarlierKey = NoSuchKey\n[Controller]\nHidingHourButtonV2 = JoystickButton5\nSkipToAlarmPadButton =\n"
            + "[Display]\nTimeLeftEverySecondsV2 = 2\n[Prompts]\nHourPromptButton = nonsense\n");
        Console.SetOut(log);
        World.Load();
        new Plugin().Load();
        Loaded = log.ToString();
    }

    // A new world at 21:00, with what an earlier test left running stopped and its key presses a second old.
    protected Host()
    {
        World.Load();
        Engine.Frame(KeyCode.Escape);
        Engine.Run(1.1f);
        SessionData.Instance.decimalClock = 21f;
        log.GetStringBuilder().Clear();
    }

    protected static Player P => Player.Instance;
    protected static string Log => log.ToString();
    protected static string LastMessage => InterfaceController.Instance.messages.LastOrDefault();
    protected static float Multiplier => SessionData.Instance.currentTimeMultiplier;
    protected static void Frame(params KeyCode[] keys) => Engine.Frame(keys);
    protected static void Run(float seconds) => Engine.Run(seconds);
    protected static void StartWait() => Frame(KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.R);

    // The clock at the given hour, or a few game minutes past it (a fast frame overshoots).
    protected static void AssertClock(float hour) =>
        Assert.InRange((SessionData.Instance.decimalClock - hour + 36f) % 24f - 12f, -0.01f, 0.1f);

    protected static IEnumerable<string> Prompts() =>
        InteractionController.Instance.lockedInInteraction.currentActions.Values.Select(c => c.currentAction.interactionName);
}
