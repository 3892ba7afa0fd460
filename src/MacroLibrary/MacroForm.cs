/*
 * Wraps user32 calls that find the current process's windows, change their show state and list the
 * attached monitors. Window lookups walk every top-level window with EnumWindows and compare each
 * window's owning process id against the cached PID, so the process id is read only once. Monitor
 * lookups run EnumDisplayMonitors, and its callback CollectMonitorInfo appends one MonitorInfoEx
 * per monitor to a shared static list. GetDisplayMonitorsInfo clears and refills that list only
 * when forced or when it is empty, so later calls return the cached results.
 */
#region

using System.Collections.Generic;
using System.Runtime.InteropServices;
using JetBrains.Annotations;
using UnityEngine;
using Debug = UnityEngine.Debug;

#endregion

namespace DranoBex.Runtime.MacroLibrary
{

    #region 窗体及显示器操作

    public static class MacroForm
    {
        /// <summary>
        /// Zero means the process id has not been read yet; PID fills it on first access.
        /// </summary>
        private static uint pid = 0;

        /// <summary>
        /// Lazily caches the current process id: if the first read stores 4120, later reads return
        /// 4120 without another Process call.
        /// </summary>
        public static uint PID => pid == 0
            ? pid = (uint)System.Diagnostics.Process.GetCurrentProcess().Id
            : pid;

        #region 窗口操作

        #region 核心接口

        [DllImport("user32.dll", SetLastError = true)]
        public static extern System.IntPtr FindWindow(System.String lpClassName, System.String lpWindowName);

        /// <summary>
        /// Callback shape for EnumWindows: return true to keep enumerating, false to stop.
        /// </summary>
        public delegate bool WNDENUMPROC(System.IntPtr hwnd, uint lParam);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool EnumWindows(WNDENUMPROC lpEnumFunc, uint lParam);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern System.IntPtr GetParent(System.IntPtr hWnd);

        /// <summary>
        /// Writes the owning process id of hWnd into lpdwProcessId; the callers here ignore the
        /// returned thread id.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(System.IntPtr hWnd, ref uint lpdwProcessId);

        #endregion

        /// <summary>
        /// 获取当前进程的主窗口句柄
        /// </summary>
        /// <returns>窗口句柄，失败返回IntPtr.Zero</returns>
        public static System.IntPtr GetProcessWnd()
        {
            // The callback captures this variable and sets it to the first matching window.
            System.IntPtr ptrWnd = System.IntPtr.Zero;

            // PID is passed as lParam and reaches the callback unchanged, so each top-level window
            // (GetParent returns Zero) is compared against the current process id.
            bool result = EnumWindows((System.IntPtr hWnd, uint lParam) =>
            {
                uint windowPid = 0;

                if (GetParent(hWnd) == System.IntPtr.Zero)
                {
                    GetWindowThreadProcessId(hWnd, ref windowPid);

                    if (windowPid == lParam)
                    {
                        ptrWnd = hWnd;
                        // Returning false stops EnumWindows at the first match, which also makes
                        // EnumWindows itself return false.
                        return false;
                    }
                }

                return true;
            }, PID);

            // EnumWindows returns true when no window matched, so true yields Zero; a false result
            // without a found window is a real failure and also yields Zero. A found window is
            // returned whatever last Win32 error the thread still holds.
            return result || ptrWnd == System.IntPtr.Zero ? System.IntPtr.Zero : ptrWnd;
        }

        /// <summary>
        /// Null when EnumWindows reports failure; an empty list when the process owns no top-level
        /// window.
        /// </summary>
        [CanBeNull]
        public static System.Collections.Generic.List<System.IntPtr> GetAllProcessWnds()
        {
            var ptrWnds = new List<System.IntPtr>();

            bool result = EnumWindows((System.IntPtr hWnd, uint lParam) =>
            {
                uint windowPid = 0;

                if (GetParent(hWnd) == System.IntPtr.Zero)
                {
                    GetWindowThreadProcessId(hWnd, ref windowPid);

                    if (windowPid == lParam)
                    {
                        ptrWnds.Add(hWnd);
                    }
                }

                // The callback always continues, so every top-level window of the process is
                // collected, in enumeration order.
                return true;
            }, PID);

            return result ? ptrWnds : null;
        }

        /// <summary>
        /// Values mirror the Win32 SW_ show commands and are passed straight to ShowWindow.
        /// ShowNormal and Normal share 1, and ShowMaximized and Maximize share 3, so converting
        /// those numbers back to names may give either alias.
        /// </summary>
        public enum ShowWindowCommands
        {
            //
            // 摘要:
            //     隐藏窗口并激活其他窗口。
            Hide = 0,
            //
            // 摘要:
            //     在上次恢复时激活窗口并将其显示为最近位置。 如果窗口最小化或最大化，
            //     则Windows将其恢复为最初位置。
            ShowNormal = 1,
            //
            // 摘要:
            //     激活并显示正在最小化或最大化的窗口。
            Normal = 1,
            //
            // 摘要:
            //     激活窗口并将其显示为最小化窗口。
            ShowMinimized = 2,
            //
            // 摘要:
            //     激活窗口并将其显示为最大化窗口。
            ShowMaximized = 3,
            //
            // 摘要:
            //     最大化窗口。
            Maximize = 3,
            //
            // 摘要:
            //     在最近位置显示窗口。 此值类似于 Windows.Win32.Interop.ShowWindowCommand.Normal，除了窗口没有
            //     被激活。
            ShowNoActivate = 4,
            //
            // 摘要:
            //     以当前大小和位置激活窗口
            Show = 5,
            //
            // 摘要:
            //     最小化窗口
            Minimize = 6,
            //
            // 摘要:
            //     将窗口显示为最小化窗口。 此值类似于 Windows.Win32.Interop.ShowWindowCommand.ShowMinimized，除了
            //     窗口没有被激活。
            ShowMinNoActive = 7,
            //
            // 摘要:
            //     以当前状态显示窗口。 此值类似于 Windows.Win32.Interop.ShowWindowCommand.Show，除了窗口没有被激活。
            ShowNa = 8,
            //
            // 摘要:
            //     激活并显示窗口。 如果窗口最小化或最大化，则 Windows 将其还原为最初位置和大小。 在还原最小化窗口时，应用程序应指定此标志。
            Restore = 9,
            //
            // 摘要:
            //     根据启动应用程序的程序传递给 CreateProcess 函数的 SW_ 标志设置显示状态。
            ShowDefault = 10,
            //
            // 摘要:
            //     最小化窗口，即使拥有窗口的线程已挂起。 仅当从不同于正在最小化的线程的线程最小化窗口时，才使用此标志。
            ForceMinimize = 11,
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool ShowWindow(System.IntPtr hWnd, ShowWindowCommands nCmdShow);

        /// <summary>
        /// Unlike ShowWindow, this posts the show-state change to the window's own thread and
        /// returns without waiting, so it does not block while that thread is busy.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool ShowWindowAsync(System.IntPtr hWnd, ShowWindowCommands nCmdShow);

        #endregion

        #region 显示器操作

        #region 核心接口

        /// <summary>
        /// Guards additions to monitorInfoExes and the clearing of it.
        /// </summary>
        private static readonly object @lock = new object();
        /// <summary>
        /// Cache that CollectMonitorInfo fills during GetDisplayMonitorsInfo, with one entry per
        /// monitor whose info was read successfully.
        /// </summary>
        private static List<MonitorInfoEx> monitorInfoExes = new List<MonitorInfoEx>();

        /// <summary>
        /// The field order matches the Win32 RECT (left, top, right, bottom), so the struct
        /// marshals directly inside MonitorInfoEx.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct Rect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            /// <summary>
            /// For a monitor spanning Left 1920 to Right 3840 and Top 0 to Bottom 1080, Width is
            /// 1920 and Height is 1080.
            /// </summary>
            public int Width => Right - Left;
            public int Height => Bottom - Top;

            public static implicit operator UnityEngine.Rect(Rect rect)
            {
                return new UnityEngine.Rect(rect.Left, rect.Height - rect.Bottom, rect.Right - rect.Left, rect.Bottom - rect.Top);
            }

            public static implicit operator Rect(UnityEngine.Rect rect)
            {
                return new Rect
                {
                    Left = (int)rect.x,
                    Top = (int)(rect.height - rect.y - rect.height),
                    Right = (int)(rect.x + rect.width),
                    Bottom = (int)(rect.height - rect.y)
                };
            }
        }

        /// <summary>
        /// The sequential layout of Size, two RECTs, Flags and a 32-character DeviceName matches
        /// MONITORINFOEX, so GetMonitorInfo can also fill the device name when Size holds the full
        /// struct size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct MonitorInfoEx
        {
            public int Size;
            public Rect Monitor;
            public Rect WorkArea;
            public uint Flags;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;

            /// <summary>
            /// The bit value 1 is the primary-monitor flag that Windows sets in Flags.
            /// </summary>
            public bool isPrimary => (Flags & 1) != 0; // 主显示器
        }

        [DllImport("user32.dll")]
        private static extern bool EnumDisplayMonitors(
            System.IntPtr hdc,
            System.IntPtr lprcClip,
            MonitorEnumProc callback,
            System.IntPtr dwData);

        /// <summary>
        /// Matches the EnumDisplayMonitors callback signature; returning true moves on to the next
        /// monitor.
        /// </summary>
        private delegate bool MonitorEnumProc(System.IntPtr hMonitor, System.IntPtr hdcMonitor, ref Rect lprcMonitor, System.IntPtr dwData);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool GetMonitorInfo(System.IntPtr hMonitor, ref MonitorInfoEx lpmi);

        internal static bool CollectMonitorInfo(System.IntPtr hMonitor, System.IntPtr hdcMonitor, ref Rect rect, System.IntPtr data)
        {
            var mi = new MonitorInfoEx();
            // Setting Size to the full marshaled size tells GetMonitorInfo to fill the extended
            // struct, DeviceName included.
            mi.Size = System.Runtime.InteropServices.Marshal.SizeOf(mi);

            if (hMonitor == System.IntPtr.Zero)
            {
                Debug.LogError("无效的显示器句柄（hMonitor为空）");
                // Returning true even for an empty handle keeps the enumeration going, so the
                // remaining monitors are still collected.
                return true;
            }

            if (GetMonitorInfo(hMonitor, ref mi))
            {
                lock (@lock)
                {
                    monitorInfoExes.Add(mi);
                }

                Debug.Log($"[显示器 {hMonitor.ToInt64()}]");
                Debug.Log($"  设备名称: {mi.DeviceName}");
                // Resolution is the extent of the monitor rectangle: bounds of 0,0 to 2560,1440
                // log as 2560x1440. The work area that follows excludes reserved areas such as the
                // taskbar.
                Debug.Log($"  分辨率: {mi.Monitor.Right - mi.Monitor.Left}x{mi.Monitor.Bottom - mi.Monitor.Top}");
                Debug.Log($"  工作区域: {mi.WorkArea.Left},{mi.WorkArea.Top}-{mi.WorkArea.Right},{mi.WorkArea.Bottom}");
                Debug.Log("----------");
            }
            else
            {
                // A failure is only logged; that monitor is left out of the cache and the
                // enumeration continues.
                Debug.LogError($"获取显示器信息失败，[句柄: {hMonitor.ToInt64():X}],错误码: {System.Runtime.InteropServices.Marshal.GetLastWin32Error()}");
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Returns a copy, so callers can change it without touching the cache. It holds whatever
        /// the last GetDisplayMonitorsInfo collected and never starts an enumeration itself.
        /// </summary>
        public static List<MonitorInfoEx> MonitorInfoExes => new List<MonitorInfoEx>(monitorInfoExes);

        /// <summary>
        /// 获取所有显示器的信息
        /// </summary>
        public static List<MonitorInfoEx> GetDisplayMonitorsInfo(bool forceRefresh = false)
        {
            // Re-enumerates when forced or when nothing is cached; otherwise it reuses the earlier
            // results, even if monitors were added or removed since.
            if (forceRefresh || monitorInfoExes == null || monitorInfoExes.Count <= 0)
            {
                lock (@lock)
                {
                    monitorInfoExes.Clear();
                }

                // EnumDisplayMonitors calls CollectMonitorInfo for each monitor before it returns,
                // so the list is complete once this call ends.
                EnumDisplayMonitors(System.IntPtr.Zero, System.IntPtr.Zero, CollectMonitorInfo, System.IntPtr.Zero);
            }

            // Returns the live cached list, not a copy as MonitorInfoExes does, so any change the
            // caller makes alters the cache.
            return monitorInfoExes;
        }

        #endregion
    }

    #endregion
}
