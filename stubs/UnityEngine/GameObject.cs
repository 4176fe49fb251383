// Stand-in for the game engine's GameObject: a named holder of components with an active state
// and a transform; adding a component runs its Awake and OnEnable as the engine does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();

        private readonly List<Component> components = new List<Component>();
        private bool active = true;

        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.Attach(this);
            components.Add(transform);
            all.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public GameObject gameObject => this;

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                return ReplaceTransform();
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.Attach(this);
            components.Add(component);
            if (activeInHierarchy && component is MonoBehaviour behaviour)
            {
                behaviour.RunAwake();
            }
            return component;
        }

        /// <summary>
        /// A UI object's Transform is a RectTransform: adding one takes the Transform's place, with
        /// its parent, children and local position, as the engine does.
        /// </summary>
        private RectTransform ReplaceTransform()
        {
            if (transform is RectTransform existing)
            {
                return existing;
            }
            var rectTransform = new RectTransform();
            rectTransform.Attach(this);
            rectTransform.TakePlaceOf(transform);
            components[components.IndexOf(transform)] = rectTransform;
            transform = rectTransform;
            return rectTransform;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault(c => !(c as Object).destroyed);
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().Where(c => !(c as Object).destroyed).ToArray();
        }

        /// <summary>
        /// This stub also searches inactive objects, including this one. The engine's
        /// GetComponentInChildren&lt;T&gt;() without includeInactive returns only components on
        /// active objects.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            if (found != null)
            {
                return found;
            }
            foreach (Transform child in transform)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        /// <summary>
        /// This stub also gathers components from inactive objects. The engine's
        /// GetComponentsInChildren&lt;T&gt;() leaves those out unless includeInactive is true.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>(GetComponents<T>());
            foreach (Transform child in transform)
            {
                found.AddRange(child.gameObject.GetComponentsInChildren<T>());
            }
            return found.ToArray();
        }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            active = value;
            if (!wasActive && activeInHierarchy)
            {
                AwakeHierarchy();
            }
            else if (wasActive && !activeInHierarchy)
            {
                DisableHierarchy();
            }
        }

        internal void AwakeHierarchy()
        {
            if (!activeInHierarchy)
            {
                return;
            }
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                behaviour.RunAwake();
            }
            foreach (Transform child in transform.ToList())
            {
                child.gameObject.AwakeHierarchy();
            }
        }

        private void DisableHierarchy()
        {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                behaviour.RunDisable();
            }
            foreach (Transform child in transform.ToList())
            {
                if (child.gameObject.activeSelf)
                {
                    child.gameObject.DisableHierarchy();
                }
            }
        }

        internal IEnumerable<MonoBehaviour> Behaviours => components.OfType<MonoBehaviour>();

        internal void RemoveComponent(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                behaviour.RunDestroy();
            }
            component.destroyed = true;
            components.Remove(component);
        }

        internal void DestroyNow()
        {
            foreach (Transform child in transform.ToList())
            {
                child.gameObject.DestroyNow();
            }
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                behaviour.RunDestroy();
            }
            foreach (Component component in components)
            {
                component.destroyed = true;
            }
            transform.SetParent(null);
            destroyed = true;
            all.Remove(this);
        }

        internal GameObject CopyHierarchy(Transform parent, Dictionary<object, object> map)
        {
            var copy = new GameObject(name);
            if (transform is RectTransform)
            {
                copy.ReplaceTransform();
            }
            copy.active = active;
            copy.transform.CopyFrom(transform);
            copy.transform.SetParent(parent, false);
            map[this] = copy;
            map[transform] = copy.transform;
            foreach (Component component in components)
            {
                if (component is Transform)
                {
                    continue;
                }
                var componentCopy = (Component)Activator.CreateInstance(component.GetType(), true);
                componentCopy.Attach(copy);
                copy.components.Add(componentCopy);
                map[component] = componentCopy;
            }
            foreach (Transform child in transform)
            {
                child.gameObject.CopyHierarchy(copy.transform, map);
            }
            return copy;
        }

        public static void DestroyAll()
        {
            foreach (GameObject gameObject in all.ToList())
            {
                if (gameObject.transform.parent == null)
                {
                    gameObject.DestroyNow();
                }
            }
        }
    }
}
