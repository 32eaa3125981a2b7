/*
 * Tests DemoNavigation, the static entry point that moves between the demo's menu, exploration and
 * battle scenes and holds one DemoRun. IsDemoScene is checked on scene asset paths. StartSection
 * and ReturnToMenu are checked to load only after the next step, with IsLoading set until then.
 * EnsureRun is checked to create a run only if none exists.
 */
using System.Reflection;
using Bralara.SubmissionDemo;
using UnityEngine.SceneManagement;
using Xunit;

namespace Bralara.Tests.Demo
{
    public class DemoNavigationTests
    {
        [Fact]
        public void IsDemoScene_TrueOnlyForTheDemosScenes()
        {
            Assert.True(DemoNavigation.IsDemoScene("Assets/Scenes/DemoSelectScene.unity"));
            Assert.True(DemoNavigation.IsDemoScene("Assets/Scenes/DemoExplorationScene.unity"));
            Assert.True(DemoNavigation.IsDemoScene("Assets/Scenes/DemoBattleScene.unity"));
            Assert.False(DemoNavigation.IsDemoScene("Assets/Scenes/ParaisoTownScene.unity"));
            Assert.False(DemoNavigation.IsDemoScene("Assets/Scenes/BattleScene.unity"));
        }

        [Theory]
        [InlineData(DemoSection.BeforeDeadline, "DemoExplorationScene")]
        [InlineData(DemoSection.AfterDeadline, "DemoExplorationScene")]
        [InlineData(DemoSection.Battle, "DemoBattleScene")]
        public void StartSection_SetsTheSectionAndLoadsItsScene_ReturnToMenuLoadsTheMenu(DemoSection section, string scene)
        {
            using var s = new PlayerSession();
            s.Player.Start(DemoNavigation.MenuScene);
            DemoNavigation.StartSection(section);
            // Right after the call the menu is still active and IsLoading is set; the switch
            // happens on the next step.
            Assert.True(DemoNavigation.IsLoading);
            Assert.Equal(DemoNavigation.MenuScene, SceneManager.GetActiveScene().name);
            s.Player.Wait(0f);
            Assert.False(DemoNavigation.IsLoading);
            Assert.Equal(scene, SceneManager.GetActiveScene().name);
            // When a run exists, EnsureRun ignores its argument, so this reads back the section
            // StartSection stored.
            Assert.Equal(section, DemoNavigation.EnsureRun(DemoSection.BeforeDeadline).Section);

            DemoNavigation.ReturnToMenu();
            Assert.True(DemoNavigation.IsLoading);
            s.Player.Wait(0f);
            Assert.False(DemoNavigation.IsLoading);
            Assert.Equal(DemoNavigation.MenuScene, SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void EnsureRun_MakesARunOnlyWhenNoneExists()
        {
            // The run lives in a private static field that outlasts a session, so it is cleared
            // through reflection to make sure no earlier test's run is found.
            typeof(DemoNavigation).GetField("s_run", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            using var s = new PlayerSession();
            // The exploration scene opened directly makes the run, before the deadline.
            s.Player.Start(DemoNavigation.ExplorationScene);
            s.Player.Wait(0.1f);
            Assert.Contains("14:30", s.Player.Screen());
            // Opening the scene already made a BeforeDeadline run, so the request for
            // AfterDeadline returns that run. A later call returns the very same object.
            DemoRun run = DemoNavigation.EnsureRun(DemoSection.AfterDeadline);
            Assert.Equal(DemoSection.BeforeDeadline, run.Section);
            Assert.Same(run, DemoNavigation.EnsureRun(DemoSection.Battle));
        }
    }
}
