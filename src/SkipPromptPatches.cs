using HarmonyLib;

namespace SoDQuickRest {

    [HarmonyPatch]
    internal static class SkipPromptPatches {

        // Renames the hours/minutes prompt in the actions an interactable currently offers.
        [HarmonyPatch(typeof(Interactable), "UpdateCurrentActions")]
        [HarmonyPostfix]
        static void Current(Interactable __instance) {
            // Exceptions are swallowed so a failed swap can't break the game's own action update.
            try { SkipPrompts.Swap(__instance.currentActions); } catch { }
        }

        // Adjusts the action list a preset hands out.
        [HarmonyPatch(typeof(InteractablePreset), "GetActions")]
        [HarmonyPostfix]
        static void Actions(Il2CppSystem.Collections.Generic.List<InteractablePreset.InteractionAction> __result) {
            // __result is the list the preset returns, so these changes reach whoever called
            // GetActions.
            try { SkipPrompts.AddTo(__result); } catch { }
        }

        // The added prompts are told apart by name and handled here instead of by the game.
        [HarmonyPatch(typeof(Interactable), "OnInteraction", new System.Type[] {
            typeof(InteractablePreset.InteractionAction),
            typeof(Actor),
            typeof(bool),
            typeof(float)
        })]
        [HarmonyPrefix]
        static bool Pressed(InteractablePreset.InteractionAction action) {
            string nm = action?.interactionName;
            if (nm == SkipPrompts.Hour || nm == SkipPrompts.Alarm) {
                // Both prompts share one debounce, and a press it rejects is still kept from the
                // game.
                if (!Rest.Debounce()) return false;
            }
            if (nm == SkipPrompts.Hour) {
                Rest.Skip(1f, "one hour");
                return false;
            }
            if (nm == SkipPrompts.Alarm) {
                // Measured again here, at the moment of the press.
                float ahead = Rest.AlarmHoursAhead();
                Plugin.L.LogInfo($"[REST] Skip To Alarm prompt pressed, alarm {ahead:0.00} h ahead");
                // An alarm 0.01 hours or less ahead, about 36 seconds, counts as not set.
                if (ahead <= 0.01f) Rest.Note("Set the alarm on your watch first.");
                else Rest.Skip(ahead, "the alarm");
                return false;
            }
            // Any other prompt goes through to the game unchanged.
            return true;
        }
    }
}
