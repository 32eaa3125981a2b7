/*
 * Plain data classes that Newtonsoft.Json fills from the JSON content files for events,
 * characters, drops, items and economy tuning. The field names match the JSON keys. List fields
 * have initializers, so an event read without those keys still gets empty script, flag and item
 * lists.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Bralara.Core
{
    public class EventDef
    {
        public string id;
        public string characterId;
        public string location;
        public List<ScriptLine> script = new List<ScriptLine>();
        public EventConditions conditions = new EventConditions();
        public EventEffects effects = new EventEffects();
    }

    public class ScriptLine
    {
        public string speaker;
        public string text;
    }

    public class EventConditions
    {
        /// <summary>
        /// Both bounds are compared with TimeSystem.DaysRemaining, not with the day number. A null
        /// bound leaves that side open, and both bounds are inclusive.
        /// </summary>
        public DayRange dayRange;
        /// <summary>"day" | "night" | {"from":"24:00","to":"01:59"}。</summary>
        public JToken timeOfDay;
        /// <summary>
        /// A percentage. EventEngine.Check passes the event when rng(100) is below this value.
        /// Null, or any value of 100 or more, skips the roll.
        /// </summary>
        public int? probability;
        public List<string> requiredFlags = new List<string>();
        /// <summary>{"min":1,"present":["maria","ralph"]} など同行条件(拡張用)。</summary>
        public JObject party;
        public List<string> requiredItems;
        /// <summary>指定フラグが立った「今日」にのみ発火する(拡張用)。</summary>
        public string sameDayAsFlag;
        /// <summary>"0:00-4:59" など発動禁止時間帯(拡張用)。</summary>
        public JToken forbiddenTime;
    }

    public class EventEffects
    {
        public string recruit;
        public string hakobito;
        public string battle;
        /// <summary>報酬アイテム。</summary>
        public List<ItemGrant> items = new List<ItemGrant>();
        /// <summary>
        /// Added to the food gauge by EventEngine.Apply and clamped to 0–5. A negative value takes
        /// food away.
        /// </summary>
        public float food;
        /// <summary>
        /// EventEngine.Apply does not advance the clock by this amount.
        /// </summary>
        public int timeCost;
        public List<string> setFlags = new List<string>();
        /// <summary>選択肢(levelUp / shop / magicShop / return / cancel、拡張用)。</summary>
        public JToken choices;
    }

    public class DayRange
    {
        public int? min;
        public int? max;
    }

    public class CharacterDef
    {
        public string id;
        public string name;
        public bool isAdult;
        public Deadline deadline;
        public string hakobitoEventId;
        /// <summary>
        /// Only the exact string "NotAppeared" is treated specially by
        /// DataStore.InitializeCharacters. Any other value starts the character as Appeared.
        /// </summary>
        public string initialStatus = "Appeared";
    }

    public class Deadline
    {
        public int day;
        /// <summary>
        /// Turned into a minute of the day by TimeSystem.ParseHhmm, and checked together with day
        /// by TimeSystem.IsPastDeadline.
        /// </summary>
        public string time;
    }

    /// <summary>敵ドロップ定義。</summary>
    public class DropDef
    {
        public string id;
        public int count = 1;
        public int chance = 100;
    }

    public class ItemDef
    {
        public string id;
        public string name;
        public int heal;
    }

    public class EconomyConfig
    {
        /// <summary>
        /// The number of hours it takes a hero with no companions to lose half a notch (0.5) of
        /// food.
        /// </summary>
        public float foodHalfNotchHours = 12f;
        /// <summary>
        /// Each party member after the hero raises the decay rate by this fraction. With three
        /// members the rate is 1.5 times the base.
        /// </summary>
        public float foodCoefficientPerMember = 0.25f;
        public int initialDays = 10;
        public int clearRescueCount = 4;
        public float enemyRespawnHours = 12f;
    }
}
