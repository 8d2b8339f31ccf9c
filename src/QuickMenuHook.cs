namespace SoDQuickRest {

    // Rows for a quick menu owned by another mod, which finds this class and calls Entries().
    // A row whose label returns null is not shown.
    public static class QuickMenuHook {

        static bool InGame =>
            SessionData.Instance != null && Player.Instance != null;

        public static System.Collections.Generic.IEnumerable<System.ValueTuple<string, System.Func<string>, System.Action>> Entries() {
            // LastClock is set before each skip so the clock before waiting is kept.
            yield return ("skiptime.hour", () => (InGame ? "Wait one hour" : null), () => { Rest.LastClock = Rest.Clock; Rest.Skip(1f, "one hour"); });
            // The label and the action each read the alarm again, so the skip uses the time at the
            // click.
            yield return ("skiptime.watch", () => (InGame && Rest.AlarmHoursAhead() > 0.01f) ? $"Wait until {Rest.Fmt(Player.Instance.alarm)}" : null, () => { Rest.LastClock = Rest.Clock; Rest.Skip(Rest.AlarmHoursAhead(), "the watch time"); });
            // This row shows only while Rest.Own is true.
            yield return ("skiptime.stop", () => Rest.Own ? "Stop waiting" : null, () => Rest.StopOwn("You stopped waiting."));
        }
    }
}
