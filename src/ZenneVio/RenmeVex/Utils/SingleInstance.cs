/*
 * Keeps a single copy of the application running. It finds another process started from the same
 * executable and brings its window forward, kills processes by a fixed name, and holds named
 * mutexes whose initial ownership tells a first launch from a later one. Each mutex lives in a
 * static field until its Release call, so Create must come before Release. Calling Create again
 * replaces the field's reference.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Runtime.InteropServices;

namespace ZenneVio.RenmeVex.Utils
{
    using ZenneVio.RenmeVex.LogHandler;

    public class SingleInstance
    {
        const int WS_SHOWNORMAL = 1;
        static Mutex mutex;
        static Mutex mutexFP;

        static SingleInstance()
        {
        }

        /// <summary>
        /// 获取正在运行的实例，没有运行的实例返回null;
        /// </summary>
        public static Process GetRunningInstance()
        {
            Process currentProcess = Process.GetCurrentProcess();
            string fileName = currentProcess.MainModule.FileName;
            // Candidates are matched first by process name and then by full executable path, so a
            // same-named program elsewhere is ignored; the current process is skipped by Id.
            Process[] processes = Process.GetProcessesByName(currentProcess.ProcessName);
            
            //遍历正在有相同名字运行的例程
            foreach (Process process in processes)
            {
                //忽略现有的例程
                if (process.MainModule.FileName == fileName && process.Id != currentProcess.Id)
                {
                    return process;
                }
            }

            // Null means no other instance was found.
            return null;
        }

        /// <summary>
        /// 显示已运行的程序。
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static bool HandleRunningInstance(Process instance)
        {
            // The window is restored to normal before it is brought to the front; the return value
            // reflects only SetForegroundWindow.
            ShowWindowAsync(instance.MainWindowHandle, WS_SHOWNORMAL);
            return SetForegroundWindow(instance.MainWindowHandle);
        }
        
        /// <summary>
        /// 如果有已运行的实例，则显示该实例。
        /// </summary>
        public static bool HandleRunningInstance()
        {
            Process p = GetRunningInstance();
            if (p != null)
            {
                // The result of the window calls is ignored; true only means that another instance
                // exists.
                HandleRunningInstance(p);
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Kills the running instance.
        /// </summary>
        public static void KillRunningInstance()
        {
            Process currentProcess = Process.GetCurrentProcess();
            string name = "ZenneVio Photo Software Middleware";
            // Every process with this fixed name is killed, whatever its path. The log records the
            // count and each process's path.
            Process[] processes = Process.GetProcessesByName(name);
            Trace.Information(processes.Length.ToString());
            //遍历正在有相同名字运行的例程
            foreach (Process process in processes)
            {
                Trace.Information(process.MainModule.FileName);
                Trace.Information(name);
                    process.Kill();
            }
        }

        
        [DllImport("User32.dll")]
        static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        
        [DllImport("User32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        
        /// <summary>
        /// Creates the mutex.
        /// </summary>
        /// <returns></returns>
        public static bool CreateMutex()
        {
            return CreateMutex(Assembly.GetEntryAssembly().FullName);
        }

        /// <summary>
        /// Creates a new thrad named mutex.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static bool CreateMutex(string name)
        {
            bool firstLaunch = false;
            // The mutex is requested as initially owned. firstLaunch comes back true only if this
            // call created it; on a later launch the existing mutex is opened and false is
            // returned.
            mutex = new Mutex(true, name, out firstLaunch);
            return firstLaunch;
        }

        public static void ReleaseMutex()
        {
            if (mutex != null)
            {
                // A null field, when Create was never called, is skipped; otherwise the handle is
                // closed.
                mutex.Close();
            }
        }
        
        public static bool CreateFpMutex()
        {
            bool firstLaunch = false;
            // A fixed name separate from the entry-assembly mutex, so this guard is shared by any
            // process that uses the same name.
            mutexFP = new Mutex(true, "Fisher-PriceMultipleApplicationBlock12D21D76F", out firstLaunch);
            return firstLaunch;
        }

        public static void ReleaseFPMutex()
        {
            if (mutexFP != null)
            {
                mutexFP.Close();
            }
        }
    }
}
