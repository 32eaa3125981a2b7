// A stand-in for the Unity engine: uGUI graphics, text and selectables, the event system (selection,
// arrow-key navigation, Enter/Space submit), TextMeshPro text and sprite UVs. No layout engine and no
// renderer: meshes are built into a VertexHelper and kept. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class UIBehaviour : MonoBehaviour { }

    /// <summary>Holds the selection; arrow keys follow the selected Selectable's navigation, Enter/Space submit its Button.</summary>
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        GameObject _selected;

        public GameObject currentSelectedGameObject => _selected;

        void OnEnable() => current = this;

        void OnDisable()
        {
            if (current == this) current = null;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (_selected == selected) return;
            // Unity also sends OnDeselect to the previous selection. This stub makes no deselect
            // call.
            _selected = selected;
            if (selected == null) return;
            foreach (var h in selected.GetComponents<ISelectHandler>()) h.OnSelect(new BaseEventData(this));
        }

        void Update()
        {
            var kb = Keyboard.current;
            var sel = _selected != null ? _selected.GetComponent<UI.Selectable>() : null;
            if (kb == null || sel == null) return;
            var nav = sel.navigation;
            // The selectOn fields are read whatever the navigation mode. In Automatic mode, Unity
            // ignores these fields and finds neighbours by layout.
            var next = kb.upArrowKey.wasPressedThisFrame ? nav.selectOnUp
                : kb.downArrowKey.wasPressedThisFrame ? nav.selectOnDown
                : kb.leftArrowKey.wasPressedThisFrame ? nav.selectOnLeft
                : kb.rightArrowKey.wasPressedThisFrame ? nav.selectOnRight : null;
            if (next != null && next.isActiveAndEnabled)
            {
                SetSelectedGameObject(next.gameObject);
                return;
            }
            if ((kb.enterKey.wasPressedThisFrame || kb.numpadEnterKey.wasPressedThisFrame || kb.spaceKey.wasPressedThisFrame)
                && sel is UI.Button button && button.IsInteractable() && button.isActiveAndEnabled)
                button.onClick.Invoke();
        }
    }
}

namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public static class GameObjectComponentsExtensions
    {
        public static T[] GetComponents<T>(this GameObject go) => go.components.OfType<T>().ToArray();
    }
}

namespace UnityEngine.UI
{
    public sealed class VertexHelper
    {
        readonly List<Vector3> _positions = new List<Vector3>();
        readonly List<int> _indices = new List<int>();
        public int currentVertCount => _positions.Count;
        public int currentIndexCount => _indices.Count;
        public void Clear() { _positions.Clear(); _indices.Clear(); }
        /// <summary>
        /// Only positions are kept; colour and uv0 are dropped, unlike Unity's VertexHelper.
        /// </summary>
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) => _positions.Add(position);
        public void AddTriangle(int idx0, int idx1, int idx2) => _indices.AddRange(new[] { idx0, idx1, idx2 });
    }

    [RequireComponent(typeof(RectTransform))]
    public class Graphic : UIBehaviour
    {
        internal bool dirty = true;

        /// <summary>The mesh built at the last rebuild.</summary>
        public VertexHelper mesh { get; } = new VertexHelper();
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        public void SetVerticesDirty() => dirty = true;
        public Rect GetPixelAdjustedRect() => rectTransform.rect;

        internal void Rebuild()
        {
            dirty = false;
            OnPopulateMesh(mesh);
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var r = GetPixelAdjustedRect();
            vh.AddVert(new Vector3(r.xMin, r.yMin, 0f), color, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax, 0f), color, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax, 0f), color, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin, 0f), color, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
    }

    public class MaskableGraphic : Graphic { }

    /// <summary>
    /// Sprite, type and fill settings don't reach the mesh here. Image keeps Graphic's plain quad,
    /// unlike Unity.
    /// </summary>
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        Sprite _sprite;
        public Sprite sprite { get => _sprite; set { _sprite = value; SetVerticesDirty(); } }
        public Sprite overrideSprite => _sprite;
        public bool preserveAspect { get; set; }
        public float fillAmount { get; set; } = 1f;
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
    }

    /// <summary>No layout engine: it finds nothing under a point.</summary>
    public class GraphicRaycaster : UIBehaviour { }

    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public float pixelsPerUnit => 1f;
        public TextGenerator cachedTextGeneratorForLayout { get; } = new TextGenerator();
        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings { richText = true };
    }

    public class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; }
        public Vector2 effectDistance { get; set; }
    }

    public struct Navigation
    {
        public enum Mode { None, Horizontal, Vertical, Automatic, Explicit }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Navigation navigation { get; set; }
        public bool IsInteractable() => interactable;
    }

    public class Button : Selectable
    {
        public sealed class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }
}

namespace UnityEngine.Sprites
{
    public static class DataUtility
    {
        /// <summary>The whole texture: (0, 0, 1, 1).</summary>
        public static Vector4 GetOuterUV(Sprite sprite) => new Vector4(0f, 0f, 1f, 1f);
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TMP_TextInfo
    {
        public int characterCount;
    }

    public class TMP_Text : MaskableGraphic
    {
        string _text = "";

        /// <summary>
        /// Setting text here recounts characters at once. Unity's TextMeshPro updates textInfo only
        /// at its next mesh rebuild.
        /// </summary>
        public string text { get => _text; set { _text = value ?? ""; ForceMeshUpdate(); } }
        public int maxVisibleCharacters { get; set; } = 99999;
        public float fontSize { get; set; } = 36f;
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
        public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();
        /// <summary>Lines of 1.2 × the font size.</summary>
        public float preferredHeight => (_text.Count(ch => ch == '\n') + 1) * fontSize * 1.2f;

        /// <summary>Parses the text: the characters left once rich-text tags are taken out.</summary>
        public void ForceMeshUpdate() => textInfo.characterCount = Engine.StripTags(_text).Length;

        internal string VisibleText
        {
            get
            {
                var plain = Engine.StripTags(_text);
                return plain.Substring(0, Mathf.Clamp(maxVisibleCharacters, 0, plain.Length));
            }
        }
    }

    public sealed class TextMeshProUGUI : TMP_Text { }
}
