/*
 * Keeps the demo's scene flow in static state. StartSection and ReturnToMenu load a scene by name
 * and raise IsLoading. The sceneLoaded handler, installed before the first scene, clears IsLoading
 * and adds the builder component that matches the scene that arrived. The DemoRun is made once and
 * reused, so the chosen section survives scene changes.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Bralara.SubmissionDemo
{
    /// <summary>
    /// 提出用デモの場面の行き来。選択画面・探索・戦闘のシーンを読み込み、いまの区切りを持つ。
    /// </summary>
    public static class DemoNavigation
    {
        public const string MenuScene = "DemoSelectScene";
        public const string ExplorationScene = "DemoExplorationScene";
        public const string BattleScene = "DemoBattleScene";

        /// <summary>
        /// The run outlives scene loads; a scene opened directly makes one through EnsureRun.
        /// </summary>
        private static DemoRun s_run;

        /// <summary>読み込みを始めてから、そのシーンが読み込まれるまで true。</summary>
        public static bool IsLoading { get; private set; }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Install()
        {
            // Removed first, so the handler is attached only once even if Install runs again in
            // the same session.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        public static bool IsDemoScene(string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            // Only the file name counts, so a full path such as
            // Assets/Scenes/DemoBattleScene.unity matches.
            return name == MenuScene || name == ExplorationScene || name == BattleScene;
        }

        /// <summary>いまの回を返す。まだ無ければ section で始める。</summary>
        public static DemoRun EnsureRun(DemoSection section)
        {
            // section is used only when the run is first made; an existing run keeps its own.
            if (s_run == null) s_run = new DemoRun { Section = section };
            return s_run;
        }

        /// <summary>区切りを選び、その場面を読み込む（期限前・期限後は探索、戦闘は戦闘）。</summary>
        public static void StartSection(DemoSection section)
        {
            // Here the section is overwritten whether or not the run already existed.
            EnsureRun(section).Section = section;
            Load(section == DemoSection.Battle ? BattleScene : ExplorationScene);
        }

        public static void ReturnToMenu()
        {
            Load(MenuScene);
        }

        private static void Load(string scene)
        {
            IsLoading = true;
            SceneManager.LoadScene(scene);
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            IsLoading = false;
            // At most one component is added per load, chosen by scene name; any other scene gets
            // none.
            if (scene.name == MenuScene) new GameObject("DemoMenu").AddComponent<DemoMenu>();
            if (scene.name == ExplorationScene) new GameObject("ExplorationScene").AddComponent<Exploration.ExplorationSceneBuilder>();
            if (scene.name == BattleScene) new GameObject("BattleDemo").AddComponent<Battle.BattleDemoManager>();
        }
    }

    /// <summary>デモ 1 回分。選ばれた区切りを持つ。</summary>
    public sealed class DemoRun
    {
        public DemoSection Section { get; set; }
    }
}
