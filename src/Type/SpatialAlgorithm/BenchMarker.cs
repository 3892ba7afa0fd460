/*
 * Times a Unity-event callback: RunTest starts one Stopwatch, invokes CodeSnippet m_Iterations
 * times, then logs the total and average elapsed milliseconds.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Events;

namespace DranoBex.Runtime.Type.SpatialAlgorithm
{
    public class BenchMarker : MonoBehaviour
    {
        [Range(1, 100000), 
            SerializeField, 
            Tooltip("执行次数")]
            private int m_Iterations = 1;

        public UnityEvent CodeSnippet;
        public void RunTest()
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            for (int i = 0; i < m_Iterations; i++)
            {
                CodeSnippet?.Invoke();
            }

            stopwatch.Stop();
            // The average uses integer division, so it is truncated: 5 ms over 10 runs logs 0 ms.
            UnityEngine.Debug.Log($"本次测试执行{m_Iterations}次，共耗时{stopwatch.ElapsedMilliseconds}ms，平均耗时{stopwatch.ElapsedMilliseconds / m_Iterations}ms");
        }
    }
}
