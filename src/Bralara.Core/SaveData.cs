/*
 * Holds the persisted game state as public fields and collections, each initialized so a new
 * instance never has null collections.
 */
using System.Collections.Generic;

namespace Bralara.Core;

public class SaveData
{
    public int playerHp;
    public int playerMaxHp;
    public int daysRemaining;
    public float minuteOfDay;
    public float totalMinutes;

    public float foodGauge;
    public int maxDepthReached;
    /// <summary>
    /// A freshly constructed instance carries 2 unless a loader overwrites it.
    /// </summary>
    public int version = 2;
    public Dictionary<string, int> items = new();            // id -> count
    public List<string> party = new();
    public Dictionary<string, string> characters = new();
    public List<string> flags = new();
    public List<string> consumedMarks = new();
    public Dictionary<string, float> defeatedSymbols = new(); // symbol id -> total minutes defeated
    public int chapter = 1;
    public Dictionary<string, int> fallenAtFloor = new();
}
