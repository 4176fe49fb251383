// Stand-in for the game engine's Component: a part of a GameObject.
namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; private set; }

        public Transform transform => gameObject.transform;

        internal void Attach(GameObject owner)
        {
            gameObject = owner;
            // The name is copied once here; in the engine, a component's name always follows its
            // object's name.
            name = owner.name;
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }
    }
}
