/*
 * Checks the settings file of ParentControlCfg in one run: the first read creates the file with
 * defaults, then values are written and read back, and recreating the file restores the defaults.
 * FilePath is first set to a fresh temp file, so the run starts with no file and leaves other
 * settings files alone. Because FilePath is static, it stays set for other code in the same
 * process.
 */
using System;
using System.IO;
using Xunit;

namespace ZenneVio.RenmeVex.Utils.Tests
{
    public class ParentControlCfgTests
    {
        [Fact]
        public void SettingsAreCreatedWithDefaultsThenReadAndWritten()
        {
            ParentControlCfg.FilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");

            // Reading before the file exists creates it.
            Assert.Equal("false", ParentControlCfg.GetCfgValue("PasswordChecked"));
            Assert.True(File.Exists(ParentControlCfg.FilePath));
            Assert.Equal("true", ParentControlCfg.GetCfgValue("autoupdate"));
            // An unknown key reads as an empty string, not null or an exception.
            Assert.Equal(string.Empty, ParentControlCfg.GetCfgValue("NoSuchSetting"));

            ParentControlCfg.SetCfgValue("PrintsSession", "3");
            ParentControlCfg.SetCfgValue("ErasePhotosAfter", "true");
            ParentControlCfg.SetCfgValue("PasswordSave", ParentControlCfg.MD5Encrypt("abc"));

            Assert.Equal("3", ParentControlCfg.GetCfgValue("PrintsSession"));
            Assert.Equal("true", ParentControlCfg.GetCfgValue("ErasePhotosAfter"));
            // MD5Encrypt of abc gives the same uppercase hex as the MD5 of abc from Checksum.
            Assert.Equal("90DAD17FCFF9DC007EECF3757E79146E", ParentControlCfg.GetCfgValue("PasswordSave"));

            // Rewriting the file puts PrintsSession back to its default of 0.
            ParentControlCfg.CreatCfgFile();
            Assert.Equal("0", ParentControlCfg.GetCfgValue("PrintsSession"));
        }
    }
}
