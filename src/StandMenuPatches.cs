using HarmonyLib;
using UnityEngine;

namespace SoDQuickRest {

    // Keeps the player standing by the seat and keeps it called Watch.
    [HarmonyPatch]
    internal static class StandMenuPatches {

        // While the stand menu is up over the seat, the seat is named Watch.
        [HarmonyPatch(typeof(Interactable), "GetName")]
        [HarmonyPostfix]
        static void Name(Interactable __instance, ref string __result) {
            // The seat is compared by Pointer, so any managed wrapper over the same native object
            // counts as the seat.
            Interactable seat = StandMenu.Spot;
            if (seat == null) return;
            try {
                // A failed Pointer read leaves the game's own name in place.
                if (__instance.Pointer == seat.Pointer) __result = "Watch";
            } catch {
            }
        }

        // Moving the player onto the seat is skipped, so the player stays where they are.
        [HarmonyPatch(typeof(Player), "TransformPlayerController")]
        [HarmonyPrefix]
        static bool NoSeatMove(Interactable newInteractable) {
            Interactable seat = StandMenu.Spot;
            // With no stand menu seat, every transform runs as normal.
            if (seat == null || newInteractable == null) return true;
            try {
                // A failed compare lets the game move the player, so the move is only ever skipped
                // for the seat itself.
                if (newInteractable.Pointer != seat.Pointer) return true;
            } catch {
                return true;
            }
            Plugin.L.LogInfo("[REST] standing rest: seat transition skipped, you stay where you are");
            return false;
        }
        [HarmonyPatch(typeof(Player), "ReturnFromTransform")]
        [HarmonyPrefix]
        static bool NoReturnMove() {
            // The return stays blocked after the menu closes, until HoldUntil passes on the
            // unscaled clock, so time skips don't shorten it.
            if (!StandMenu.Active && Time.unscaledTime >= StandMenu.HoldUntil) return true;
            Plugin.L.LogInfo("[REST] standing rest: return from seat skipped");
            return false;
        }

        // --- keeping him standing where you left him ----------------------------------------

        static bool Holding() {
            // InGuard and the HoldUntil window keep holding going a little past the menu, so the
            // unstuck check can't fire right after it closes.
            return StandMenu.Active || StandMenu.InGuard || Time.unscaledTime < StandMenu.HoldUntil;
        }

        // While holding, the time spent trying to move is cleared every frame so the
        // unstuck countdown never runs out.
        [HarmonyPatch(typeof(PlayerUnstuck), "Update")]
        [HarmonyPrefix]
        static void NotStuck(PlayerUnstuck __instance) {
            if (!Holding()) return;
            try {
                __instance.currentAttemptedSecondsOfMovement = 0f;
            } catch {
            }
        }

        // The unstuck teleport itself is blocked while holding.
        [HarmonyPatch(typeof(PlayerUnstuck), "UnstuckTeleportPlayer")]
        [HarmonyPrefix]
        static bool NoUnstuck() {
            if (!Holding()) return true;
            Plugin.L.LogInfo("[REST] blocked the game's unstuck teleport");
            return false;
        }

        // Escape closes the stand menu instead of returning from the seat.
        [HarmonyPatch(typeof(ActionController), "Return")]
        [HarmonyPrefix]
        static bool Return() {
            if (!StandMenu.Active) return true;
            // Returning false keeps the game from also leaving the seat on the same press.
            StandMenu.Close();
            return false;
        }
    }
}
