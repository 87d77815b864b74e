/*
 * Each test writes a device tree to a temp file, one line per device giving its class, its state
 * and comma-separated ids. It points DEVICES_FILE at that file, clears Program.isstExist, runs
 * program code, then reads the file back to see which states changed. Click drives a real Form1
 * and captures the label text, while other tests call Program directly or through the assembly's
 * entry point.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace WMESet.Tests
{
    /// <summary>
    /// Runs the program's code against the device tree of the stand-in in stubs/, a file named
    /// by DEVICES_FILE. The tests share that variable and Program.isstExist, so they stay in one
    /// class, which xunit runs one test at a time.
    /// </summary>
    public class WMESetTests : IDisposable
    {
        private const string SystemClass = "{4d36e97d-e325-11ce-bfc1-08002be10318}";
        private const string MediaClass = "{4d36e96c-e325-11ce-bfc1-08002be10318}";
        /// <summary>
        /// Two ids joined by a comma, the full id first and then its shorter form, so a device line
        /// can carry both.
        /// </summary>
        private const string OedIds = @"PCI\VEN_8086&DEV_0222&SUBSYS_0A1F1028&REV_01,PCI\VEN_8086&DEV_0222";
        /// <summary>
        /// xunit builds a new instance for each test, so every test gets its own file and Dispose
        /// deletes it afterwards.
        /// </summary>
        private readonly string file = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(file);
        }

        /// <summary>
        /// The tree and the variable must be in place before the action runs. Clearing isstExist
        /// keeps an earlier test's find from leaking in, and the lines read back hold whatever
        /// states the action wrote.
        /// </summary>
        private string[] Run(Action action, params string[] tree)
        {
            File.WriteAllLines(file, tree);
            Environment.SetEnvironmentVariable("DEVICES_FILE", file);
            Program.isstExist = false;
            action();
            return File.ReadAllLines(file);
        }

        private string[] Click(string button, out string result, params string[] tree)
        {
            string label = null;
            string[] lines = Run(() =>
            {
                using (Form1 form = new Form1())
                {
                    // Show makes the buttons visible, which PerformClick needs before it raises
                    // Click.
                    form.Show();
                    ((Button)form.Controls[button]).PerformClick();
                    label = form.Controls["labelResult"].Text;
                }
            }, tree);
            // The text goes through a local because a lambda cannot assign an out parameter.
            result = label;
            return lines;
        }

        [Fact]
        public void RunOnceEnablesTheDeviceWithoutAWindow()
        {
            bool ended = false;
            string[] lines = Run(() =>
            {
                // The entry point runs on its own STA thread, as Windows Forms needs, with RunOnce
                // as its only argument.
                Thread main = new Thread(() => typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "RunOnce" } }));
                // A background thread keeps a window that never closes from holding the test
                // process open.
                main.IsBackground = true;
                main.SetApartmentState(ApartmentState.STA);
                main.Start();
                // Join returns false after 30 seconds, which the assert below reads as the window
                // having opened.
                ended = main.Join(30000);
            }, SystemClass + " disabled " + OedIds, MediaClass + " disabled HDAUDIO\\FUNC_01");
            Assert.True(ended, "runonce did not return: it opened the window");
            // Only the system-class line goes from disabled to started, and the media-class line
            // stays disabled.
            Assert.Equal(new[] { SystemClass + " started " + OedIds, MediaClass + " disabled HDAUDIO\\FUNC_01" }, lines);
        }

        [Fact]
        public void DisableTurnsTheDeviceDisabledAndSaysSo()
        {
            string result;
            string[] lines = Click("buttonDisable", out result, SystemClass + " started " + OedIds);
            Assert.Equal(new[] { SystemClass + " disabled " + OedIds }, lines);
            Assert.Equal("Intel Smart Sound Technology OED disabled.", result);
        }

        [Fact]
        public void EnableTurnsTheDeviceStartedAndSaysSo()
        {
            string result;
            string[] lines = Click("buttonEnable", out result, SystemClass + " disabled " + OedIds);
            Assert.Equal(new[] { SystemClass + " started " + OedIds }, lines);
            Assert.Equal("Intel Smart Sound Technology OED enabled.", result);
        }

        [Fact]
        public void WithoutTheDeviceTheWindowSaysItWasNotFound()
        {
            // Neither line should change: the system device has a different id, and the matching
            // ids sit under the media class.
            string[] tree = { SystemClass + " started PCI\\VEN_8086&DEV_A0EF", MediaClass + " started " + OedIds };
            string result;
            string[] lines = Click("buttonDisable", out result, tree);
            Assert.Equal(tree, lines);
            Assert.Equal("No Intel Smart Sound Technology OED device was found.", result);
        }

        [Fact]
        public void OnlyPresentSystemDevicesWithBothIdsAreTouched()
        {
            // The first five entries are expected to stay as they are: no ids, absent state, media
            // class, another device id and another vendor id. The last two, with lowercase ids or
            // the short id after an unrelated one, are expected to become started.
            string[] tree =
            {
                SystemClass + " disabled",
                SystemClass + " absent " + OedIds,
                MediaClass + " disabled " + OedIds,
                SystemClass + " disabled PCI\\VEN_8086&DEV_A0EF",
                SystemClass + " disabled PCI\\VEN_1022&DEV_0222",
                SystemClass + " disabled pci\\ven_8086&dev_0222",
                SystemClass + " disabled ACPI\\INT0000,PCI\\VEN_8086&DEV_0222",
            };
            string[] lines = Run(() => Program.SetIntelSmartSoundOED(true), tree);
            Assert.True(Program.isstExist);
            Assert.Equal(tree[0], lines[0]);
            Assert.Equal(tree[1], lines[1]);
            Assert.Equal(tree[2], lines[2]);
            Assert.Equal(tree[3], lines[3]);
            Assert.Equal(tree[4], lines[4]);
            Assert.Equal(SystemClass + " started pci\\ven_8086&dev_0222", lines[5]);
            Assert.Equal(SystemClass + " started ACPI\\INT0000,PCI\\VEN_8086&DEV_0222", lines[6]);
        }

        [Fact]
        public void AnUnreadableTreeIsReportedToTheCaller()
        {
            Run(() =>
            {
                // The variable now names a file that was never written, so reading fails and must
                // surface as ApplicationException.
                Environment.SetEnvironmentVariable("DEVICES_FILE", file + ".missing");
                Assert.Throws<ApplicationException>(() => Program.SetIntelSmartSoundOED(true));
            });
            // A failed read leaves isstExist false.
            Assert.False(Program.isstExist);
        }
    }
}
