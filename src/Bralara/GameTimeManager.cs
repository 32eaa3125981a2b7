/*
 * Shows the clock held in GameRoot's shared time state through optional TMP text and icon
 * references, and fires UnityEvents when the night state flips. Start records the initial state,
 * so loading a scene fires no event. Update then checks for a transition before redrawing.
 */
using Bralara.Core;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Bralara
{
    /// <summary>
    /// フィールドシーンの時刻表示と昼夜切り替えイベントを司る。
    /// GameRoot.State.Time を参照する。
    /// 描画はこのコンポーネントが受け持つ。
    /// </summary>
    public class GameTimeManager : MonoBehaviour
    {

        [Header("UI")]
        [SerializeField] private TMP_Text _timeText;
        [SerializeField] private TMP_Text _daysText;
        [SerializeField] private Image _dayNightIcon;
        [SerializeField] private Sprite _daytimeSprite;
        [SerializeField] private Sprite _nightSprite;

        [Header("イベント")]
        public UnityEngine.Events.UnityEvent onDawnBegin;
        public UnityEngine.Events.UnityEvent onNightBegin;

        private bool _wasNight;

        /// <summary>
        /// Reads through GameRoot.State, so GameRoot must have run Awake before this component is
        /// used.
        /// </summary>
        private static TimeSystem Clock => GameRoot.State.Time;

        public int DaysRemaining => Clock.DaysRemaining;
        public bool IsNight => Clock.IsNight;

        /// <summary>休息拠点から呼ばれる</summary>
        public void Sleep() => Clock.Sleep();

        private void Start()
        {
            // Seeding from the current state prevents a spurious dawn or night event on the first
            // Update.
            _wasNight = IsNight;
            UpdateUI();
        }

        private void Update()
        {
            CheckDayNightTransition();
            UpdateUI();
        }

        private void CheckDayNightTransition()
        {
            bool nowNight = IsNight;
            // Events fire only on a change: onNightBegin when night starts and onDawnBegin when it
            // ends.
            if (nowNight == _wasNight) return;
            _wasNight = nowNight;
            (nowNight ? onNightBegin : onDawnBegin)?.Invoke();
        }

        private void UpdateUI()
        {
            // Each UI reference is optional. A missing one is skipped rather than causing an
            // error.
            if (_timeText != null)
                _timeText.text = $"{Clock.Hour:D2}:{Clock.Minute:D2}";

            if (_daysText != null)
                _daysText.text = $"残り{Clock.DaysRemaining}日";

            if (_dayNightIcon != null)
                _dayNightIcon.sprite = IsNight ? _nightSprite : _daytimeSprite;
        }
    }
}
