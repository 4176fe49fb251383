// Stand-in for the Input System's ReadOnlyArray: a read-only view of an array.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] array;

        public ReadOnlyArray(TValue[] array)
        {
            this.array = array;
        }

        /// <summary>
        /// Unlike the Input System's ReadOnlyArray, whose Count is 0 for a default or null-array
        /// instance, this stub throws here.
        /// </summary>
        public int Count => array.Length;
        public TValue this[int index] => array[index];
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)array).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => array.GetEnumerator();
    }
}
