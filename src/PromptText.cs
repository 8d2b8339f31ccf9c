using HarmonyLib;

namespace SoDQuickRest {

    // Adds the key to the two skip prompt labels.
    [HarmonyPatch(typeof(Strings), "Get")]
    static class PromptText {
        static void Postfix(string key, ref string __result) {
            // The R here is fixed text; only the hour prompt reads its key from the config.
            if (key == SkipPrompts.Alarm) { __result = key + " (R)"; return; }
            if (key == SkipPrompts.Hour) { __result = key + $" ({Plugin.WatchKey.Value})"; return; }
        }
    }
}
