/*
 * Polls a condition once per Task.Yield until it holds or the summed wall-clock time reaches the
 * timeout in seconds, then logs a Unity warning with the optional error text if it still fails.
 */
using System;
using System.Threading.Tasks;
using DranoBex.Runtime.Type.Base;

namespace DranoBex.Runtime.MacroLibrary
{
    public static class MacroAsync
    {
        public static async Task WaitUntil(Func<bool> condition, Func<string> errorContent = null,
            float timeout = 10f)
        {
            float elapsed = 0f;
            var stamp = new TimingStamp(DateTime.Now);
            while (!condition() && elapsed < timeout)
            {
                await Task.Yield();
                // Only the gap since the last stamp is added, so elapsed is a running total.
                elapsed += (float)(DateTime.Now - stamp.Datetime).TotalSeconds;
                stamp = new TimingStamp(DateTime.Now);
            }

            // The condition is checked again here, so it runs one extra time after the loop.
            if (!condition())
            {
                UnityEngine.Debug.LogWarning("文件操作等待超时 " + errorContent?.Invoke());
            }
        }
    }
}
