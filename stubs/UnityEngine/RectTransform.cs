// Stand-in for the game engine's RectTransform: the Transform of a UI object, a rectangle of
// sizeDelta around its pivot, anchored at a point of its parent's rect (anchorMin; the stand-in
// does not stretch between two anchors, so the size is sizeDelta). anchoredPosition is the pivot's
// position from that point. A change of size or pivot is told to the object's UIBehaviours, as the
// engine does.
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        private Vector2 _sizeDelta;
        private Vector2 _pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            get
            {
                return (Vector2)localPosition - AnchorFromParentPivot();
            }
            set
            {
                Vector2 local = value + AnchorFromParentPivot();
                localPosition = new Vector3(local.x, local.y, localPosition.z);
            }
        }

        private Vector2 AnchorFromParentPivot()
        {
            RectTransform parentRect = parent as RectTransform;
            return parentRect == null ? Vector2.zero : new Vector2((anchorMin.x - parentRect.pivot.x) * parentRect.sizeDelta.x, (anchorMin.y - parentRect.pivot.y) * parentRect.sizeDelta.y);
        }

        public Vector2 sizeDelta
        {
            get
            {
                return _sizeDelta;
            }
            set
            {
                _sizeDelta = value;
                DimensionsChanged();
            }
        }

        public Vector2 pivot
        {
            get
            {
                return _pivot;
            }
            set
            {
                _pivot = value;
                DimensionsChanged();
            }
        }

        public Rect rect => new Rect(-_pivot.x * _sizeDelta.x, -_pivot.y * _sizeDelta.y, _sizeDelta.x, _sizeDelta.y);

        private void DimensionsChanged()
        {
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (UIBehaviour behaviour in gameObject.GetComponents<UIBehaviour>().Where(b => b.isActiveAndEnabled))
            {
                behaviour.RunRectTransformDimensionsChange();
            }
        }

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (other is RectTransform rectTransform)
            {
                anchorMin = rectTransform.anchorMin;
                _sizeDelta = rectTransform._sizeDelta;
                _pivot = rectTransform._pivot;
            }
        }
    }
}
