using UnityEngine;

namespace DranoBex.Runtime.Coroutine
{
    /// <summary>
    /// isDone becomes true once progress reaches 1 or more.
    /// </summary>
    public class MyCustomAsyncOperation : AsyncOperation
    {
        /// <summary>
        /// These members hide the base members of the same names instead of overriding them, so
        /// code holding an AsyncOperation reference reads the engine values.
        /// </summary>
        public float progress { get => _progress; protected set => _progress = value; }
        public bool isDone => _progress >= 1f;

        float _progress = 0f;

    }
}
