using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using BelneFen.Installation;
using Microsoft.Win32;
using Xunit;

namespace PlotPad.Tests
{
    /// <summary>The installer, driven as the stand-in setup host drives it.</summary>
    public class InstallerTests : IDisposable
    {
        private const string KeyPath = @"Software\Microsoft\Usersysinfo\7a3cdaa2-89e3-42e0-a8ca-17dbf8770775";
        private static readonly string Dll = typeof(PlotPadInstaller).Assembly.Location;

        public InstallerTests()
        {
            Registry.LocalMachine.DeleteSubKeyTree(KeyPath, false);
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(KeyPath, false);
        }

        [Theory]
        [InlineData("EVALUATION")]
        [InlineData("kkkkkkkkkkkkkkkk")]
        [InlineData("KKKKKKKKKKKKKKKK")]
        public void AWrongKeyStopsTheInstall(string key)
        {
            PlotPadInstaller installer = new PlotPadInstaller();
            installer.Context = new InstallContext();
            installer.Context.Parameters["SerialKey"] = key;
            installer.Context.Parameters["installtarget"] = Path.GetTempPath();
            // The install must stop with this exact message before it writes anything, so the key
            // is still missing afterwards.
            InstallException e = Assert.Throws<InstallException>(() => installer.Install(new Hashtable()));
            Assert.Equal("Registration Code is not valid. Please try again or contact dealer.", e.Message);
            Assert.Null(Registry.LocalMachine.OpenSubKey(KeyPath));
        }

        /// <summary>Runs the host, closing the message box that Commit shows; gives its text.</summary>
        private static string RunHost(params string[] args)
        {
            string shown = null;
            // A Windows Forms timer ticks on this thread's message loop, which keeps running while
            // the message box shown by Commit waits, so a tick can find the open form and close
            // it. Each tick handles only the first open form.
            Timer timer = new Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    // The form's text is read from its non-public string fields; the field that
                    // mentions readme.txt is taken as the message shown.
                    foreach (FieldInfo field in form.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
                        if (field.FieldType == typeof(string) && field.GetValue(form) != null && ((string)field.GetValue(form)).Contains("readme.txt"))
                            shown = (string)field.GetValue(form);
                    form.Close();
                    return;
                }
            };
            timer.Start();
            // The host returns 0 only if every installer's Install and Commit ran without an
            // exception.
            Assert.Equal(0, InstallerHost.Program.Main(args));
            timer.Dispose();
            return shown;
        }

        [Fact]
        public void EvaluationKeyInstallsOnceAndUninstallKeepsTheFirstInstallMark()
        {
            string message = RunHost("/SerialKey=EVAL", "/installtarget=" + Path.GetTempPath(), Dll);
            Assert.Contains("This evaluation version is valid for 30 days.", message);
            RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyPath);
            for (int i = 0; i < 16; i++)
                Assert.Equal((long)"EVALEVALEVALEVAL"[i], Convert.ToInt64(key.GetValue("[" + i + "]")));
            object mark = key.GetValue("UserBackColor");

            RunHost("/SerialKey=EVAL", "/installtarget=" + Path.GetTempPath(), Dll);
            // A second install must not rewrite the first-install mark.
            Assert.Equal(mark, Registry.LocalMachine.OpenSubKey(KeyPath).GetValue("UserBackColor"));

            Assert.Equal(0, InstallerHost.Program.Main(new[] { "/u", Dll }));
            // Uninstall removes the 16 character values but keeps the mark, which is then the
            // key's only value.
            Assert.Equal(new[] { "UserBackColor" }, Registry.LocalMachine.OpenSubKey(KeyPath).GetValueNames());
        }
    }
}
