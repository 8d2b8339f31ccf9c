/*
 * Replaces the game's hours/minutes toggle prompt with a Skip To Alarm prompt and, while the
 * player passes time, appends skip prompts built from copies of the game's own prompts. Swap edits
 * an interactable's current action table, and AddTo edits a preset's action list. AddTo also
 * records the toggle and forward prompts as sources. AddRunning can only append a resting prompt
 * after AddTo has seen its source in some list. Every built prompt is created once with ??= and
 * that same object is reused afterwards.
 */
namespace SoDQuickRest {

    internal static class SkipPrompts {

        internal const string Hour = "Skip One Hour";
        internal const string Alarm = "Skip To Alarm";

        /// <summary>
        /// One shared replacement, built from whichever toggle Swap or AddTo meets first; later
        /// toggles with other keys do not change it.
        /// </summary>
        static InteractablePreset.InteractionAction alarm;
        static bool swapLogged;

        // The game's own pass-time prompts, kept as sources for the prompts added while resting.
        internal static InteractablePreset.InteractionAction toggleSrc;
        internal static InteractablePreset.InteractionAction forwardSrc;

        internal static void Swap(Il2CppSystem.Collections.Generic.Dictionary<InteractablePreset.InteractionKey, Interactable.InteractableCurrentAction> table) {
            if (table == null || !Plugin.ReplaceHoursToggle.Value) return;
            var e = table.GetEnumerator();
            while (e.MoveNext()) {
                var kv = e.Current;
                var action = kv.Value?.currentAction;
                // A null entry or name compares unequal here, so it is skipped.
                if (action?.interactionName != "Switch Hours/Minutes") continue;

                alarm ??= Copy(action, Alarm, action.useDefaultKeySetting, action.keyOverride);
                kv.Value.currentAction = alarm;
                if (!swapLogged) {
                    swapLogged = true;
                    Plugin.L.LogInfo($"[REST] prompt on {kv.Key} is now {Alarm}");
                }
            }
        }

        internal static void AddTo(Il2CppSystem.Collections.Generic.List<InteractablePreset.InteractionAction> acts) {
            if (acts == null || !Plugin.ReplaceHoursToggle.Value) return;

            // Runs before the duplicate check below, so resting prompts are added or removed even
            // when this list was already processed.
            AddRunning(acts);

            bool hasForward = false;
            int toggleAt = -1;
            for (int i = 0; i < acts.Count; i++) {
                string nm = acts[i]?.interactionName;
                // An Alarm-named prompt anywhere ends the call, including one AddRunning has just
                // appended at the end, so the toggle is then left unreplaced.
                if (nm == Alarm) return;
                if (nm == "Alarm Forward") {
                    hasForward = true;
                    forwardSrc ??= acts[i];
                }
                if (nm == "Switch Hours/Minutes") {
                    toggleAt = i;
                    toggleSrc ??= acts[i];
                }
            }
            // Both prompts must be present, so a list with the toggle but no Alarm Forward is left
            // as it is.
            if (!hasForward || toggleAt < 0) return;

            var src = acts[toggleAt];

            alarm ??= Copy(src, Alarm, src.useDefaultKeySetting, src.keyOverride);
            // Replaced in place, so the prompt keeps the toggle's position in the list.
            acts[toggleAt] = alarm;
            if (!logged) {
                logged = true;
                Plugin.L.LogInfo("[REST] Skip To Alarm replaces Switch Hours/Minutes in the pass-time menu");
            }
        }

        static bool logged;
        static InteractablePreset.InteractionAction runAlarm;
        static InteractablePreset.InteractionAction runHour;

        // Adds the skip prompts at the end of the list while the player is passing time,
        // and takes them out again once they are not.
        static void AddRunning(Il2CppSystem.Collections.Generic.List<InteractablePreset.InteractionAction> acts) {
            bool resting = false;
            try { resting = Player.Instance != null && Player.Instance.spendingTimeMode && !Player.Instance.setAlarmMode; } catch { }

            // Gone again once you are no longer waiting.
            if (!resting) {
                // Walks backwards so RemoveAt does not shift entries not yet visited. Matches by
                // native pointer rather than name, so only the objects this class appended are
                // removed.
                for (int i = acts.Count - 1; i >= 0; i--) {
                    var a = acts[i];
                    if (a == null) continue;
                    if ((runAlarm != null && a.Pointer == runAlarm.Pointer)
                        || (runHour != null && a.Pointer == runHour.Pointer))
                        acts.RemoveAt(i);
                }
                return;
            }

            // Already in the list: leave it.
            InteractablePreset.InteractionAction cancel = null, getUp = null;
            for (int i = 0; i < acts.Count; i++) {
                string nm = acts[i]?.interactionName;
                // Either added name already present means this list was handled while resting.
                if (nm == Alarm || nm == Hour) return;
                if (nm == "Cancel") cancel = acts[i];
                if (nm == "Get Up" && getUp == null) getUp = acts[i];
            }
            // The last Cancel in the list wins, and the first Get Up is used only when there is no
            // Cancel.
            cancel ??= getUp;
            if (cancel == null) return;

            // Each prompt may get its own key from the config.
            if (toggleSrc != null) {
                // The config slot is read only when runAlarm is first built, so later config
                // changes do not reach it.
                runAlarm ??= Slot(Mixed(cancel, toggleSrc, Alarm), Plugin.PromptAlarmSlot.Value);
                acts.Add(runAlarm);
            }
            if (forwardSrc != null) {
                runHour ??= Slot(Mixed(cancel, forwardSrc, Hour), Plugin.PromptHourSlot.Value);
                acts.Add(runHour);
            }
            if (!runLogged) {
                runLogged = true;
                Plugin.L.LogInfo($"[REST] prompts added while resting (alarm source {toggleSrc != null}, hour source {forwardSrc != null})");
            }
        }
        static bool runLogged;

        /// <summary>
        /// The slot is trimmed and parsed case-insensitively. A blank slot, an unparsable one, or
        /// one that parses to the zero key leaves the copied key settings untouched.
        /// </summary>
        static InteractablePreset.InteractionAction Slot(InteractablePreset.InteractionAction a, string slot) {
            if (!string.IsNullOrWhiteSpace(slot) && System.Enum.TryParse(slot.Trim(), true,
                out InteractablePreset.InteractionKey key) && key != 0) {
                // Only a slot that parses gives up the default button. A bad one keeps it.
                a.useDefaultKeySetting = false;
                a.keyOverride = key;
            }
            Plugin.L.LogInfo($"[REST] prompt '{a.interactionName}' on {(a.useDefaultKeySetting ? "its default button" : a.keyOverride.ToString())}");
            return a;
        }

        // A copy of the shown prompt, with the key and action of the one that does the work.
        static InteractablePreset.InteractionAction Mixed(InteractablePreset.InteractionAction shown,
                                                          InteractablePreset.InteractionAction does, string name) {
            var a = Copy(shown, name, does.useDefaultKeySetting, does.keyOverride);
            // Copy already took the action from the shown prompt, so it is overwritten here. The
            // shown prompt still supplies onlyActiveIf, availableWhileLockedIn and specialCase.
            a.action = does.action;
            return a;
        }

        static InteractablePreset.InteractionAction Copy(InteractablePreset.InteractionAction src,
                                                         string name, bool useDefault, InteractablePreset.InteractionKey key) {
            // Switch states start as a new empty list instead of being copied, and both
            // illegal-situation flags are forced true whatever the source says.
            return new InteractablePreset.InteractionAction {
                interactionName = name,
                action = src.action,
                useDefaultKeySetting = useDefault,
                keyOverride = key,
                onlyActiveIf = src.onlyActiveIf,
                effectSwitchStates = new Il2CppSystem.Collections.Generic.List<InteractablePreset.SwitchState>(),
                availableWhileLockedIn = src.availableWhileLockedIn,
                availableWhileIllegal = true,
                availableWhileWitnessesToIllegal = true,
                specialCase = src.specialCase,
            };
        }
    }
}
