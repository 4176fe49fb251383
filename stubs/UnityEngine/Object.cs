// Stand-in for the game engine's UnityEngine.Object: names, destruction (== null once destroyed),
// FindObjectOfType, Instantiate and Destroy, for the members the project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        public static implicit operator bool(Object obj)
        {
            return !IsNull(obj);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        private static bool IsNull(Object obj)
        {
            return ReferenceEquals(obj, null) || obj.destroyed;
        }

        public static void Destroy(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            if (obj is GameObject gameObject)
            {
                gameObject.DestroyNow();
            }
            else if (obj is Component component)
            {
                component.gameObject.RemoveComponent(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            Destroy(obj);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject gameObject in GameObject.all.ToList())
            {
                if (!gameObject.activeInHierarchy)
                {
                    continue;
                }
                T found = gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
        }

        /// <summary>
        /// Copies the object with its children and components, as the engine does: serialized
        /// fields are copied, and references into the copied hierarchy point at the copies.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject sourceRoot = original is GameObject g ? g : (original as Component).gameObject;
            var map = new Dictionary<object, object>();
            GameObject copyRoot = sourceRoot.CopyHierarchy(parent, map);
            foreach (var pair in map.ToList())
            {
                // Transforms are copied by CopyHierarchy; copying their fields would share the
                // source's children.
                if (pair.Key is Component source && !(source is Transform))
                {
                    CopyFields(source, (Component)pair.Value, map);
                }
            }
            copyRoot.AwakeHierarchy();
            return (T)map[original];
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null);
        }

        /// <summary>
        /// The fields the engine serializes, and so copies: a script's public and [SerializeField]
        /// fields, and the stand-in components' own settings; not readonly or [NonSerialized] ones
        /// (the stand-in's lifecycle state).
        /// </summary>
        private static bool Serialized(FieldInfo field)
        {
            return !field.IsInitOnly && !field.IsNotSerialized &&
                (field.IsPublic || field.IsDefined(typeof(SerializeField)) || field.DeclaringType.Assembly == typeof(Object).Assembly);
        }

        private static void CopyFields(Component source, Component copy, Dictionary<object, object> map)
        {
            for (Type type = source.GetType(); type != null && type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(field))
                    {
                        continue;
                    }
                    object value = field.GetValue(source);
                    if (value != null && map.TryGetValue(value, out object mapped))
                    {
                        value = mapped;
                    }
                    else if (value is System.Collections.IList list && value.GetType().IsGenericType)
                    {
                        // A serialized list is copied, its references to the copied hierarchy mapped.
                        var listCopy = (System.Collections.IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in list)
                        {
                            listCopy.Add(item != null && map.TryGetValue(item, out object mappedItem) ? mappedItem : item);
                        }
                        value = listCopy;
                    }
                    field.SetValue(copy, value);
                }
            }
        }
    }
}
