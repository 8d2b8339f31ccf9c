// Does the loader's and the game's part: loads the stand-in world and the plug-in as the loader does,
// then runs what the player or the game does, one command a line from standard input.
using System.Globalization;
using SoDQuickRest;
using UnityEngine;

// The world goes first because Run and the frame loop read the singletons and Player.Instance that
// World.Load sets.
World.Load();
new Plugin().Load();

string line;
// Each input line is one command, and reading stops at the end of input, when ReadLine gives null.
while ((line = Console.ReadLine()) != null)
{
    // The split makes at most two parts: the command, and the rest of the line as one argument
    // that may hold spaces. For example, "prompt Get Up" gives "prompt" and "Get Up", and a blank
    // line gives no parts and is skipped.
    var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    try
    {
        // Run returns false only when no case matches the command.
        if (!Run(words[0], words.Length > 1 ? words[1].Trim() : "")) Console.WriteLine($"Unknown command: {line}");
    }
    catch (Exception e) when (e is FormatException or ArgumentException or OverflowException)
    {
        Console.WriteLine($"Bad value: {line}");
    }
}

static bool Run(string command, string arg)
{
    Player p = Player.Instance;
    Interactable locked = InteractionController.Instance.lockedInInteraction;
    // The invariant culture makes "0.5" parse the same on every machine, and text that is not a
    // number throws FormatException, which the loop reports.
    float Number() => float.Parse(arg, CultureInfo.InvariantCulture);
    // "on" gives true and "off" gives false; anything else throws FormatException, so a typo never
    // sets false silently.
    bool On() => arg == "on" || (arg == "off" ? false : throw new FormatException());
    switch (command)
    {
        // The keys are joined with '+' and held together for one frame, so "press
        // LeftControl+Period" gives one frame with both keys down. A name that is not a KeyCode,
        // or an empty argument, makes Enum.Parse throw ArgumentException.
        case "press": Engine.Frame(arg.Split('+').Select(Enum.Parse<KeyCode>).ToArray()); break;
        case "watch": FirstPersonItemController.Instance.currentItem = On() ? World.Watch : null; break;
        case "hide": p.isHiding = On(); break;
        case "trespass": p.isTrespassing = On(); break;
        case "sit": World.Sit(); break;
        case "go": World.Go(); break;
        // The "hh:mm" text becomes decimal hours, so "06:30" gives 6.5.
        case "alarm": p.alarm = (float)TimeSpan.ParseExact(arg, @"hh\:mm", CultureInfo.InvariantCulture).TotalHours; break;
        case "prompt":
            // The prompt is found by its shown name among the current actions of what you are
            // locked into. When nothing is locked, the null-conditional gives null, so the command
            // prints "No prompt".
            var action = locked?.currentActions.Values.Select(c => c.currentAction).FirstOrDefault(a => a.interactionName == arg);
            if (action == null) Console.WriteLine($"No prompt {arg}");
            else locked.OnInteraction(action, p);
            break;
        // When nothing is locked in, both the interactable and its node are passed as null.
        case "toggle": ActionController.Instance.HoursMinutesToggle(locked, locked?.node, p); break;
        case "forward": ActionController.Instance.WatchForward(locked, locked?.node, p); break;
        case "escape": ActionController.Instance.Return(locked, locked?.node, p); break;
        case "stuck": World.Unstuck.UnstuckTeleportPlayer(); break;
        case "label": Console.WriteLine(Strings.Get("ui.interaction", arg)); break;
        case "hint":
            // A throwaway control display is set up as the alternative-key prompt, and after
            // UpdateDisplay it prints whatever name the display then holds.
            var hint = new ControlDisplayController { actionName = "Switch Hours/Minutes", key = InteractablePreset.InteractionKey.alternative };
            hint.UpdateDisplay();
            Console.WriteLine($"Hint: {hint.actionName}");
            // Destroying the display removes it from the live objects, so later frames do not call
            // its Update or OnGUI.
            UnityEngine.Object.Destroy(hint);
            break;
        case "phone":
            TelephoneController.Instance.AddActiveCall(new TelephoneController.PhoneCall { toNS = new Telephone { location = p.currentGameLocation } });
            break;
        case "knock":
            var door = new NewDoor();
            // The door stands the argument's distance along x from the player, so "knock 3" with
            // the player at (2, 0, 3) puts it at (5, 0, 3).
            door.transform.position = new Vector3(p.transform.position.x + Number(), p.transform.position.y, p.transform.position.z);
            door.OnKnock(new Human { name = "Citizen" });
            UnityEngine.Object.Destroy(door);
            break;
        case "hit": p.RecieveDamage(Number(), new Human { name = "Citizen" }); break;
        case "murder": MurderController.Instance.OnVictimKilled(); break;
        case "body": MurderController.Instance.OnVictimDiscovery(); break;
        case "case": CasePanelController.Instance.CreateNewCase(Case.CaseType.murder, Case.CaseStatus.handInNotCollected); break;
        case "spotted": p.witnessesToIllegalActivity.Add(new Human { name = "Citizen" }); break;
        case "chase": p.persuedBy.Add(new Human { name = "Citizen" }); break;
        case "enter": p.currentRoom.currentOccupants.Add(new Human { name = "Citizen" }); break;
        case "cold": p.heat = Number(); break;
        // The argument is a fraction of maximum health, so "hurt 0.25" with a maximum of 100 gives
        // 25.
        case "hurt": p.currentHealth = Number() * p.maximumHealth; break;
        case "rows":
            foreach (var (id, label, _) in QuickMenuHook.Entries())
                if (label() is string text) Console.WriteLine($"{id}: {text}");
            break;
        case "row":
            // When no id matches, FirstOrDefault gives the default tuple, whose Item3 is null, and
            // the command prints "No row".
            var row = QuickMenuHook.Entries().FirstOrDefault(e => e.Item1 == arg);
            if (row.Item3 == null) Console.WriteLine($"No row {arg}");
            else row.Item3();
            break;
        // The argument is real seconds at 30 frames a second, so "wait 2" runs 60 frames.
        case "wait": Engine.Run(Number()); break;
        case "status":
            var s = SessionData.Instance;
            Console.WriteLine($"Clock {Hm(s.decimalClock)}, speed {s.currentTimeSpeed} x{s.currentTimeMultiplier:0}, alarm {Hm(p.alarm)}, "
                + $"spendingTimeMode {p.spendingTimeMode}, setAlarmMode {p.setAlarmMode}, at {p.transform.position}, "
                + $"locked into {(locked == null ? "nothing" : locked.GetName())}, on-screen clock '{string.Join(" ", GUI.Labels)}'");
            break;
        default: return false;
    }
    return true;
}

// Decimal hours become "hh:mm", so 21.5 gives "21:30".
static string Hm(float hours) => TimeSpan.FromHours(hours).ToString(@"hh\:mm");
