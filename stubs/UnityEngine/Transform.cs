// Stand-in for the game engine's Transform: the parent and children of a GameObject, with its
// local position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 position
        {
            get
            {
                // Only adds the parent's position, unlike Unity, which also applies the parent's
                // rotation and scale, so under a parent scaled 2 a local offset of 1 moves the
                // child 1 here and 2 in Unity.
                return parent == null ? localPosition : parent.position + localPosition;
            }
            set
            {
                localPosition = parent == null ? value : value - parent.position;
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
            // Unity also keeps the world rotation and scale; only the position is kept here.
            if (worldPositionStays)
            {
                position = world;
            }
        }

        public void SetAsLastSibling()
        {
            if (parent != null)
            {
                parent.children.Remove(this);
                parent.children.Add(this);
            }
        }

        public void SetSiblingIndex(int index)
        {
            if (parent != null)
            {
                parent.children.Remove(this);
                parent.children.Insert(index, this);
            }
        }

        public int GetSiblingIndex()
        {
            return parent == null ? 0 : parent.children.IndexOf(this);
        }

        internal void TakePlaceOf(Transform other)
        {
            CopyFrom(other);
            foreach (Transform child in other.ToList())
            {
                child.SetParent(this, false);
            }
            Transform oldParent = other.parent;
            other.SetParent(null, false);
            SetParent(oldParent, false);
        }

        internal virtual void CopyFrom(Transform other)
        {
            localPosition = other.localPosition;
            localScale = other.localScale;
            localRotation = other.localRotation;
        }

        internal List<Transform> ToList()
        {
            return new List<Transform>(children);
        }

        public IEnumerator GetEnumerator()
        {
            return ToList().GetEnumerator();
        }
    }
}
