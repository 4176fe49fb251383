// Stand-in for the Thread Ninja engine add-on's MonoBehaviour extensions (namespace CielaSpike):
// starting a coroutine on a worker thread.
using System.Collections;
using UnityEngine;

namespace CielaSpike
{
    public static class ThreadNinjaMonoBehaviourExtensions
    {
        public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine, out Task task)
        {
            task = new Task(routine);
            return behaviour.StartCoroutine(task);
        }
    }
}
