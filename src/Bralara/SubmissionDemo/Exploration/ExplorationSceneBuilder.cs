/*
 * Builds the exploration demo at Awake from blank sprites and the built-in font. It makes the
 * player, three event marks, a follow camera, an event system, and one canvas holding the HUD, the
 * dialogue view and the overlay. Each Configure call takes references that must already exist, so
 * every part is built before the call that receives it. The controller comes last: it is
 * configured with the player, two marks, dialogue, HUD and overlay, then given its talks and the
 * rest mark.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Bralara.SubmissionDemo.Exploration
{
    /// <summary>
    /// 探索シーンを組む。プレイヤー・目印・HUD・オーバーレイ・会話・カメラを作り、コントローラへ渡す。
    /// 　絵は無地の仮置き、音は無し。
    /// </summary>
    public sealed class ExplorationSceneBuilder : MonoBehaviour
    {
        private Font _font;

        private void Awake()
        {
            // The legacy built-in font. Label reads _font, so this must run before any Label call.
            _font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            // Blank textures in three sizes: a 400x800 portrait, a 240x320 card and a 128x128
            // dial.
            Sprite face = Blank(400, 800), card = Blank(240, 320), dial = Blank(128, 128);

            DemoPlayer player = new GameObject("Player").AddComponent<DemoPlayer>();
            // The marks stand in a row, 10 apart: the base, the school, the park.
            DemoEventMark markRest = Mark("MarkRest", -10f), markR = Mark("MarkR", 0f), markL = Mark("MarkL", 10f);
            // Tagged MainCamera, so Camera.main finds it.
            GameObject cam = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            cam.AddComponent<DemoFollowCamera>().SetTarget(player.transform);

            new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem), typeof(UnityEngine.InputSystem.UI.InputSystemUIInputModule));
            Transform canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;

            // HUD: the party row at the top right, the dial and time at the top left, the toast at the bottom.
            Transform hudRoot = DemoPartyHud.Rect(canvas, "HudCanvas", 0f, 0f, 1920f, 1080f);
            DemoPartyHud hud = hudRoot.gameObject.AddComponent<DemoPartyHud>();
            var slots = new List<PartyCardStyle>();
            string[] members = { "主人公", "少年A", "少年F" };
            // Three cards 240 wide, placed 260 apart at offsets 0, 260 and 520, so neighbours have
            // a gap of 20.
            for (int i = 0; i < members.Length; i++)
                slots.Add(new PartyCardStyle { memberName = members[i], card = card, boxOffset = new Vector2(260f * i, 0f), boxSize = new Vector2(240f, 320f) });
            RectTransform party = DemoPartyHud.Rect(hudRoot, "Party", 0f, 24f, 0f, 160f);
            // Both anchors move to the HUD's top-right corner.
            party.anchorMin = party.anchorMax = new Vector2(1f, 1f);
            // A 160x160 dial, with a thin 8x64 hand rect inside it.
            Image dialImage = DemoPartyHud.Img(hudRoot, "Dial", dial, new Vector2(24f, 24f), new Vector2(160f, 160f));
            RectTransform hand = DemoPartyHud.Rect(dialImage.transform, "Hand", 76f, 16f, 8f, 64f);
            // Objective and toast are Text children of their own panels, sized to match them.
            Text objective = Label(DemoPartyHud.Img(hudRoot, "ObjectivePanel", null, new Vector2(24f, 200f), new Vector2(720f, 56f)).transform,
                "Objective", 16f, 0f, 700f, 56f, 28, TextAnchor.MiddleLeft);
            Text toast = Label(DemoPartyHud.Img(hudRoot, "ToastPanel", null, new Vector2(560f, 960f), new Vector2(800f, 64f)).transform,
                "Toast", 0f, 0f, 800f, 64f, 28, TextAnchor.MiddleCenter);
            // Only the Deadline label starts with text; the Time label starts empty.
            hud.Configure(party, 0.5f, slots, dialImage, dial, dial,
                Label(hudRoot, "Time", 200f, 40f, 200f, 60f, 44, TextAnchor.MiddleLeft), hand, objective,
                Label(hudRoot, "Deadline", 200f, 104f, 300f, 40f, 28, TextAnchor.MiddleLeft, "期限切れ"), toast, _font, _font, dial);

            // Dialogue: the protagonist on the left listens, the partner on the right speaks; hidden until a talk opens.
            GameObject talkRoot = DemoPartyHud.Rect(canvas, "Dialogue", 0f, 0f, 1920f, 1080f).gameObject;
            // The view sits on the canvas, as its root is hidden between talks.
            DemoDialogueView dialogue = canvas.gameObject.AddComponent<DemoDialogueView>();
            // The listener gets the blank face; the speaker is created with no sprite.
            LivePortraitImage listener = Portrait(talkRoot.transform, "Listener", face), speaker = Portrait(talkRoot.transform, "Speaker", null);
            // The frame is mirrored around its centre when the protagonist speaks.
            RectTransform frame = DemoPartyHud.Img(talkRoot.transform, "Frame", null, new Vector2(960f, 580f), new Vector2(1920f, 500f)).rectTransform;
            frame.pivot = new Vector2(0.5f, 1f);
            dialogue.Configure(talkRoot, listener, speaker,
                Label(talkRoot.transform, "Name", 970f, 615f, 300f, 56f, 34, TextAnchor.MiddleLeft),
                Label(talkRoot.transform, "Body", 214f, 712f, 1310f, 180f, 34, TextAnchor.UpperLeft),
                Label(talkRoot.transform, "Hint", 1400f, 1030f, 480f, 40f, 24, TextAnchor.MiddleRight),
                Label(talkRoot.transform, "Choice", 300f, 768f, 1072f, 84f, 34, TextAnchor.MiddleCenter),
                frame, Label(talkRoot.transform, "Buttons", 1330f, 884f, 560f, 40f, 24, TextAnchor.MiddleRight, "Enter　次へ"),
                face, face, face);
            // Hidden only after everything under it is built and handed to the dialogue view.
            talkRoot.SetActive(false);

            // Overlay: fade, titles and the end plate over everything, and the button back to the selection screen.
            Transform overRoot = DemoPartyHud.Rect(canvas, "Overlay", 0f, 0f, 1920f, 1080f);
            DemoOverlay overlay = overRoot.gameObject.AddComponent<DemoOverlay>();
            GameObject back = DemoPartyHud.Rect(overRoot, "ReturnToMenu", 1680f, 1010f, 216f, 50f).gameObject;
            back.AddComponent<Image>();
            // Three components on one object: the Image the Button draws on, the Button, and
            // DemoReturnButton, whose ReturnToMenu becomes the click handler.
            back.AddComponent<Button>().onClick.AddListener(back.AddComponent<DemoReturnButton>().ReturnToMenu);
            Label(back.transform, "Label", 0f, 0f, 216f, 50f, 24, TextAnchor.MiddleCenter, "選択画面へ　Esc");
            overlay.Configure(DemoPartyHud.Img(overRoot, "Fade", null, Vector2.zero, new Vector2(1920f, 1080f)),
                Label(overRoot, "Title", 160f, 170f, 1600f, 100f, 52, TextAnchor.MiddleCenter),
                Label(overRoot, "Subtitle", 160f, 290f, 1600f, 120f, 32, TextAnchor.MiddleCenter),
                Label(overRoot, "Hint", 160f, 960f, 1600f, 60f, 26, TextAnchor.MiddleCenter),
                Label(overRoot, "Caption", 160f, 880f, 1600f, 60f, 30, TextAnchor.MiddleCenter));
            // The end plate holds a portrait on the left and, to its right, three 120-wide member
            // cards 250 apart at offsets 0, 250 and 500. The last card ends at 620, inside the
            // 740-wide row, and the body text sits below the cards.
            Image plate = DemoPartyHud.Img(overRoot, "Plate", null, new Vector2(460f, 420f), new Vector2(1000f, 420f));
            RectTransform cards = DemoPartyHud.Rect(plate.transform, "Cards", 240f, 40f, 740f, 160f);
            for (int i = 0; i < members.Length; i++)
                DemoPartyHud.Img(cards, members[i], card, new Vector2(250f * i, 0f), new Vector2(120f, 160f));
            overlay.ConfigureEndVisuals(plate, DemoPartyHud.Img(plate.transform, "Portrait", face, new Vector2(40f, 30f), new Vector2(180f, 360f)),
                cards, Label(plate.transform, "Body", 240f, 220f, 720f, 160f, 28, TextAnchor.UpperLeft));

            // Made last, because Configure needs the player, the school and park marks, the
            // dialogue, the HUD and the overlay already built; the base mark goes through
            // ConfigureRest instead.
            ExplorationDemoController controller = new GameObject("ExplorationDemo").AddComponent<ExplorationDemoController>();
            controller.Configure(player, markR, markL, dialogue, hud, overlay, face, face, face);
            // Three talks, in the order SetLines takes them, each opening with a line that sets a
            // portrait key. Reply lines hold only a single choice, with no speaker or text, and a
            // few lines set approach, shout or exitProtagonist.
            controller.SetLines(
                new List<DialogueLineData>
                {
                    Say("少年A", "……だれ？　学校には、もう誰もいないよ。", PortraitKey.BoyA),
                    Reply("迎えに来た。いっしょに行こう。"),
                    new DialogueLineData { speaker = "少年A", text = "ほんとに？　置いていかない？", approach = true },
                    Say("少年A", "……わかった。行く。"),
                },
                new List<DialogueLineData>
                {
                    Say("少年F", "来てくれたんだ。きょうまでは、待つつもりだった。", PortraitKey.BoyF),
                    Reply("間に合った。いっしょに行こう。"),
                    new DialogueLineData { speaker = "少年F", text = "うん。行く。", approach = true },
                },
                new List<DialogueLineData>
                {
                    Say("", "公園の前に、少年Fが立っていた。", PortraitKey.BoyFHakobito),
                    new DialogueLineData { speaker = "少年F", text = "おそいよ！　きのうまで、待ってたのに。", shout = true },
                    Reply("ごめん。迎えに来た。"),
                    new DialogueLineData { speaker = "", text = "少年Fは、もう振り向かなかった。", exitProtagonist = true },
                });
            // The rest prompt is one line with two choices: index 0 rests, index 1 declines.
            controller.ConfigureRest(markRest, new List<DialogueLineData>
            {
                new DialogueLineData { text = "拠点だ。少し休もうか。休めば、一日が過ぎる。", choices = new List<string> { "休む", "休まない" } },
            });
        }

        private static Sprite Blank(int w, int h)
        {
            // The sprite covers the whole fresh texture with a centred pivot at 100 pixels per
            // unit, so Blank(400, 800) is 4 by 8 units.
            return Sprite.Create(new Texture2D(w, h), new Rect(0f, 0f, w, h), new Vector2(0.5f, 0.5f), 100f);
        }

        private static DemoEventMark Mark(string name, float x)
        {
            GameObject go = new GameObject(name);
            // Every mark stands at y = 0 and z = 8; only x differs.
            go.transform.position = new Vector3(x, 0f, 8f);
            DemoEventMark mark = go.AddComponent<DemoEventMark>();
            // Each mark is configured with its own object name.
            mark.Configure(name);
            return mark;
        }

        private static LivePortraitImage Portrait(Transform parent, string name, Sprite sprite)
        {
            LivePortraitImage image = DemoPartyHud.Rect(parent, name, 0f, 0f, 400f, 800f).gameObject.AddComponent<LivePortraitImage>();
            image.sprite = sprite;
            // Its live-portrait driver gets the image and nothing else.
            image.gameObject.AddComponent<DemoLivePortrait>().Configure(image, null, null, null, null, null, null);
            return image;
        }

        /// <summary>
        /// An instance method, unlike the other helpers, because it reads _font. value defaults to
        /// an empty label.
        /// </summary>
        private Text Label(Transform parent, string name, float x, float y, float w, float h, int size, TextAnchor anchor, string value = "")
        {
            Text t = DemoPartyHud.Rect(parent, name, x, y, w, h).gameObject.AddComponent<Text>();
            t.font = _font;
            t.fontSize = size;
            t.alignment = anchor;
            t.text = value;
            return t;
        }

        private static DialogueLineData Say(string speaker, string text, PortraitKey portrait = PortraitKey.None)
        {
            // Without a portrait argument, the line keeps PortraitKey.None.
            return new DialogueLineData { speaker = speaker, text = text, portrait = portrait };
        }

        /// <summary>主人公の返事は、選択肢ひとつの行。</summary>
        private static DialogueLineData Reply(string words)
        {
            // No speaker and no text; the single choice holds the words.
            return new DialogueLineData { choices = new List<string> { words } };
        }
    }
}
