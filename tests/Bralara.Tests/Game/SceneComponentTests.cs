using System.Linq;
using Bralara.Dungeon;
using Bralara.Field;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace Bralara.Tests.Game
{
    /// <summary>
    /// The components only scene files place (not written): each placed on the stand-in as a scene
    /// would place it, serialized fields set as the loader sets them.
    /// </summary>
    public class SceneComponentTests
    {
        /// <summary>
        /// The 1x1 sprite has a centred pivot and one pixel per unit; it only needs its own
        /// identity, since the icon checks compare by reference with Assert.Same.
        /// </summary>
        static Sprite Blank() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 1f);

        [Fact]
        public void GameTimeManager_ShowsClockAndDays_SwapsTheIcon_SignalsDawnAndNightOnce()
        {
            using var s = Play.Session();
            s.Player.Start("ParaisoTownScene");
            var time = new GameObject("Time").AddComponent<TextMeshProUGUI>();
            var days = new GameObject("Days").AddComponent<TextMeshProUGUI>();
            var icon = new GameObject("Icon").AddComponent<Image>();
            Sprite day = Blank(), night = Blank();
            var clock = Play.Place<GameTimeManager>(new GameObject("Clock"), ("_timeText", time), ("_daysText", days),
                ("_dayNightIcon", icon), ("_daytimeSprite", day), ("_nightSprite", night),
                ("onDawnBegin", new UnityEvent()), ("onNightBegin", new UnityEvent()));
            // These counters record every time the two events fire, so a signal raised on every
            // frame instead of once would show up as a count above one.
            int dawns = 0, nights = 0;
            clock.onDawnBegin.AddListener(() => dawns++);
            clock.onNightBegin.AddListener(() => nights++);

            s.Player.Wait(0.1f);
            // One short frame is enough for the clock to fill both texts and pick the night
            // sprite, with 18:00 and ten days left.
            Assert.Equal(("18:00", "残り10日"), (time.text, days.text));
            Assert.Same(night, icon.sprite);
            // The HUD leaves the date to the clock.
            Assert.DoesNotContain("残り 10 日", s.Player.Screen());

            // Going from 18:00 to 06:00 is twelve game hours in about 120 seconds, so about one
            // game hour every ten seconds; the extra second makes sure dawn has passed.
            s.Player.Wait(121f);   // past 06:00
            // Only the "06:0" prefix is compared, because the minutes shown depend on how far past
            // dawn the frames ran. The day count drops by one at dawn.
            Assert.Equal(("06:0", "残り9日"), (time.text.Substring(0, 4), days.text));
            Assert.Same(day, icon.sprite);
            Assert.Equal((1, 0), (dawns, nights));
            s.Player.Wait(120f);   // past 18:00
            Assert.Same(night, icon.sprite);
            Assert.Equal((1, 1), (dawns, nights));
        }

        [Fact]
        public void Overworld_BuildsATilePerCell_AndThePlayerStepsOnlyOntoGround()
        {
            using var s = new PlayerSession();
            var data = ScriptableObject.CreateInstance<OverworldMapData>();
            data.width = 3;
            data.height = 2;
            // Tiles are read row by row, so index = y * width + x: (2,0) is Ocean, (0,1) is
            // Building and (1,1) is Ground, as the colour checks below confirm.
            data.tiles = new[] { TileType.Ground, TileType.Ground, TileType.Ocean, TileType.Building, TileType.Ground, TileType.Ground };
            data.startX = 0;
            data.startY = 0;
            var map = Play.Place<OverworldMap>(new GameObject("Map"), ("mapData", data), ("tileSize", 2f));
            var player = Play.Place<OverworldPlayerController>(new GameObject("Hero"), ("overworldMap", map));

            s.Player.Wait(0.1f);
            Assert.Equal(6, map.transform.childCount);
            Color Tile(string name) => map.transform.Find(name).GetComponent<SpriteRenderer>().color;
            Assert.Equal(new Color(0.95f, 0.95f, 0.95f).ToString(), Tile("Tile_1_1").ToString());
            Assert.Equal(new Color(0.53f, 0.81f, 0.98f).ToString(), Tile("Tile_2_0").ToString());
            Assert.Equal(new Color(0.65f, 0.65f, 0.65f).ToString(), Tile("Tile_0_1").ToString());
            // A tile's position is its cell times tileSize, so cell (2,1) with size 2 sits at (4,
            // 2).
            Assert.Equal("(4.00, 2.00, 0.00)", map.transform.Find("Tile_2_1").localPosition.ToString());
            Assert.Equal("(0.00, 0.00, -0.10)", s.Where("Hero"));

            // Trace from (0,0): w tries (0,1), a Building, and stays; d reaches (1,0); d tries
            // (2,0), Ocean, and stays; w reaches (1,1); d reaches (2,1); the last d would leave
            // the map and stays.
            foreach (var (key, at) in new[] { ("w", "(0.00, 0.00, -0.10)"), ("d", "(2.00, 0.00, -0.10)"), ("d", "(2.00, 0.00, -0.10)"),
                                              ("w", "(2.00, 2.00, -0.10)"), ("d", "(4.00, 2.00, -0.10)"), ("d", "(4.00, 2.00, -0.10)") })
            {
                s.Player.Press(key);
                s.Player.Wait(0.1f);
                Assert.Equal(at, s.Where("Hero"));
            }
        }

        [Fact]
        public void MarkGlow_PulsesAroundTheSceneScale()
        {
            using var s = new PlayerSession();
            var go = new GameObject("Mark");
            go.transform.localScale = new Vector3(2f, 2f, 2f);
            Play.Place<MarkGlow>(go, ("speed", 3f), ("amplitude", 0.5f));

            s.Player.Wait(0.5f);
            // The scale stays centred on the scale set before Place: at t ≈ 0.5, sin(1.5) ≈ 0.997,
            // which gives about 2 × 1.4985 ≈ 3.0.
            Assert.Equal(2f * (1f + Mathf.Sin(Time.time * 3f) * 0.5f), go.transform.localScale.x, 4);
            Assert.True(go.transform.localScale.x > 2.9f);
        }

        [Fact]
        public void TownArea_Initialize_FramesThePlotAndScattersFlatsWithoutColliders()
        {
            using var s = new PlayerSession();
            var area = new GameObject("Area").AddComponent<TownArea>();
            area.Initialize(10f, 20f, 8f, 6f);
            s.Player.Wait(0.1f);

            Assert.Equal("TownArea_10_20", area.name);
            var blocker = area.transform.Find("ZoneBlocker");
            // The blocker covers the 8 by 6 plot, and its centre is raised half of its height of
            // 5.
            Assert.Equal("(10.00, 2.50, 20.00)", blocker.position.ToString());
            Assert.Equal("(8.00, 5.00, 6.00)", blocker.GetComponent<BoxCollider>().size.ToString());
            var parts = area.transform.Cast<Transform>().ToList();
            var frame = parts.Where(t => t.name == "FrameSide").ToList();
            Assert.Equal(4, frame.Count);
            // One frame side sits on the far z edge: 20 + 6/2 = 23.
            Assert.Contains("(10.00, 23.00)", frame.Select(t => new Vector2(t.position.x, t.position.z).ToString()));
            var flats = parts.Where(t => t.name == "TownFlat").ToList();
            Assert.InRange(flats.Count, 4, 6);
            Assert.All(frame.Concat(flats), t => Assert.Null(t.GetComponent<Collider>()));
            // Each flat must fit inside the half-width and half-depth, less half of its own size
            // and a margin of 0.8; the 1e-4 allows for float rounding.
            Assert.All(flats, t => Assert.True(System.Math.Abs(t.position.x - 10f) <= 4f - t.localScale.x / 2f - 0.8f + 1e-4f
                                               && System.Math.Abs(t.position.z - 20f) <= 3f - t.localScale.z / 2f - 0.8f + 1e-4f));
        }

        [Fact]
        public void BuildingArea_Initialize_PutsOneBuildingOnEachCellOfAboutFive()
        {
            using var s = new PlayerSession();
            var area = new GameObject("Area").AddComponent<BuildingArea>();
            // No frame is run, so Initialize builds its children at once. A width of 11.2 is split
            // into two cells of 5.6, so the centres lie at ±2.8.
            area.Initialize(0f, 0f, 11.2f, 5f);

            Assert.Equal("BuildingArea_0_0", area.name);
            Assert.Equal("(11.20, 5.00, 5.00)", area.transform.Find("ZoneBlocker").GetComponent<BoxCollider>().size.ToString());
            var buildings = area.transform.Cast<Transform>().Where(t => t.name == "Building").ToList();
            Assert.Equal(new[] { "(-2.80, 0.00)", "(2.80, 0.00)" }, buildings.Select(b => new Vector2(b.position.x, b.position.z).ToString()));
            Assert.All(buildings, b =>
            {
                Assert.Equal(b.localScale.y / 2f, b.position.y, 4);   // standing on y = 0
                Assert.InRange(b.localScale.y, 2f, 4f);
                // Each footprint is 1.2 smaller than its cell on both axes: 5.6 becomes 4.4 and 5
                // becomes 3.8.
                Assert.Equal("(4.40, 3.80)", new Vector2(b.localScale.x, b.localScale.z).ToString());
            });
        }
    }
}
