using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Selects the items inside a box dragged out with the pointer, from the interactions that the
    /// views on top pass down to it.
    /// </summary>
    public class UIBoxSelection : MonoBehaviour, IPassDownInteractionHandler
    {
        private Vector2 boxStart;

        /// <summary>
        /// A press starts the box; each drag and the release select the keyframes of this view's
        /// rows inside it (a press without a drag selects none).
        /// </summary>
        public void HandleInteraction(EventTriggerType triggerType, PointerEventData eventData)
        {
            if (triggerType == EventTriggerType.PointerDown)
            {
                boxStart = eventData.position;
                return;
            }
            if (triggerType == EventTriggerType.BeginDrag)
            {
                return;
            }
            AnimationKeyframesView_Graph graph = GetComponent<AnimationKeyframesView_Graph>();
            List<ISelectable> inside = new List<ISelectable>();
            ConsolidatedTrackKeyframesView[] rows = GetComponentsInChildren<ConsolidatedTrackKeyframesView>();
            foreach (ConsolidatedTrackKeyframesView row in rows)
            {
                if (!row.gameObject.activeInHierarchy || row.keyframes == null)
                {
                    continue;
                }
                Vector2 from = InRow(row, boxStart), to = InRow(row, eventData.position);
                Vector2 min = new Vector2(Mathf.Min(from.x, to.x), Mathf.Min(from.y, to.y)), max = new Vector2(Mathf.Max(from.x, to.x), Mathf.Max(from.y, to.y));
                for (int frame = 0; frame < row.keyframes.Length; frame++)
                {
                    if (row.keyframes[frame] == null || frame * row.xSpacing < min.x || frame * row.xSpacing > max.x)
                    {
                        continue;
                    }
                    // In the graph a key sits at its value's height; elsewhere its square is drawn
                    // from the row's bottom.
                    MovementKeyframe movement = row.keyframes[frame] as MovementKeyframe;
                    bool yInside = graph != null && movement != null
                        ? movement.Movement >= graph.GetMovementFromYPositionInRect(min.y) && movement.Movement <= graph.GetMovementFromYPositionInRect(max.y)
                        : min.y <= (row.keyframeWidth + row.visualSizeOffset) / 2f && max.y >= (row.keyframeWidth + row.visualSizeOffset) / 2f;
                    if (yInside)
                    {
                        inside.AddRange(row.dataProvider.GetSelectablesForFrame(row, frame));
                    }
                }
            }
            IReadOnlyList<ISelectable> previous = StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection;
            StudioSelectionManager.Instance.KeyframeSelectionSet.SetSelection(inside);
            AnimationKeyframesView.RedrawSelectionChange(previous);
        }

        /// <summary>
        /// A screen point in a row, from its bottom-left corner (the clip's start).
        /// </summary>
        private static Vector2 InRow(ConsolidatedTrackKeyframesView row, Vector2 screenPoint)
        {
            RectTransform rect = row.transform as RectTransform;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, screenPoint, null, out Vector2 local);
            return local - new Vector2(rect.rect.x, rect.rect.y);
        }
    }
}
