using HarmonyLib;

namespace SoDQuickRest {

    [HarmonyPatch]
    internal static class SkipButtonPatches {

        const string From = "Switch Hours/Minutes";
        static bool busy;

        // True while the alarm menu, the stand menu or a locked-in interaction is up.
        static bool InAlarmMenu() {
            try {
                var p = Player.Instance;
                // A missing InteractionController instance throws, which is caught and treated as
                // outside the menu.
                return p != null && (p.setAlarmMode || StandMenu.Active
                    || InteractionController.Instance.lockedInInteraction != null);
            } catch { return false; }
        }

        // Inside the alarm menu the hours/minutes toggle skips to the alarm instead.
        [HarmonyPatch(typeof(ActionController), "HoursMinutesToggle")]
        [HarmonyPrefix]
        static bool Toggle() {
            if (!Plugin.ReplaceHoursToggle.Value) return true;
            if (!InAlarmMenu()) return true;
            // A debounced press is still swallowed, so the game's toggle doesn't run instead.
            if (!Rest.Debounce()) return false;
            float ahead = Rest.AlarmHoursAhead();
            Plugin.L.LogInfo($"[REST] Skip To Alarm pressed, {ahead:0.00} h ahead");
            if (ahead <= 0.01f) Rest.Note("Set the alarm on your watch first.");
            else Rest.Skip(ahead, "the alarm");
            return false;
        }

        [HarmonyPatch(typeof(ActionController), "WatchForward")]
        [HarmonyPrefix]
        static bool Forward() {
            bool pass = false;
            // Setting the alarm also uses spendingTimeMode, so setAlarmMode is excluded there to
            // let Forward move the alarm.
            try { pass = Player.Instance.spendingTimeMode && !Player.Instance.setAlarmMode; } catch { }
            if (!pass) return true;
            // Guarded, so a quick second press does not add a second hour.
            if (Rest.Debounce()) Rest.Skip(1f, "one hour");
            return false;
        }

        // Only the displayed name is changed. The busy flag stops the rewrite from
        // triggering itself through SetControlText.
        static void Relabel(ControlDisplayController c) {
            if (busy || !Plugin.ReplaceHoursToggle.Value || c == null) return;
            try {
                string n = c.actionName;
                // Contains plus Replace keeps any text around the old name, such as a key hint.
                if (n == null || !n.Contains(From)) return;
                busy = true;
                c.SetControlText(c.key, n.Replace(From, SkipPrompts.Alarm), false);
            } catch {
            } finally {
                // finally clears the flag even when SetControlText throws, so relabeling isn't
                // stuck off.
                busy = false;
            }
        }

        [HarmonyPatch(typeof(ControlDisplayController), "UpdateDisplay")]
        [HarmonyPostfix]
        static void Display(ControlDisplayController __instance) { Relabel(__instance); }

        [HarmonyPatch(typeof(ControlDisplayController), "SetControlText")]
        [HarmonyPostfix]
        static void Text(ControlDisplayController __instance) { Relabel(__instance); }
    }
}
