/*
 * Runs the exploration scene's story flow. Start reads the current run's section, resets the party
 * and HUD, arms only mark R and locks the player until the controls overlay closes. Each mark's
 * Touched event opens a dialogue through OpenDialogueRoutine, whose callback runs while the screen
 * is black. Finishing R arms L and, before the deadline, the rest mark; resting sets _rested and
 * moves the clock to the next morning. Touching L then picks one of three endings from _rested and
 * AfterDeadline, and s_handbook carries a note from the lost ending's retry into the restarted
 * scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Bralara.SubmissionDemo.Exploration
{
    /// <summary>
    /// 提出用デモの探索シーン本体。
    /// 　加入順にパーティが増える（主人公→少年A→少年F）。
    /// 　拠点で休むと少年Fの期限を過ぎ、仲間にできない。
    /// </summary>
    public sealed class ExplorationDemoController : MonoBehaviour
    {
        [Header("Scene")]
        [SerializeField]
        private DemoPlayer player;
        [SerializeField]
        private DemoEventMark markR;
        [SerializeField]
        private DemoEventMark markL;
        [SerializeField]
        private DemoEventMark markRest;
        [SerializeField]
        private AudioClip transitionClip;
        [SerializeField]
        private DemoDialogueView dialogue;
        [SerializeField]
        private DemoPartyHud hud;
        [SerializeField]
        private DemoOverlay overlay;

        [Header("Portraits (HUD)")]
        [SerializeField]
        private Sprite protagonistPortrait;
        [SerializeField]
        private Sprite boyAPortrait;
        [SerializeField]
        private Sprite boyFPortrait;

        [Header("Lines")]
        [SerializeField]
        private List<DialogueLineData> linesR = new List<DialogueLineData>();
        [SerializeField]
        private List<DialogueLineData> linesLBefore = new List<DialogueLineData>();
        [SerializeField]
        private List<DialogueLineData> linesLAfter = new List<DialogueLineData>();
        [SerializeField]
        private List<DialogueLineData> linesRest = new List<DialogueLineData>();

        /// <summary>
        /// Display names in joining order, mirroring the HUD cards.
        /// </summary>
        private readonly List<string> _party = new List<string>();
        /// <summary>
        /// Set once an ending begins; it stops the clock and Esc handling, and skips the fade-in
        /// after the final dialogue.
        /// </summary>
        private bool _ending;
        /// <summary>
        /// True while the controls overlay is shown, which pauses the clock.
        /// </summary>
        private bool _intro;
        private bool _rested;
        /// <summary>
        /// Static so it outlives the scene reload triggered by a retry; it stays empty until
        /// EndLost sets it.
        /// </summary>
        private static string s_handbook;

        public bool AfterDeadline { get; private set; }

        public IReadOnlyList<string> Party => _party;

        /// <summary>ビルダーが生成後に参照を注入する。</summary>
        public void Configure(DemoPlayer p, DemoEventMark r, DemoEventMark l, DemoDialogueView d, DemoPartyHud h, DemoOverlay o,
            Sprite protagonist, Sprite boyA, Sprite boyF)
        {
            player = p;
            markR = r;
            markL = l;
            dialogue = d;
            hud = h;
            overlay = o;
            protagonistPortrait = protagonist;
            boyAPortrait = boyA;
            boyFPortrait = boyF;
        }

        /// <summary>会話の行を注入する。</summary>
        public void SetLines(List<DialogueLineData> r, List<DialogueLineData> lBefore, List<DialogueLineData> lAfter)
        {
            linesR = r;
            linesLBefore = lBefore;
            linesLAfter = lAfter;
        }

        /// <summary>拠点の目印と会話の行を注入する。</summary>
        public void ConfigureRest(DemoEventMark rest, List<DialogueLineData> lines)
        {
            markRest = rest;
            linesRest = lines;
        }

        private void Start()
        {
            Application.runInBackground = true;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            DemoRun run = DemoNavigation.EnsureRun(DemoSection.BeforeDeadline);
            // AfterDeadline is fixed here for the whole scene; resting changes _rested, not this
            // flag.
            AfterDeadline = run.Section == DemoSection.AfterDeadline;
            _party.Clear();
            _party.Add("主人公");
            hud.Clear();
            // Slot 0 is added without the pop because it is present from the start; the clock
            // starts at 14:30 on a before-deadline run.
            hud.AddMember(0, 0, false);
            hud.SetClock(AfterDeadline, AfterDeadline ? 16.67f : 14.5f);
            markR.SetArmed(true);
            // Only mark R is armed at first; L and the rest mark wait for R's dialogue to finish.
            markL.SetArmed(false);
            markR.Touched += OnTouchR;
            markL.Touched += OnTouchL;
            if (markRest != null)
            {
                markRest.Touched += OnTouchRest;
                markRest.SetArmed(false);
            }
            // The player stays locked and the clock stopped until the controls overlay invokes its
            // callback.
            _intro = true;
            player.Locked = true;
            overlay.ShowControls(() =>
            {
                _intro = false;
                player.Locked = false;
            });
            hud.SetObjective("学校前の少年Aに会う");
            hud.SetDeadlineExpired(AfterDeadline);
            // The handbook note appears only on a before-deadline run, and only after EndLost's
            // retry has stored it.
            if (!AfterDeadline && !string.IsNullOrEmpty(s_handbook))
            {
                hud.Toast(s_handbook, 6f);
            }
        }

        private void OnDestroy()
        {
            if (markR != null)
            {
                markR.Touched -= OnTouchR;
            }
            if (markL != null)
            {
                markL.Touched -= OnTouchL;
            }
            if (markRest != null)
            {
                markRest.Touched -= OnTouchRest;
            }
        }

        /// <summary>会話が閉じていて説明が出ていないときだけ時計を進める。Escで選択画面へ戻る。</summary>
        private void Update()
        {
            if (_ending || DemoNavigation.IsLoading)
            {
                return;
            }
            if (!DemoDialogueView.IsOpen && !_intro)
            {
                // Minutes per second of scaled time: 2 while walking and 0.5 standing, so 30 s of
                // walking adds one game hour.
                hud.AdvanceMinutes((player.IsMoving ? 2f : 0.5f) * Time.deltaTime);
            }
            Keyboard kb = Keyboard.current;
            if (kb != null && kb.escapeKey.wasPressedThisFrame)
            {
                // Esc is ignored while a dialogue is open; setting _ending keeps later frames from
                // calling ReturnToMenu again.
                if (!DemoDialogueView.IsOpen)
                {
                    _ending = true;
                    DemoNavigation.ReturnToMenu();
                }
            }
        }

        private void OpenDialogue(List<DialogueLineData> lines, System.Action onDone)
        {
            StartCoroutine(OpenDialogueRoutine(lines, onDone));
        }

        private System.Collections.IEnumerator OpenDialogueRoutine(List<DialogueLineData> lines, System.Action onDone)
        {
            // Order of steps: pause, fade to black, show the dialogue under the black, fade in,
            // wait for it to close, fade to black again, run onDone while hidden, then fade back
            // in.
            yield return new WaitForSeconds(0.28f);
            bool dark = false;
            DemoSfx.Play(transitionClip, 0.8f);
            overlay.FadeToBlack(0.22f, () => dark = true);
            while (!dark)
            {
                yield return null;
            }
            bool closed = false;
            dialogue.Show(lines, () => closed = true);
            yield return null;
            overlay.FadeFromBlack(0.4f);
            while (!closed)
            {
                yield return null;
            }
            dark = false;
            DemoSfx.Play(transitionClip, 0.6f, 0.9f);
            overlay.FadeToBlack(0.22f, () => dark = true);
            while (!dark)
            {
                yield return null;
            }
            // onDone runs while the screen is still black, so party and HUD changes happen out of
            // view.
            onDone?.Invoke();
            // EndLost and EndAfter set _ending in their first step, which StartCoroutine runs
            // immediately, so the screen stays black for them. EndBefore sets it only after its
            // 2.6 s wait, so the join is seen.
            if (!_ending)
            {
                overlay.FadeFromBlack(0.45f);
            }
        }

        private void OnTouchR(DemoEventMark mark)
        {
            // The player stays locked from the touch until the dialogue callback unlocks it.
            player.Locked = true;
            player.FaceTowards(mark.transform.position);
            OpenDialogue(linesR, () =>
            {
                mark.Consume();
                _party.Add("少年A");
                hud.AddMember(1, 0, true);
                // Finishing R always arms mark L, but arms the rest mark only before the deadline;
                // only in that case does the objective mention the deadline.
                markL.SetArmed(true);
                if (markRest != null && !AfterDeadline)
                {
                    markRest.SetArmed(true);
                }
                player.Locked = false;
                hud.Toast("少年Aが仲間になった。", 3.5f);
                hud.SetObjective(AfterDeadline ? "公園前の少年Fを探す" : "公園前の少年Fに会う\u3000\u3000期限：今日");
            });
        }

        /// <summary>休んだ後・期限後は少年Fが仲間にならない結末、期限内なら加入の結末へ進む。</summary>
        private void OnTouchL(DemoEventMark mark)
        {
            player.Locked = true;
            player.FaceTowards(mark.transform.position);
            // A rested run uses the after-deadline lines even though AfterDeadline itself stays
            // false.
            List<DialogueLineData> lines = AfterDeadline || _rested ? linesLAfter : linesLBefore;
            OpenDialogue(lines, () =>
            {
                mark.Consume();
                if (markRest != null)
                {
                    // Disarms the rest mark so it cannot be touched once an ending is under way.
                    markRest.SetArmed(false);
                }
                // _rested is checked first, so a rested before-deadline run gets EndLost rather
                // than EndBefore. No ending unlocks the player.
                StartCoroutine(_rested ? EndLost() : AfterDeadline ? EndAfter() : EndBefore());
            });
        }

        /// <summary>
        /// 拠点で休むかを選ばせる。休むと一日が過ぎ、選ばなければ公園へ急ぐよう促す。
        /// </summary>
        private void OnTouchRest(DemoEventMark mark)
        {
            player.Locked = true;
            player.FaceTowards(mark.transform.position);
            OpenDialogue(linesRest, () =>
            {
                // Choice 0 is treated as resting; any other choice leaves this mark unconsumed and
                // the day unchanged.
                if (dialogue.LastChoice == 0)
                {
                    StartCoroutine(RestRoutine(mark));
                }
                else
                {
                    player.Locked = false;
                    hud.Toast("公園へ急ぐ。少年Fの期限は今日。", 3.5f);
                }
            });
        }

        /// <summary>暗転して一日を進め、期限切れの状態で再開する。</summary>
        private System.Collections.IEnumerator RestRoutine(DemoEventMark mark)
        {
            mark.Consume();
            bool done = false;
            overlay.FadeToBlack(0.8f, () => done = true);
            while (!done)
            {
                yield return null;
            }
            yield return new WaitForSecondsRealtime(0.9f);
            // All state changes happen while the screen is black: 8.5 shows as 08:30 on the rested
            // dial, the expired label appears and the objective drops the deadline.
            _rested = true;
            hud.SetClockRested(8.5f);
            hud.SetDeadlineExpired(true);
            hud.SetObjective("公園前の少年Fを探す");
            overlay.FadeFromBlack(0.9f);
            // The toast waits 0.4 s into the 0.9 s fade-in; both waits are real time.
            yield return new WaitForSecondsRealtime(0.4f);
            hud.Toast("1日が過ぎた。少年Fの期限を過ぎた。", 5f);
            player.Locked = false;
        }

        /// <summary>休んだために少年Fを失った結末。選択画面へ戻るか、記録を残して初日からやり直す。</summary>
        private System.Collections.IEnumerator EndLost()
        {
            _ending = true;
            hud.SetObjective("");
            overlay.ShowEnd("戦闘へ", "少年Fは、もう仲間には戻らない。\n拠点で休んだ一日が、少年Fの期限だった。", "Enter で選択画面へ\u3000\u3000R で初日からやり直す（生徒手帳の記録は残る）", () => DemoNavigation.ReturnToMenu(), true,
                () =>
                {
                    // Stored before StartSection restarts the section, so the next Start can show
                    // it.
                    s_handbook = "手帳の記録\u3000少年F：期限は1日目。休む前に会う。";
                    DemoNavigation.StartSection(DemoSection.BeforeDeadline);
                }, DemoOverlay.EndVisual.LostF);
            // yield break makes this a coroutine with no waits, so it fits the same StartCoroutine
            // call as EndBefore.
            yield break;
        }

        /// <summary>期限内。少年Fが加入し、続けて休んでいた場合の結末を見せる。</summary>
        private System.Collections.IEnumerator EndBefore()
        {
            _party.Add("少年F");
            hud.AddMember(2, 0, true);
            hud.Toast("少年Fが仲間になった。", 3f);
            hud.SetObjective("少年A・少年Fの救出完了");
            // Waiting 2.6 s lets the pop and toast play. Meanwhile _ending is still false, so the
            // clock keeps running and Esc still returns to the menu.
            yield return new WaitForSecondsRealtime(2.6f);
            _ending = true;
            // Two end screens are chained: Enter on the first shows the second, which returns to
            // the menu.
            overlay.ShowEnd(
                "少年A、少年F。ふたりが仲間になった。",
                "休まずに来た一日が、少年Fを救った。\nパーティ\u3000主人公 ／ 少年A ／ 少年F\u3000\u3000……ふたりとも、期限の前に会えた。",
                "Enter で次へ",
                () => overlay.ShowEnd(
                    "もし、拠点で休んでいたら",
                    "少年Fは、ハコビトになっていた。\n休んだ一日が、少年Fの期限だった。",
                    "Enter で選択画面へ", () => DemoNavigation.ReturnToMenu(), false, null, DemoOverlay.EndVisual.LostF),
                false, null, DemoOverlay.EndVisual.Saved);
        }

        /// <summary>期限後。少年Fは加入せず、Enterで選択画面へ戻る。</summary>
        private System.Collections.IEnumerator EndAfter()
        {
            _ending = true;
            hud.SetObjective("");
            // No retry callback is passed, so this end screen offers only the return to the menu.
            overlay.ShowEnd("戦闘へ", "少年Fは、もう仲間には戻らない。\nパーティ\u3000主人公 ／ 少年A", "Enter で選択画面へ\u3000（このデモでは戦闘は起動しません）", () => DemoNavigation.ReturnToMenu(),
                true, null, DemoOverlay.EndVisual.LostF);
            yield break;
        }
    }
}
