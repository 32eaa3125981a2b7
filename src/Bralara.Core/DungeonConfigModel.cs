/*
 * Plain data classes for dungeon settings, with public fields and defaults: ten floors, an escape
 * list holding floor 5, two enemies per floor, and bands mapping a floor range to group names.
 */
using System.Collections.Generic;
namespace Bralara.Core
{
    public class DungeonConfig
    {
        public int              totalFloors   = 10;
        public List<int>        escapeFloors  = new List<int> { 5 };
        public int              enemiesPerFloor = 2;
        public List<FloorBand>  floorBands    = new List<FloorBand>();
        public int              fallenHp = 60, fallenAtk = 11, fallenDef = 3;
    }
    public class FloorBand
    {
        public int             minFloor, maxFloor;
        public List<string>    groups = new List<string>();
    }
}
