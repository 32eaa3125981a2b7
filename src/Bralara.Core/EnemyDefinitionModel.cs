/*
 * Data shapes for enemy definitions and item grants: each EnemyDef carries combat stats, food
 * values and a drop list, and each grant's count defaults to one.
 */
using System.Collections.Generic;
namespace Bralara.Core
{
    public class ItemGrant
    {
        public string id;
        public int count = 1;
    }

    public class EnemyDef
    {
        public string id, name;
        public int hp, atk, def, spd;
        public float foodAmount;
        public int   foodChance;
        public List<DropDef> drops = new List<DropDef>();
    }
}
