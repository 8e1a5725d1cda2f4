/*
 * Machine-wide state and Win32 helpers for a locked-down, full-screen session. GetSystemInfo fills
 * the cached CPU, memory and OS strings from the registry and WMI, and read-only properties return
 * them. Callers set the screen size and main window handle. WinKeyLock and HiddenTaskBar turn
 * system shortcuts, sticky keys and the taskbar off or on. SystemExitSetting undoes them, starts
 * the middleware process if it is absent and restores the saved resolution, so
 * ScreenOriginalWidth/Height and MainhWnd must be set before it runs.
 */
using System;
using Microsoft.Win32;
using System.Management;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security.Principal;

namespace ZenneVio.RenmeVex.Utils
{
    public class SysParas
    {
        /// <summary>
        /// 系统版本结构
        /// </summary>
        public struct OSVERSIONINFO
        {
            /// <summary>
            /// 结构体大小
            /// </summary>
            public int dwOSVersionInfoSize;
            /// <summary>
            /// 主版本号
            /// </summary>
            public int dwMajorVersion;
            /// <summary>
            /// 次版本号
            /// </summary>
            public int dwMinorVersion;
            /// <summary>
            /// 编译版本号
            /// </summary>
            public int dwBuildNumber;
            /// <summary>
            /// 操作系统平台
            /// </summary>
            public int dwPlatformId;
            /// <summary>
            /// 系统描述
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
        }

        /// <summary>
        /// 调用系统函数获取系统信息
        /// </summary>
        /// <param name="lpVersionInfo">输出系统信息类</param>
        /// <returns>布尔值</returns>
        [DllImport("kernel32.dll")]
        public static extern bool GetVersionEx(ref OSVERSIONINFO lpVersionInfo);

        // Win32 User API   hWnd:窗口句柄
        // nCmdShow: 0 隐藏窗口   1 显示窗口
        [DllImport("user32", EntryPoint = "ShowWindow", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int ShowWindow(int hWnd, int nCmdShow);
        /// <summary>
        /// The ANSI entry points are used with int handles; a result of 0 means no window matched.
        /// </summary>
        [DllImport("user32", EntryPoint = "FindWindowA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32", EntryPoint = "FindWindowExA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int FindWindowEx(int hWnd1, int hWnd2, string lpsz1, string lpsz2);

        /// <summary>
        /// Saved screen size used by RetaineResolution(); it stays 0 until a caller sets it.
        /// </summary>
        private static int originalWidth;
        private static int originalHeight;

        /// <summary>
        /// Each string stays null until its part of GetSystemInfo succeeds.
        /// </summary>
        private static string cpuInfo;
        private static string memInfo;
        private static string osInfo;
        private static string osPatchInfo;

        /// <summary>
        /// Window handle passed to every WinLock call in WinKeyLock.
        /// </summary>
        private static IntPtr currenthWnd;

        /// <summary>
        /// 获取系统 CPU 信息
        /// </summary>
        public static string CpuInfo
        {
            get
            {
                return cpuInfo;
            }
        }

        /// <summary>
        /// 内存信息
        /// </summary>
        public static string MemoryInfo
        {
            get
            {
                return memInfo;
            }
        }

        /// <summary>
        /// 补丁信息
        /// </summary>
        public static string PatchInfo
        {
            get
            {
                return osPatchInfo;
            }
        }

        /// <summary>
        /// 获取系统 OS 信息
        /// </summary>
        public static string OSInfo
        {
            get
            {
                return osInfo;
            }
        }

        /// <summary>
        /// 屏幕原始宽度
        /// </summary>
        public static int ScreenOriginalWidth
        {
            get
            {
                return originalWidth;
            }
            set
            {
                originalWidth = value;
            }
        }

        /// <summary>
        /// 屏幕原始高度
        /// </summary>
        public static int ScreenOriginalHeight
        {
            get
            {
                return originalHeight;
            }
            set
            {
                originalHeight = value;
            }
        }

        public static IntPtr MainhWnd
        {
            get
            {
                return currenthWnd;
            }
            set
            {
                currenthWnd = value;
            }
        }

        /// <summary>
        /// content Folder format  "MMMM dd, yyyy"
        /// </summary>
        public static string ContentFolderFormat
        {
            get
            {
                return "MMMM dd, yyyy";
            }
        }

        /// <summary>
        /// importeded photos count Limited 
        /// </summary>
        public static int ImportedAllowLimited
        {
            get
            {
                // Fixed cap on the number of imported photos, returned as a constant.
                return 900;
            }
        }

        /// <summary>
        /// 恢复到初始分辨率
        /// </summary>
        /// <param name="width">initial width</param>
        /// <param name="height">initial Height</param>
        public static void RetaineResolution(int width, int height)
        {
            CResolution.SetResolution(width, height);
        }

        /// <summary>
        /// 恢复到初始分辨率
        /// </summary>
        public static void RetaineResolution()
        {
            // Restores the size saved in ScreenOriginalWidth/Height, so these must be set first or
            // 0x0 is passed.
            CResolution.SetResolution(SysParas.ScreenOriginalWidth
                , SysParas.ScreenOriginalHeight);
        }

        /// <summary>
        /// 屏蔽或恢复>Ctrl+Alt+Del, Alt+Tab, Alt+F4, 粘滞键, 开始菜单 和 右键菜单
        /// Kiosk模式
        /// </summary>
        /// <param name="enable"></param>
        public static void WinKeyLock(bool enable)
        {
            // Each WinLock call gets !enable, so locking disables each shortcut and unlocking
            // re-enables it. Sticky keys are handled by a separate call that disables them on lock
            // and restores them on unlock.
            WinLock.TaskSwitchingRest_Enable_Disable(!enable);
            WinLock.AltTab2_Enable_Disable(MainhWnd, !enable);
            WinLock.AltF4_Enable_Disable(MainhWnd, !enable);
            WinLock.CtrlN_Enable_Disable(MainhWnd, !enable);
            WinLock.ShiftF10_Enable_Disable(MainhWnd, !enable);
            WinLock.Logo_L_Enable_Disable(MainhWnd, !enable);
            WinLock.Logo_U_Enable_Disable(MainhWnd, !enable);
            WinLock.AltSpace_Enable_Disable(MainhWnd, !enable);
            if (enable)
            {
                StickyKey.DisableStickyKey();
            }
            else
            {
                StickyKey.RestoreStickyKey();
            }
        }

        /// <summary>
        /// 程序退出时进行系统设置
        /// </summary>
        public static void SystemExitSetting()
        {
            //系统键盘还原
            WinKeyLock(false);
            // The order is keys, hook, taskbar, middleware, then resolution.
            KeyBordHook.HookClear();

            //展示任务栏
            HiddenTaskBar(false);

            //启动 middle ware software
            StartMiddleWare();
            //恢复原始分辨率
            RetaineResolution();
        }

        private static void StartMiddleWare()
        {
            // If a process with the middleware's name already exists, nothing is started.
            if (CheckMiddlewareStart())
            {
                return;
            }

            try
            {
                // The path is relative to the current working directory; a failure to start is
                // logged rather than thrown.
                System.Diagnostics.Process.Start("Util\\ZenneVio Photo Software Middleware.exe");
            }
            catch (Exception e)
            {
                Trace.Error("Start MiddleWare", e);
            }
        }

        /// <summary>
        /// 检测 Middle ware是否已经运行
        /// </summary>
        public static bool CheckMiddlewareStart()
        {
            // GetProcessesByName matches the name without the .exe extension.
            Process[] middler = Process.GetProcessesByName("ZenneVio Photo Software Middleware");
            if (middler.Length > 0)
            {
                Trace.Information("Currencty, middleware have been run!");
                return true;
            }

            return false;
        }

        /// <summary>
        /// 检测 RenmeVex 是否已经运行
        /// </summary>
        public static bool CheckPhotoSoftwareStart()
        {
            Process[] softwares = Process.GetProcessesByName("ZenneVio Photo Software");
            if (softwares.Length > 0)
            {
                Trace.Information("Currencty, ZenneVio Photo Software have been run!");
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取系统信息
        /// </summary>
        public static void GetSystemInfo()
        {
            Trace.Information("Get System Info...");
            // keyName stays empty if the registry key or value is missing or reading it fails; the
            // memory step then reports RAM alone.
            string keyName = "";
            try
            {
                string subKey = @"HARDWARE\DESCRIPTION\System\CentralProcessor\0";
                RegistryKey localKey = Registry.LocalMachine.OpenSubKey(subKey, false);
                if (localKey != null)
                {
                    object o = localKey.GetValue("ProcessorNameString");
                    keyName = (o != null) ? o.ToString() : string.Empty;
                    localKey.Close();
                }
                keyName = keyName.Trim();
            }
            catch (Exception e)
            {
                Trace.Error("Getting system information Win32_Processor", e);
            }            

            //获取内存大小
            string strInfo = "";
            try
            {
                ManagementClass cimobject = new ManagementClass("Win32_PhysicalMemory");
                //创建一个ManagementClass对象。

                ulong sMemo = 0;
                foreach (ManagementObject mo in cimobject.GetInstances())
                {
                    if (mo["Capacity"] != null)
                    {
                        // WMI reports Capacity as bytes in a UInt64. Each module is converted to
                        // MB and added to the total.
                        ulong c = (ulong)mo["Capacity"] / 1024 / 1024;
                        sMemo += c;
                    }
                }
                int iMemo = Convert.ToInt32(sMemo);
                // Example: two 4096 MB modules sum to 8192, and Math.Round(8192 / 1024.0, 2) = 8
                // gives "8GB of RAM". Totals under 1024 MB are shown in MB.
                if (iMemo >= 1024)
                {
                    strInfo = (Math.Round((sMemo / 1024.0), 2)).ToString() + "GB of RAM";
                }
                else
                {
                    strInfo = iMemo.ToString() + "MB of RAM";
                }

                // CPU name and RAM go on two lines. If the memory query throws, cpuInfo is not set
                // at all, even when the CPU name was read.
                if (keyName != "")
                {
                    cpuInfo = string.Format("{0}\r\n{1}", keyName, strInfo);
                }
                else
                {
                    cpuInfo = strInfo;
                }

            }
            catch (Exception e)

            {
                Trace.Error("Getting system information Win32_LogicalMemoryConfiguration", e);
            }

            //获取系统平台名称
            try
            {
                // Product name and service-pack string are read from the same key, and a missing
                // value becomes an empty string.
                RegistryKey localKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion");
                if (localKey != null)
                {
                    object o = localKey.GetValue("ProductName");
                    osInfo = (o != null) ? o.ToString().Trim() : string.Empty;
                    o = localKey.GetValue("CSDVersion");
                    osPatchInfo = (o != null) ? o.ToString().Trim() : string.Empty;
                    localKey.Close();
                }
            }
            catch (Exception e)
            {
                Trace.Error("Getting system information", e);
            }
        }

        /// <summary>
        /// Maps a major.minor pair to a Windows name for the listed versions.
        /// </summary>
        private static string OpSysName(int MajorVersion, int MinorVersion,
                int PlatformId)
        {
            // Example: 6.1 builds "6.1" and returns "Windows 7", while 10.0 falls to the default
            // and returns "10 0".
            string Label = $"{MajorVersion}.{MinorVersion}";
            switch (Label)
            {
                case "5.0":
                    return ("Windows 2000");
                case "5.1":
                    return ("Windows XP");
                case "5.2":
                    return ("Windows Server 2003 family");
                case "6.0":
                    return ("Windows Vista");
                case "6.1":
                    return ("Windows 7");
                default:
                    return ($"{MajorVersion} {MinorVersion}");
            }
        }

        /// <summary>
        /// 显示或隐藏任务栏
        /// </summary>
        /// <param name="hide">boolean</param>
        public static void HiddenTaskBar(bool hide)
        {
            // The taskbar is found by its window class. The second lookup takes the first
            // top-level window of class Button.
            int h1 = FindWindow("Shell_TrayWnd", null);   //找任务栏窗口
            int h2 = FindWindowEx(0, 0, "Button", null);
            if (hide)
            {
                // Passing 0 hides a window and 1 shows it normally; the Button window is handled
                // before the taskbar in both directions.
                ShowWindow(h2, 0);  //隐藏按钮窗口
                ShowWindow(h1, 0);   //隐藏任务栏窗口
            }
            else
            {
                ShowWindow(h2, 1);  //显示按钮窗口
                ShowWindow(h1, 1);   //显示任务栏窗口
            }
        }
    }
}
