/*
 * Builds a dungeon scene from code when it starts. It adds a light and a walled corridor running
 * along z. If there is no active run or the floor is 0, it adds the hub pad. Otherwise it adds the
 * floor's stairs or deepest point, an escape pad on escape floors, enemy slots and fallen
 * companions. Each enemy slot has a string id derived from the floor and an index, and ids found
 * in run.DefeatedSpawns are skipped, so a rebuilt floor keeps its cleared slots. The player and
 * camera are built last.
 */
using Bralara.Core;
using Bralara.Field;
using Bralara.SubmissionDemo.Exploration;
using UnityEngine;

namespace Bralara.Dungeon
{
    /// <summary>
    /// ダンジョン用マネージャー。0階=ハブ(入口)、1階以降=ダンジョンフロア。
    /// 敵は決まったスロットに配置し、倒したスロットは再登場しない。
    /// </summary>
    public class DungeonFloorManager : MonoBehaviour
    {
        private const float HalfWidth = 5f;   // 通路の半幅
        private const float StartZ = -4f;
        private const float EndZ = 36f;

        private void Start()
        {
            var state = GameRoot.State;
            var run = state.DungeonRun;
            // A null DungeonRun counts as floor 0, so without a run the hub is built and
            // BuildFloor, which dereferences run, is never reached.
            int floor = run != null ? run.CurrentFloor : 0;

            BuildLight();
            BuildCorridor(floor);

            if (floor <= 0)
            {
                BuildHub(state);
            }
            else
            {
                BuildFloor(state, run, floor);
            }

            var player = BuildPlayer();
            BuildCamera(player.transform);

            // Must follow BuildPlayer, since it receives the newly created player controller.
            GameRoot.Instance.ApplyPendingSpawn(player);
        }

        private void BuildLight()
        {
            var lightGo = new GameObject("Directional Light");
            var light = lightGo.AddComponent<Light>();
            light.type = LightType.Directional;
            light.intensity = 1.1f;
            light.color = new Color(0.85f, 0.87f, 1f);
            lightGo.transform.rotation = Quaternion.Euler(55f, -35f, 0f);
        }

        /// <summary>通路(石の床と壁)。B1F以降は色味を落として寂しくする。</summary>
        private void BuildCorridor(int floor)
        {
            Color ground = floor <= 0 ? new Color(0.32f, 0.30f, 0.27f) : new Color(0.22f, 0.22f, 0.25f);
            Color wall = new Color(0.16f, 0.16f, 0.19f);

            // Length is EndZ - StartZ + 4 = 44, centred on z 16, so the floor spans z -6 to 38 and
            // the walls at z -6 and 38 sit on its ends.
            Block("Ground", new Vector3(0f, -0.5f, 16f), new Vector3(12f, 1f, EndZ - StartZ + 4f), ground);
            // Side walls are centred at x ±6, so their inner faces at x ±5.5 leave the walkable
            // half width of about HalfWidth.
            Block("Wall_L", new Vector3(-HalfWidth - 1f, 1.5f, 16f), new Vector3(1f, 3f, EndZ - StartZ + 4f), wall);
            Block("Wall_R", new Vector3(HalfWidth + 1f, 1.5f, 16f), new Vector3(1f, 3f, EndZ - StartZ + 4f), wall);
            Block("Wall_Far", new Vector3(0f, 1.5f, EndZ + 2f), new Vector3(HalfWidth * 2f + 4f, 3f, 1f), wall);
            Block("Wall_Near", new Vector3(0f, 1.5f, StartZ - 2f), new Vector3(HalfWidth * 2f + 4f, 3f, 1f), wall);
        }

        private void BuildHub(GameState state)
        {
            var pad = Pad("HubPad", new Vector3(0f, 0.1f, 8f), new Color(0.2f, 0.55f, 0.6f));
            pad.AddComponent<DungeonHubPad>();
        }

        /// <summary>ダンジョンフロア: 下り階段 + 敵スロット + 倒れた仲間の居場所 + 脱出口(脱出フロアのみ)</summary>
        private void BuildFloor(GameState state, DungeonRun run, int floor)
        {
            var cfg = GameRoot.Data.Dungeon;

            // 下り階段か、最深点か
            if (floor < cfg.totalFloors)
            {
                var stairs = Pad("Stairs", new Vector3(0f, 0.1f, 34f), new Color(0.2f, 0.25f, 0.55f));
                stairs.AddComponent<DungeonStairs>();
            }
            else
            {
                var deep = Pad("DeepestPoint", new Vector3(0f, 0.1f, 34f), new Color(0.65f, 0.55f, 0.2f));
                deep.AddComponent<DungeonDeepestPoint>();
            }

            // 脱出口
            if (DungeonSystem.IsEscapeFloor(cfg, floor))
            {
                var esc = Pad("EscapePad", new Vector3(-HalfWidth + 1f, 0.1f, 30f), new Color(0.25f, 0.5f, 0.25f));
                esc.AddComponent<DungeonEscapePad>();
            }

            // 敵スロット
            var groups = DungeonSystem.GroupsForFloor(cfg, floor);
            // The slot id uses only the floor and loop index, so the same slot gets the same id on
            // every rebuild of that floor.
            for (int i = 0; i < cfg.enemiesPerFloor; i++)
            {
                string slot = $"dgn_f{floor}_e{i}";
                if (run.DefeatedSpawns.Contains(slot))
                {
                    // This is checked before the empty-group test, so defeated slots are skipped
                    // even when groups exist.
                    continue; // 倒したスロットは再登場しない
                }
                if (groups.Count == 0)
                {
                    // With no groups for the floor, no remaining enemies are placed.
                    break;
                }
                // The integer remainder is 0 to 7 for non-negative floor and i, giving x from -4
                // to 3. For example, floor 1 and i 0 give 37 % 8 = 5, so x = 1.
                float x = (floor * 37 + i * 53) % 8 - 4f;                 // -4〜3 のばらけた配置
                // Enemies step evenly over 22 units from z 7, plus a 0 to 4 jitter. With 4 enemies
                // on floor 1, i 1 gives 7 + 5.5 + (20 % 5 = 0) = 12.5.
                float z = 7f + i * (22f / Mathf.Max(1, cfg.enemiesPerFloor)) + (floor * 13 + i * 7) % 5;
                var go = Capsule($"Enemy_{slot}", new Vector3(x, 1f, z), new Color(0.09f, 0.09f, 0.1f));
                var enemy = go.AddComponent<DungeonEnemy>();
                // Groups are picked in a cycle offset by the floor. With 3 groups, floor 1 and i 0
                // give index 1. The null last argument marks an ordinary enemy, while fallen
                // companions pass their key.
                enemy.Init(slot, groups[(floor + i) % groups.Count], null);
            }

            // 倒れた記録の仲間(このフロアに置かれていて、まだ解放されていないもの)
            int fallenIndex = 0;
            // FallenAtFloor maps each companion key to the floor where it was recorded. Only
            // entries for this floor are placed.
            foreach (var pair in state.FallenAtFloor)
            {
                if (pair.Value != floor)
                {
                    continue;
                }
                string slot = DungeonSystem.FallenSpawnPrefix + pair.Key;
                if (run.DefeatedSpawns.Contains(slot))
                {
                    continue; // 解放済み
                }
                // Each fallen companion shifts diagonally: index 0 stands at (-1.5, 1, 20), index
                // 1 at (0.5, 1, 22.5).
                var pos = new Vector3(-1.5f + fallenIndex * 2f, 1f, 20f + fallenIndex * 2.5f);
                var go = Capsule("Fallen_" + pair.Key, pos, new Color(0.62f, 0.1f, 0.1f));
                var enemy = go.AddComponent<DungeonEnemy>();
                enemy.Init(slot, DungeonSystem.FallenGroupPrefix + pair.Key, pair.Key);
                fallenIndex++;
            }
        }

        private FieldPlayerController BuildPlayer()
        {
            var player = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            player.name = "Player";
            // The primitive's collider is removed because the CharacterController added below
            // provides the collision shape.
            Object.Destroy(player.GetComponent<CapsuleCollider>());
            player.GetComponent<Renderer>().material = SolidColor(new Color(0.91f, 0.89f, 0.85f));
            // Starts at the near end of the corridor, 1.2 up, for a 2-high controller.
            player.transform.position = new Vector3(0f, 1.2f, 0f);
            var cc = player.AddComponent<CharacterController>();
            cc.height = 2f;
            cc.radius = 0.4f;
            return player.AddComponent<FieldPlayerController>();
        }

        private void BuildCamera(Transform target)
        {
            var camGo = new GameObject("Main Camera") { tag = "MainCamera" };
            camGo.AddComponent<Camera>();
            camGo.AddComponent<AudioListener>();
            camGo.AddComponent<DemoFollowCamera>().SetTarget(target);
        }

        private static Material SolidColor(Color color)
        {
            // Falls back to the Standard shader when the URP Lit shader cannot be found. Each call
            // makes a new material.
            var mat = new Material(Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard"));
            mat.color = color;
            return mat;
        }

        private static GameObject Block(string name, Vector3 pos, Vector3 scale, Color color)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = name;
            go.transform.position = pos;
            go.transform.localScale = scale;
            go.GetComponent<Renderer>().material = SolidColor(color);
            return go;
        }

        private static GameObject Pad(string name, Vector3 pos, Color color)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            go.name = name;
            go.transform.position = pos;
            // The pads are flattened cylinders, 1.6 wide and 0.1 high.
            go.transform.localScale = new Vector3(1.6f, 0.1f, 1.6f);
            go.GetComponent<Renderer>().material = SolidColor(color);
            return go;
        }

        private static GameObject Capsule(string name, Vector3 pos, Color color)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            go.name = name;
            go.transform.position = pos;
            // Sets every renderer under the object, not just the root one.
            foreach (var renderer in go.GetComponentsInChildren<Renderer>())
            {
                renderer.material = SolidColor(color);
            }
            return go;
        }
    }
}
