// Stand-in for the game engine's Events.UnityEvent<T0>: a list of listeners called with a value.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public class UnityEvent<T0>
    {
        private readonly List<System.Action<T0>> listeners = new List<System.Action<T0>>();

        public void AddListener(System.Action<T0> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (System.Action<T0> listener in listeners.ToArray())
            {
                listener(arg0);
            }
        }
    }
}
