namespace Bralara.Core;

public static class RespawnSystem
{
    /// True if the symbol still counts as defeated at the current clock.
    public static bool IsStillDefeated(GameState state, string symbolId, float respawnHours)
    {
        if (!state.DefeatedSymbols.TryGetValue(symbolId, out var since)) return false;
        // A respawnHours of 2 keeps the symbol defeated for 120 in-game minutes.
        if (state.Time.TotalMinutes - since < respawnHours * 60f) return true;
        // An expired entry is removed here, so this check changes state.
        state.DefeatedSymbols.Remove(symbolId);
        return false;
    }
}
