using UnityEngine;

namespace DranoBex.Runtime.Coroutine
{
    /// <summary>
    /// isDone becomes true once progress reaches 1 or more; a coroutine that yields this waits until then.
    /// </summary>
    public class MyCustomAsyncOperation : UnityEngine.CustomYieldInstruction
    {
        public float progress { get => _progress; protected set => _progress = value; }
        public bool isDone => _progress >= 1f;
        public override bool keepWaiting => !isDone;

        float _progress = 0f;

    }
}
