/*
 * Turns defeated enemies into rewards in two steps: Roll draws percentage chances and merges
 * grants by id without touching game state, then Apply writes them into a GameState.
 */
using System;
using System.Collections.Generic;

namespace Bralara.Core;

public static class LootSystem
{
    /// Rolls drops for defeated enemies. Returns items and food gained.
    public static (List<ItemGrant> items, float food) Roll(IEnumerable<EnemyDef> defeated, Func<int, int> rng)
    {
        var granted = new List<ItemGrant>();
        float food = 0f;
        foreach (var e in defeated)
        {
            if (e == null) continue;
            // The short-circuit means enemies without food data never consume an rng call.
            if (e.foodAmount > 0 && e.foodChance > 0)
            {
                if (rng(100) < e.foodChance) food += e.foodAmount;
            }
            if (e.drops != null)
                foreach (var d in e.drops)
                {
                    if (rng(100) < d.chance)
                    {
                        // Merging by id means two successful drops of one id with counts 2 and 3
                        // yield a single grant of 5.
                        var existing = granted.Find(x => x.id == d.id);
                        if (existing != null) existing.count += d.count;
                        else granted.Add(new ItemGrant { id = d.id, count = d.count });
                    }
                }
        }
        return (granted, food);
    }

    public static void Apply(GameState state, List<ItemGrant> items, float food)
    {
        foreach (var g in items) state.AddItem(g.id, g.count);
        // The sum is clamped to between 0 and FoodMax.
        if (food > 0) state.FoodGauge = Math.Clamp(state.FoodGauge + food, 0f, GameState.FoodMax);
    }
}
