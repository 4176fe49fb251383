// Stand-in for the game engine's RectTransform: the Transform of a UI object, a rectangle of
// sizeDelta around its pivot (anchored at a point, so the size is sizeDelta). A change of size or
// pivot is told to the object's UIBehaviours, as the engine does.
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        private Vector2 _sizeDelta;
        private Vector2 _pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition { get; set; }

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
                anchoredPosition = rectTransform.anchoredPosition;
                _sizeDelta = rectTransform._sizeDelta;
                _pivot = rectTransform._pivot;
            }
        }
    }
}
