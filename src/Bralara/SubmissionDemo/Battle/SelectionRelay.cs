/*
 * Joins pointer hover to selection. Hovering an interactable object selects it in the EventSystem.
 * Every OnSelect, whether from hover, keyboard navigation or code, is forwarded to onSelected.
 * Attach reuses a relay already on the object and replaces its callback rather than stacking a
 * second one.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bralara.SubmissionDemo.Battle
{
    /// <summary>
    /// マウスが乗ったらその場で選択にし、選択されたことを onSelected で知らせる。
    /// キー操作とマウス操作で同じ選択の流れを通すための中継。
    /// </summary>
    public sealed class SelectionRelay : MonoBehaviour, IPointerEnterHandler, ISelectHandler
    {
        public Action<SelectionRelay> onSelected;

        Selectable _selectable;

        void Awake()
        {
            // This is null when the object has no Selectable; hover then always selects.
            _selectable = GetComponent<Selectable>();
        }

        // 押せない button には乗っても選択を移さない
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_selectable != null && !_selectable.IsInteractable()) return;
            // Selecting the object triggers OnSelect below, so hover reaches the same callback as
            // keyboard moves.
            EventSystem.current?.SetSelectedGameObject(gameObject);
        }

        public void OnSelect(BaseEventData eventData)
        {
            onSelected?.Invoke(this);
        }

        public static SelectionRelay Attach(GameObject go, Action<SelectionRelay> onSelected)
        {
            var inst = go.GetComponent<SelectionRelay>();
            if (inst == null) inst = go.AddComponent<SelectionRelay>();
            // Assigning the callback replaces any earlier one, so each object has only one
            // listener.
            inst.onSelected = onSelected;
            return inst;
        }
    }
}
