/*
 * Button handler that sends the game back to the selection screen through DemoNavigation, skipping
 * the call while a load is already in progress.
 */
using UnityEngine;

namespace Bralara.SubmissionDemo.Exploration
{
    /// <summary>
    /// 探索シーンのボタンから選択画面へ戻るコンポーネント。
    /// </summary>
    public sealed class DemoReturnButton : MonoBehaviour
    {
        public void ReturnToMenu()
        {
            if (!DemoNavigation.IsLoading)
            {
                DemoNavigation.ReturnToMenu();
            }
        }
    }
}
