/*
 * Checks the single-instance helpers: a named mutex that only the first caller gets, the lookup of
 * another running copy, and stopping a process found by its name.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ZenneVio.RenmeVex.Utils.Tests
{
    public class SingleInstanceTests
    {
        [Fact]
        public void OnlyTheFirstLaunchGetsTheMutex()
        {
            // A fresh GUID name keeps this mutex apart from any other holder.
            string name = Guid.NewGuid().ToString("N");
            Assert.True(SingleInstance.CreateMutex(name));
            Assert.False(SingleInstance.CreateMutex(name));
            // Releasing both mutexes lets later runs take them again.
            SingleInstance.ReleaseMutex();

            Assert.True(SingleInstance.CreateFpMutex());
            Assert.False(SingleInstance.CreateFpMutex());
            SingleInstance.ReleaseFPMutex();
        }

        [Fact]
        public void WithNoOtherInstanceThereIsNothingToShow()
        {
            Assert.Null(SingleInstance.GetRunningInstance());
            Assert.False(SingleInstance.HandleRunningInstance());
        }

        [Fact]
        public void KillRunningInstanceStopsTheMiddleware()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The copied sleep binary runs under the process name that KillRunningInstance looks
            // for.
            string middleware = Path.Combine(folder, "ZenneVio Photo Software Middleware");
            File.Copy("/bin/sleep", middleware);
            Process.Start("chmod", "+x \"" + middleware + "\"").WaitForExit();
            Process process = Process.Start(middleware, "60");
            // The short wait gives the process time to start before it is looked up.
            System.Threading.Thread.Sleep(200);

            SingleInstance.KillRunningInstance();

            // Sleep was asked to run 60 seconds, so an exit within 5 shows the kill stopped it.
            Assert.True(process.WaitForExit(5000));
        }
    }
}
