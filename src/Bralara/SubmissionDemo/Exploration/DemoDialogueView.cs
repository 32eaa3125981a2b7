/*
 * Runs a conversation panel: two portraits, a name plate, text typed out a character at a time,
 * and optional one-line choices, with background and room loops faded in and out around each
 * conversation. Show starts the Run coroutine, which walks the lines in order. For each line,
 * SetFocus and Place lay out the frame, texts and portraits, and optional protagonist-exit,
 * speaker-approach and shout effects play before the typing loop. Run then waits for an advance
 * press or a choice pick before going on. The per-conversation flags _protagonistGone, _approached
 * and LastChoice are shared by these steps and reset at the start of each run, and the static
 * IsOpen is true while a run is active.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Bralara.SubmissionDemo.Exploration
{
    /// <summary>
    /// 台詞欄: 立ち絵2人＋吹き出し。一字ずつ出る、Enterで早送り。
    /// </summary>
    public sealed class DemoDialogueView : MonoBehaviour
    {
        /// <summary>
        /// Scene references, normally set in the inspector or through Configure; Run uses root,
        /// listener, speaker, nameText and bodyText without null checks.
        /// </summary>
        [SerializeField] private GameObject root;
        [SerializeField] private Image listener;
        [SerializeField] private Image speaker;
        [SerializeField] private Text nameText;
        [SerializeField] private Text bodyText;
        [SerializeField] private Text hintText;
        [SerializeField] private Text choiceText;
        [SerializeField] private RectTransform frame;
        [SerializeField] private Text buttonsText;
        [SerializeField] private Sprite portraitBoyA;
        [SerializeField] private Sprite portraitBoyF;
        [SerializeField] private Sprite portraitBoyFHakobito;
        /// <summary>
        /// Base typing speed, multiplied by each line's speed; at 42 and 60 frames per second about
        /// 0.7 characters appear per frame.
        /// </summary>
        [SerializeField] private float charsPerSecond = 42f;
        /// <summary>
        /// Tint given to whichever portrait is not the current speaker, so the speaker stands out
        /// at plain white.
        /// </summary>
        [SerializeField] private Color dimTint = new Color(0.72f, 0.72f, 0.72f, 1f);
        [SerializeField] private Sprite blinkBoyA;
        [SerializeField] private Sprite blinkBoyF;
        [SerializeField] private Sprite lidBoyA;
        [SerializeField] private Sprite lidBoyF;
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private AudioSource bgmSource;
        [SerializeField] private AudioSource roomSource;
        [SerializeField] private AudioClip[] voiceBoyA;
        [SerializeField] private AudioClip[] voiceBoyF;
        [SerializeField] private AudioClip impactClip;
        [SerializeField] private AudioClip bgmClip;
        [SerializeField] private AudioClip roomClip;
        /// <summary>
        /// Passed to the portrait's blink component together with the closed sprite, but only for
        /// the matching open portrait (see ResolveBlink).
        /// </summary>
        [SerializeField] private Rect eyeBoxBoyA = new Rect(0.28f, 0.238f, 0.24f, 0.058f);
        [SerializeField] private Rect eyeBoxBoyF = new Rect(0.2f, 0.222f, 0.2f, 0.07f);
        /// <summary>
        /// Both flags last for the rest of one conversation and are cleared by StartScene, so an
        /// exit or an approach plays at most once per run.
        /// </summary>
        private bool _protagonistGone;
        private bool _approached;
        /// <summary>
        /// After an approach the speaker is drawn 6% larger, for example a 720-unit-tall portrait
        /// becomes about 763 units.
        /// </summary>
        private const float ApproachScale = 0.06f;
        /// <summary>
        /// Shift applied at the end of an approach: 300 units left and 20 down in anchored UI
        /// coordinates.
        /// </summary>
        private static readonly Vector2 ApproachOffset = new Vector2(-300f, -20f);

        /// <summary>終了時、最後に選んだ選択肢の番号。分岐で使う。</summary>
        public int LastChoice { get; private set; } = -1;

        /// <summary>
        /// Handle of the running conversation, so Show can stop it before starting another.
        /// </summary>
        private Coroutine _routine;
        /// <summary>
        /// Kept so the next StartScene can stop a fade-out that is still running before it restarts
        /// the same source.
        /// </summary>
        private Coroutine _bgmFadeOut;
        private Coroutine _roomFadeOut;
        private Coroutine _tremble;

        /// <summary>
        /// Static, so it is shared by every instance and reflects whichever conversation set it
        /// last; Awake and the end of Run clear it.
        /// </summary>
        public static bool IsOpen { get; private set; }

        /// <summary>
        /// Lets code build the view at runtime by filling the same fields the inspector would;
        /// these must be set before Show, because Run reads root, speaker and the text fields
        /// directly.
        /// </summary>
        public void Configure(GameObject rootObject, Image listenerImage, Image speakerImage,
            Text name, Text body, Text hint, Text choice, RectTransform frameRect, Text buttons,
            Sprite boyA, Sprite boyF, Sprite boyFHakobito)
        {
            root = rootObject;
            listener = listenerImage;
            speaker = speakerImage;
            nameText = name;
            bodyText = body;
            hintText = hint;
            choiceText = choice;
            frame = frameRect;
            buttonsText = buttons;
            portraitBoyA = boyA;
            portraitBoyF = boyF;
            portraitBoyFHakobito = boyFHakobito;
        }

        /// <summary>
        /// Fills the blink sprites, audio sources and clips; each of these is checked for null
        /// before use, so any of them can be left out.
        /// </summary>
        public void ConfigureLife(Sprite boyABlink, Sprite boyFBlink,
            Sprite boyALid, Sprite boyFLid,
            AudioSource voice, AudioSource bgm, AudioSource room,
            AudioClip[] voiceA, AudioClip[] voiceF, AudioClip impact,
            AudioClip bgmLoop, AudioClip roomLoop)
        {
            blinkBoyA = boyABlink;
            blinkBoyF = boyFBlink;
            lidBoyA = boyALid;
            lidBoyF = boyFLid;
            audioSource = voice;
            bgmSource = bgm;
            roomSource = room;
            voiceBoyA = voiceA;
            voiceBoyF = voiceF;
            impactClip = impact;
            bgmClip = bgmLoop;
            roomClip = roomLoop;
        }

        /// <summary>開き立ち絵から、対応する閉じ立ち絵と、その目の箱を引く。</summary>
        private Sprite ResolveBlink(Sprite open, out Sprite lid, out Rect eyeBox)
        {
            // The out values are set first so every return path, including the null and unmatched
            // cases, leaves them defined.
            eyeBox = default;
            lid = null;
            if (open == null)
            {
                return null;
            }
            // Matching is by sprite reference, so only the two base portraits get a blink;
            // BoyFHakobito or any other sprite falls through to null with an empty eye box.
            if (open == portraitBoyA)
            {
                eyeBox = eyeBoxBoyA;
                lid = lidBoyA;
                return blinkBoyA;
            }
            if (open == portraitBoyF)
            {
                eyeBox = eyeBoxBoyF;
                lid = lidBoyF;
                return blinkBoyF;
            }
            return null;
        }

        /// <summary>
        /// BoyFHakobito reuses the BoyF voice set; None and any other key give null.
        /// </summary>
        private AudioClip[] VoiceFor(PortraitKey key)
        {
            return key switch
            {
                PortraitKey.BoyA => voiceBoyA,
                PortraitKey.BoyF => voiceBoyF,
                PortraitKey.BoyFHakobito => voiceBoyF,
                _ => null
            };
        }

        /// <summary>音源を目標の音量へ徐々に寄せる。目標0なら止める。</summary>
        private IEnumerator FadeAudio(AudioSource src, float target, float seconds)
        {
            // A missing source ends the fade at once, which lets EndScene pass sources that were
            // never assigned.
            if (src == null)
            {
                yield break;
            }
            // Starts from the current volume, so a fade that begins mid-way through another
            // continues smoothly from wherever that one left off.
            float start = src.volume;
            float t = 0f;
            // Uses unscaled time so fades still run when the time scale is zero. Example: from 0
            // toward 0.34 over 2 s, the volume is 0.17 after 1 s; with seconds at 0 the loop is
            // skipped and the target is set directly.
            while (t < seconds)
            {
                t += Time.unscaledDeltaTime;
                src.volume = Mathf.Lerp(start, target, t / seconds);
                yield return null;
            }
            // Snaps to the exact target, because the last step can overshoot t/seconds past 1 and
            // Lerp clamps only the factor, not the timing.
            src.volume = target;
            // Stopping at zero ends the loop clip, so a later StartScene can restart it from the
            // beginning.
            if (target <= 0f)
            {
                src.Stop();
            }
        }

        /// <summary>
        /// Optional sounds for the protagonist exit; LeaveProtagonist skips either one when it is
        /// null.
        /// </summary>
        [SerializeField] private AudioClip leaveStepsClip;
        [SerializeField] private AudioClip leaveFadeClip;

        [SerializeField] private AudioClip approachClip;

        public void SetLeaveClips(AudioClip steps, AudioClip fade)
        {
            leaveStepsClip = steps;
            leaveFadeClip = fade;
        }

        public void SetApproachClip(AudioClip clip)
        {
            approachClip = clip;
        }

        /// <summary>
        /// Moves the speaker toward the viewer over 0.9 s of real time, then holds 0.3 s before the
        /// line continues.
        /// </summary>
        private IEnumerator ApproachSpeaker()
        {
            RectTransform rect = speaker.rectTransform;
            Vector2 start = rect.anchoredPosition;
            const float seconds = 0.9f;
            float t = 0f;
            if (audioSource != null && approachClip != null)
            {
                audioSource.PlayOneShot(approachClip, 1.0f);
            }
            while (t < seconds)
            {
                t += Time.unscaledDeltaTime;
                float p = Mathf.Clamp01(t / seconds);
                // 一息に寄って、途中で半拍とどまる。
                float a = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(p / 0.35f));
                // The second ramp starts at p = 0.5, so e rises to 0.5 by p = 0.35, holds at 0.5
                // until p = 0.5, then reaches 1 at p = 0.85 and stays there.
                float b = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((p - 0.5f) / 0.35f));
                float e = (a + b) * 0.5f;
                rect.localScale = Vector3.one * (1f + ApproachScale * e);
                rect.anchoredPosition = start + ApproachOffset * e;
                yield return null;
            }
            // Set only after the motion ends; Run then re-applies the same scale and offset to
            // every later line, because SetFocus moves the portrait back to its base position.
            _approached = true;
            yield return new WaitForSecondsRealtime(0.3f);
        }

        /// <summary>
        /// Slides the protagonist 420 units left while fading it out over 0.38 s, then hides it.
        /// </summary>
        private IEnumerator LeaveProtagonist()
        {
            RectTransform rect = listener.rectTransform;
            // A CanvasGroup is added when missing so the alpha fade can work; StartScene later
            // resets that group's alpha to 1.
            CanvasGroup group = listener.GetComponent<CanvasGroup>();
            if (group == null)
            {
                group = listener.gameObject.AddComponent<CanvasGroup>();
            }
            Vector2 start = rect.anchoredPosition;
            const float seconds = 0.38f;
            float t = 0f;
            if (audioSource != null && leaveStepsClip != null)
            {
                audioSource.PlayOneShot(leaveStepsClip, 1f);
            }
            while (t < seconds)
            {
                t += Time.unscaledDeltaTime;
                float p = Mathf.Clamp01(t / seconds);
                float e = Mathf.SmoothStep(0f, 1f, p);
                rect.anchoredPosition = start + new Vector2(-420f * e, 0f);
                // Alpha falls with the square of progress, so the fade starts slowly and speeds
                // up. At p = 0.5 the portrait is 210 units left at alpha 0.75.
                group.alpha = 1f - p * p;
                yield return null;
            }
            if (audioSource != null && leaveFadeClip != null)
            {
                audioSource.PlayOneShot(leaveFadeClip, 0.85f);
            }
            // The object is deactivated and its position restored, so the next conversation shows
            // it in its usual place once StartScene reactivates it.
            group.alpha = 0f;
            listener.gameObject.SetActive(false);
            rect.anchoredPosition = start;
            _protagonistGone = true;
            yield return new WaitForSecondsRealtime(0.45f);
        }

        /// <summary>場面の初期化と、BGM・環境音のフェードイン。</summary>
        private void StartScene()
        {
            // Resets the per-conversation state and undoes the visual changes an exit or approach
            // left on the portraits.
            _protagonistGone = false;
            _approached = false;
            speaker.rectTransform.localScale = Vector3.one;
            listener.gameObject.SetActive(true);
            CanvasGroup group = listener.GetComponent<CanvasGroup>();
            if (group != null)
            {
                group.alpha = 1f;
            }
            if (bgmSource != null && bgmClip != null)
            {
                // A fade-out left from the last scene would lower this loop and then stop it.
                if (_bgmFadeOut != null)
                {
                    StopCoroutine(_bgmFadeOut);
                }
                // The loop always restarts from silence and then rises to 0.34 over 2 s; the room
                // loop below does the same, rising to 0.6 over 0.8 s.
                bgmSource.clip = bgmClip;
                bgmSource.loop = true;
                bgmSource.volume = 0f;
                bgmSource.Play();
                // The fade-in handle is not kept, so EndScene's fade-out can only take over after
                // this fade has ended or by running alongside it.
                StartCoroutine(FadeAudio(bgmSource, 0.34f, 2.0f));
            }
            if (roomSource != null && roomClip != null)
            {
                if (_roomFadeOut != null)
                {
                    StopCoroutine(_roomFadeOut);
                }
                roomSource.clip = roomClip;
                roomSource.loop = true;
                roomSource.volume = 0f;
                roomSource.Play();
                StartCoroutine(FadeAudio(roomSource, 0.6f, 0.8f));
            }
        }

        /// <summary>
        /// The handles are stored so a StartScene that follows soon after can cancel these fades
        /// before reusing the sources.
        /// </summary>
        private void EndScene()
        {
            _bgmFadeOut = StartCoroutine(FadeAudio(bgmSource, 0f, 1.2f));
            _roomFadeOut = StartCoroutine(FadeAudio(roomSource, 0f, 0.6f));
        }

        /// <summary>
        /// None and any unlisted key give null, which Place treats as no portrait and hides the
        /// image.
        /// </summary>
        private Sprite Resolve(PortraitKey key)
        {
            return key switch
            {
                PortraitKey.BoyA => portraitBoyA,
                PortraitKey.BoyF => portraitBoyF,
                PortraitKey.BoyFHakobito => portraitBoyFHakobito,
                _ => null
            };
        }

        /// <summary>
        /// A new call replaces any running conversation; the replaced run never reaches its end, so
        /// its onDone is not invoked.
        /// </summary>
        public void Show(IList<DialogueLineData> lines, System.Action onDone)
        {
            if (_routine != null)
            {
                StopCoroutine(_routine);
            }
            _routine = StartCoroutine(Run(lines, onDone));
        }

        /// <summary>
        /// Returns -1 for left/up, +1 for right/down and 0 otherwise. The keyboard is checked
        /// first, so if both devices press in the same frame, the keyboard wins.
        /// </summary>
        private static int ChoiceMove()
        {
            Keyboard keyboard = Keyboard.current;
            if (keyboard != null)
            {
                if (keyboard.leftArrowKey.wasPressedThisFrame || keyboard.aKey.wasPressedThisFrame ||
                    keyboard.upArrowKey.wasPressedThisFrame || keyboard.wKey.wasPressedThisFrame)
                {
                    return -1;
                }
                if (keyboard.rightArrowKey.wasPressedThisFrame || keyboard.dKey.wasPressedThisFrame ||
                    keyboard.downArrowKey.wasPressedThisFrame || keyboard.sKey.wasPressedThisFrame)
                {
                    return 1;
                }
            }
            Gamepad pad = Gamepad.current;
            if (pad != null)
            {
                if (pad.dpad.left.wasPressedThisFrame || pad.dpad.up.wasPressedThisFrame)
                {
                    return -1;
                }
                if (pad.dpad.right.wasPressedThisFrame || pad.dpad.down.wasPressedThisFrame)
                {
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// allowClick is false in the choice loop, where a click counts only when it lands on a
        /// choice.
        /// </summary>
        private static bool AdvancePressed(bool allowClick = true)
        {
            Keyboard keyboard = Keyboard.current;
            if (keyboard != null && (keyboard.enterKey.wasPressedThisFrame || keyboard.spaceKey.wasPressedThisFrame || keyboard.eKey.wasPressedThisFrame || keyboard.numpadEnterKey.wasPressedThisFrame))
            {
                return true;
            }
            Mouse mouse = Mouse.current;
            if (allowClick && mouse != null && mouse.leftButton.wasPressedThisFrame)
            {
                return true;
            }
            Gamepad pad = Gamepad.current;
            return pad != null && pad.buttonSouth.wasPressedThisFrame;
        }

        /// <summary>
        /// 選択肢の本文を一度組んでもらい、文字の画面位置から、指している選択肢を返す。
        /// レイアウトを二重に持たない。選んでいる選択肢だけ ［ ］ を付けて数える。
        /// </summary>
        private int HoveredChoice(IList<string> choices, int selected)
        {
            // Any missing input or an empty list gives -1, which the caller treats as the mouse
            // not being on a choice.
            Mouse mouse = Mouse.current;
            if (mouse == null || choiceText == null || choices == null || choices.Count == 0)
            {
                return -1;
            }
            RectTransform rt = choiceText.rectTransform;
            Canvas canvas = choiceText.canvas;
            // Overlay canvases need a null camera for the screen-to-local conversion; other modes
            // use the canvas's world camera.
            Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay
                ? canvas.worldCamera : null;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    rt, mouse.position.ReadValue(), cam, out Vector2 local))
            {
                return -1;
            }
            Rect r = rt.rect;
            // A 10-unit margin above and below lets the pointer count as hovering a little outside
            // the text box.
            if (local.y < r.yMin - 10f || local.y > r.yMax + 10f)
            {
                return -1;
            }
            // Rebuilds the visible text without the color tags, with the same spacing and brackets
            // that Run shows, and records where each choice starts and ends.
            StringBuilder flat = new StringBuilder();
            int[] start = new int[choices.Count];
            int[] end = new int[choices.Count];
            for (int i = 0; i < choices.Count; i++)
            {
                if (i > 0)
                {
                    // These two ideographic spaces must stay the same as the separator Run writes,
                    // or the measured spans will not match what is on screen.
                    flat.Append("\u3000\u3000");
                }
                start[i] = flat.Length;
                if (i == selected)
                {
                    flat.Append('［').Append(choices[i]).Append('］');
                }
                else
                {
                    flat.Append(choices[i]);
                }
                end[i] = flat.Length;
            }
            // Lays out the plain string with the text's own font and size settings, with rich text
            // off so the recorded indices line up with the generated character list.
            TextGenerationSettings settings = choiceText.GetGenerationSettings(r.size);
            settings.richText = false;
            TextGenerator gen = choiceText.cachedTextGeneratorForLayout;
            gen.Populate(flat.ToString(), settings);
            var chars = gen.characters;
            // Divides generator positions into local units; the floor avoids dividing by zero.
            float ppu = Mathf.Max(choiceText.pixelsPerUnit, 0.0001f);
            for (int i = 0; i < choices.Count; i++)
            {
                // Skips any choice whose characters were not all generated (for example when text
                // is cut off), and any empty choice.
                if (end[i] > chars.Count || end[i] <= start[i])
                {
                    continue;
                }
                float left = chars[start[i]].cursorPos.x / ppu;
                var last = chars[end[i] - 1];
                float right = (last.cursorPos.x + last.charWidth) / ppu;
                // A 6-unit margin on each side widens the hit area. With two choices, the first
                // match from the left wins, so the gap between them belongs to neither.
                if (local.x >= left - 6f && local.x <= right + 6f)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// x and y are measured from the top left; y is made negative for the anchored position.
        /// </summary>
        private void Place(Image image, Sprite sprite, float x, float y, float height, Color color)
        {
            image.sprite = sprite;
            // A null sprite disables the image but still sets its color and blink data, then stops
            // before resizing.
            image.enabled = sprite != null;
            image.color = color;
            // 瞬きは絵を一枚ずつ描く。開き立ち絵から対応する閉じを引いて渡す。
            DemoLivePortrait life = image.GetComponent<DemoLivePortrait>();
            if (life != null)
            {
                Sprite closed = ResolveBlink(sprite, out Sprite lid, out Rect eyeBox);
                life.SetClosedSprite(closed, lid, eyeBox);
                life.SetTint(color);
            }
            if (sprite == null)
            {
                return;
            }
            // 幅は絵の比率から出す。
            RectTransform rect = image.rectTransform;
            // Keeps the sprite's aspect ratio: a 500 by 1000 sprite drawn at height 720 becomes
            // 360 wide.
            float width = sprite.rect.width * height / sprite.rect.height;
            rect.sizeDelta = new Vector2(width, height);
            rect.anchoredPosition = new Vector2(x, -y);
        }

        /// <summary>
        /// protagonist is true when the protagonist speaks, which Run passes for choice lines; the
        /// frame, texts and portraits all swap sides to match.
        /// </summary>
        private void SetFocus(bool protagonist, PortraitKey partner, bool hasPrompt)
        {
            // The listener keeps its current sprite; only the partner's sprite comes from the key.
            Sprite partnerSprite = Resolve(partner);
            if (frame != null)
            {
                // 発言する側に合わせて、窓を鏡返しで置く。
                frame.localScale = new Vector3(protagonist ? -1f : 1f, 1f, 1f);
            }
            // 名前の位置と角度、本文の位置と幅も、左右の向きに合わせる。
            RectTransform nameRect = nameText.rectTransform;
            nameRect.anchoredPosition = new Vector2(protagonist ? 702f : 970f, -615f);
            nameRect.localRotation = Quaternion.Euler(0f, 0f, protagonist ? -5.2f : 5.2f);
            RectTransform bodyRect = bodyText.rectTransform;
            bodyRect.anchoredPosition = new Vector2(protagonist ? 340f : 214f, -712f);
            bodyRect.sizeDelta = new Vector2(protagonist ? 1120f : 1310f, 180f);
            if (choiceText != null)
            {
                // 選択肢は1行に置く。問いの本文があれば、その下へ送る。
                RectTransform choiceRect = choiceText.rectTransform;
                // Moves the choice row 30 units lower when the line also has question text.
                choiceRect.anchoredPosition = new Vector2(300f, hasPrompt ? -768f : -738f);
                choiceRect.sizeDelta = new Vector2(1072f, 84f);
                choiceText.alignment = TextAnchor.MiddleCenter;
            }
            if (buttonsText != null)
            {
                // The button hint sits on the side away from the speaker, aligned toward the edge.
                buttonsText.rectTransform.anchoredPosition = new Vector2(protagonist ? 22f : 1330f, -884f);
                buttonsText.alignment = protagonist ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight;
            }
            if (protagonist)
            {
                Place(listener, listener.sprite, 46f, 23f, 720f, Color.white);
                // The BoyFHakobito portrait uses its own position and size in both layouts; all
                // other partners share one placement per layout.
                if (partner == PortraitKey.BoyFHakobito)
                {
                    Place(speaker, partnerSprite, 990f, 60f, 840f, dimTint);
                }
                else
                {
                    Place(speaker, partnerSprite, 1040f, 89f, 620f, dimTint);
                }
            }
            else
            {
                // 住人が話すときは、主人公が左の低いところに退き、住人が右に大きく立つ。
                Place(listener, listener.sprite, 46f, 89f, 620f, dimTint);
                if (partner == PortraitKey.BoyFHakobito)
                {
                    Place(speaker, partnerSprite, 870f, 15f, 970f, Color.white);
                }
                else
                {
                    Place(speaker, partnerSprite, 1015f, 23f, 720f, Color.white);
                }
            }
        }

        /// <summary>
        /// Runs the whole conversation: open the panel and start the audio, show each line in turn,
        /// then close and call onDone. Lines are read in order, and some are filtered by the most
        /// recent choice.
        /// </summary>
        private IEnumerator Run(IList<DialogueLineData> lines, System.Action onDone)
        {
            // LastChoice is cleared so choice-filtered lines from a previous conversation do not
            // match.
            IsOpen = true;
            LastChoice = -1;
            root.SetActive(true);
            if (hintText != null)
            {
                hintText.text = "";
            }
            StartScene();
            // Waits one frame, so the press that opened the conversation is not read as an advance
            // on the first line.
            yield return null;
            PortraitKey lastPartner = PortraitKey.None;
            foreach (DialogueLineData line in lines)
            {
                // A line with onlyIfChoice of 0 or more shows only when the latest choice equals
                // it. Example: after picking choice 1, lines marked 1 show, lines marked 0 are
                // skipped, and lines marked -1 always show.
                if (line.onlyIfChoice >= 0 && LastChoice != line.onlyIfChoice)
                {
                    continue;
                }
                bool choice = line.choices != null && line.choices.Count > 0;
                // A line with no portrait keeps the previous partner, so a run of lines can name
                // the portrait once.
                if (line.portrait != PortraitKey.None)
                {
                    lastPartner = line.portrait;
                }
                // A tremble left from the last line would put the body text back where that line
                // had it.
                if (_tremble != null)
                {
                    StopCoroutine(_tremble);
                }
                // The third argument tells SetFocus whether a question text sits above the
                // choices, so it can lower the choice row.
                SetFocus(choice, lastPartner, !string.IsNullOrEmpty(line.text));
                // 一度近づいた相手は、そのあとも近いまま出る。
                if (_approached)
                {
                    // SetFocus placed the speaker at its base size and position, so the approached
                    // scale and offset are applied again here.
                    RectTransform approachRect = speaker.rectTransform;
                    approachRect.localScale = Vector3.one * (1f + ApproachScale);
                    approachRect.anchoredPosition = approachRect.anchoredPosition + ApproachOffset;
                }
                // The exit and approach each play once and before the text, with the name and text
                // cleared so no stale line shows during the motion.
                if (line.exitProtagonist && !_protagonistGone)
                {
                    bodyText.text = "";
                    nameText.enabled = false;
                    yield return LeaveProtagonist();
                }
                if (line.approach && !_approached)
                {
                    bodyText.text = "";
                    nameText.enabled = false;
                    yield return ApproachSpeaker();
                    nameText.enabled = !string.IsNullOrEmpty(line.speaker);
                }
                // Keeps the protagonist hidden, because SetFocus has just placed it again.
                if (_protagonistGone)
                {
                    listener.gameObject.SetActive(false);
                }
                // Choice lines always show the fixed protagonist name; other lines use the line's
                // speaker and hide the name plate when it is empty.
                nameText.text = choice ? "主人公" : (line.speaker ?? "");
                nameText.enabled = choice || !string.IsNullOrEmpty(line.speaker);
                bodyText.text = "";
                if (choiceText != null)
                {
                    choiceText.gameObject.SetActive(false);
                }
                string full = line.text ?? "";
                // On a choice line the protagonist is the one speaking, so the effects go to the
                // listener's portrait instead of the speaker's.
                DemoLivePortrait speakerLife = choice
                    ? listener.GetComponent<DemoLivePortrait>()
                    : speaker.GetComponent<DemoLivePortrait>();
                if (line.shout)
                {
                    // ビクッ。一拍ためてから、台詞を一度に出す。
                    speakerLife?.Windup();
                    // The wind-up holds for 0.45 s of real time before the impact sound, shake and
                    // text tremble.
                    float wait = 0.45f;
                    bool cut = false;
                    while (wait > 0f)
                    {
                        // 待ちの最中に押されたら、衝撃の演出は飛ばす。
                        if (AdvancePressed(true))
                        {
                            cut = true;
                            break;
                        }
                        wait -= Time.unscaledDeltaTime;
                        yield return null;
                    }
                    // When the wait is cut, the same frame's press also reaches the typing loop
                    // below and marks the line skipped, so one press both drops the impact and
                    // shows the text.
                    if (!cut)
                    {
                        if (audioSource != null && impactClip != null)
                        {
                            audioSource.PlayOneShot(impactClip, 0.9f);
                        }
                        speakerLife?.Punch(0.04f);
                        StartCoroutine(Shake(0.3f, 6f, 12f));
                        // 本文も小刻みに震わせる。
                        _tremble = StartCoroutine(Tremble(bodyText.rectTransform, 0.2f, 1f));
                    }
                }
                else if (!string.IsNullOrEmpty(full) && !string.IsNullOrEmpty(line.speaker))
                {
                    speakerLife?.Punch(0.02f);
                }
                float shown = 0f;
                // 句読点のあとは一拍おく。
                float hold = 0f;
                int voiced = 0;
                bool skipped = false;
                // Shouts use a huge rate so the whole text appears in one step. Other lines floor
                // the speed multiplier at 0.1, so a speed of 0 still types at 4.2 characters per
                // second.
                float cps = line.shout ? 100000f : charsPerSecond * Mathf.Max(0.1f, line.speed);
                // shown is fractional and builds up across frames; a character appears only once
                // the count passes its index.
                while (shown < full.Length)
                {
                    if (AdvancePressed(true))
                    {
                        skipped = true;
                        break;
                    }
                    float dt = Time.unscaledDeltaTime;
                    // While a punctuation pause is pending, reveal stops and that time is not
                    // counted toward new characters.
                    if (hold > 0f)
                    {
                        hold -= dt;
                        yield return null;
                        continue;
                    }
                    float before = shown;
                    shown = Mathf.Min(full.Length, shown + cps * dt);
                    int from = Mathf.FloorToInt(before);
                    int to = Mathf.FloorToInt(shown);
                    // Every character that appears this frame adds its pause, so a "!?" revealed
                    // in a single frame holds for 0.56 s.
                    for (int i = from; i < to && i < full.Length; i++)
                    {
                        char ch = full[i];
                        if (!line.shout)
                        {
                            hold += PauseAfter(ch, i == full.Length - 1);
                        }
                        voiced++;
                    }
                    // Shows only whole characters; the fraction carries over to the next frame.
                    bodyText.text = full.Substring(0, Mathf.Min(full.Length, Mathf.FloorToInt(shown)));
                    yield return null;
                }
                bodyText.text = full;
                if (skipped)
                {
                    // 早送りの押下を次の待ちで拾わないよう、1フレーム置く。
                    yield return null;
                }
                // Choice lines never wait for a separate advance; confirming a choice ends the
                // line.
                if (choice && choiceText != null)
                {
                    // The first choice is preselected on every choice line.
                    int selected = 0;
                    choiceText.gameObject.SetActive(true);
                    while (true)
                    {
                        StringBuilder sb = new StringBuilder();
                        for (int i = 0; i < line.choices.Count; i++)
                        {
                            if (i > 0)
                            {
                                sb.Append("　　");
                            }
                            if (i == selected)
                            {
                                sb.Append("<color=#C9302C>［</color>").Append(line.choices[i])
                                  .Append("<color=#C9302C>］</color>");
                            }
                            else
                            {
                                sb.Append("<color=#B9B2A6>").Append(line.choices[i]).Append("</color>");
                            }
                        }
                        choiceText.text = sb.ToString();
                        // The text is rebuilt every frame, so a change of selection shows on the
                        // next frame.
                        int move = ChoiceMove();
                        if (move != 0)
                        {
                            // Wraps around both ends: with three choices, moving left from 0 gives
                            // (0 - 1 + 3) % 3 = 2.
                            selected = (selected + move + line.choices.Count) % line.choices.Count;
                        }
                        int hit = HoveredChoice(line.choices, selected);
                        Mouse mouse = Mouse.current;
                        // Hover takes over only when the mouse has moved, so a resting pointer
                        // does not undo arrow-key moves.
                        if (hit >= 0 && mouse != null && mouse.delta.ReadValue().sqrMagnitude > 0f)
                        {
                            selected = hit;
                        }
                        // Keys and the pad button confirm the current selection anywhere; a click
                        // confirms only when it lands on a choice, and picks that choice.
                        if (AdvancePressed(false) ||
                            (hit >= 0 && mouse != null && mouse.leftButton.wasPressedThisFrame))
                        {
                            LastChoice = selected;
                            break;
                        }
                        yield return null;
                    }
                    choiceText.gameObject.SetActive(false);
                    // 一息おいて、次の行を打つ。
                    yield return null;
                    continue;
                }
                // 押されるまで待つ。
                while (!AdvancePressed(true))
                {
                    yield return null;
                }
                // wasPressedThisFrame stays true for the rest of the frame, so without this wait
                // the same press would skip the next line's typing.
                yield return null;
            }
            // Fades the loops out and closes the panel before onDone, so a caller that calls Show
            // again from onDone starts on a closed panel.
            EndScene();
            root.SetActive(false);
            IsOpen = false;
            _routine = null;
            onDone?.Invoke();
        }

        /// <summary>
        /// Matches the listed comma, stop, exclamation, question, ellipsis and bracket characters.
        /// It includes the brackets, which PauseAfter gives no pause.
        /// </summary>
        private static bool IsPunct(char ch)
        {
            return "、。！？…,.!?「」".IndexOf(ch) >= 0;
        }

        /// <summary>文字のあとに置く間（秒）。最後の文字には置かない。</summary>
        private static float PauseAfter(char ch, bool last)
        {
            // Nothing follows the last character, so the line ends without a trailing hold.
            if (last)
            {
                return 0f;
            }
            // Longer pauses follow stronger breaks: 0.14 s after a comma, 0.22 s after a period,
            // 0.28 s after ! or ?, 0.30 s after an ellipsis and 0.20 s at a line break. "Yes. No"
            // holds 0.22 s after the period.
            switch (ch)
            {
                case ',':
                case '、':
                    return 0.14f;
                case '.':
                case '。':
                    return 0.22f;
                case '!':
                case '?':
                case '！':
                case '？':
                    return 0.28f;
                case '…':
                    return 0.30f;
                case '\n':
                    return 0.20f;
                default:
                    return 0f;
            }
        }

        /// <summary>台詞欄全体を揺らす。最初に大きく、減衰する。</summary>
        private IEnumerator Shake(float duration, float amplitudeX, float amplitudeY)
        {
            // Shakes the panel root; a root without a RectTransform is left still.
            RectTransform rect = root.GetComponent<RectTransform>();
            if (rect == null)
            {
                yield break;
            }
            Vector2 origin = rect.anchoredPosition;
            float t = 0f;
            while (t < duration)
            {
                t += Time.unscaledDeltaTime;
                // Decay reaches exp(-6), about 0.25% of full amplitude, at the end of the
                // duration, so the final snap back is barely visible.
                float factor = Mathf.Exp(-6f * t / duration);
                float dx = Random.Range(-1f, 1f) * amplitudeX;
                float dy = Random.Range(-1f, 1f) * amplitudeY;
                rect.anchoredPosition = origin + new Vector2(dx, dy) * factor;
                yield return null;
            }
            // Restores the starting position exactly, since the random offsets do not return to
            // zero on their own.
            rect.anchoredPosition = origin;
        }

        /// <summary>渡した矩形を上下に小刻みに震わせる。</summary>
        private IEnumerator Tremble(RectTransform rect, float duration, float amplitude)
        {
            // The origin is read when the coroutine starts, and the rect returns to it at the end;
            // Run stops this coroutine before re-laying out the body text.
            Vector2 origin = rect.anchoredPosition;
            float t = 0f;
            while (t < duration)
            {
                t += Time.unscaledDeltaTime;
                // The sign flips every 0.04 s, so a 0.2 s tremble gives five alternating up and
                // down steps of the given amplitude.
                float dy = (Mathf.FloorToInt(t / 0.04f) % 2 == 0 ? 1f : -1f) * amplitude;
                rect.anchoredPosition = origin + new Vector2(0f, dy);
                yield return null;
            }
            rect.anchoredPosition = origin;
        }

        /// <summary>
        /// Hides the panel and choice row at load and clears the shared open flag; the null checks
        /// let Awake run before Configure has filled these fields.
        /// </summary>
        private void Awake()
        {
            if (choiceText != null)
            {
                choiceText.gameObject.SetActive(false);
            }
            if (root != null)
            {
                root.SetActive(false);
            }
            IsOpen = false;
        }
    }
}
