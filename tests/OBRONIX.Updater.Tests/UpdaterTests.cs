using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace OBRONIX.Updater.Tests {
    public class UpdaterTests : IDisposable {
        /// <summary>
        /// The trailing slash is trimmed and then added back, so the folder ends in exactly one
        /// slash and file names can be appended directly.
        /// </summary>
        private static readonly string build = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
        private readonly string root = Path.GetTempPath() + Guid.NewGuid().ToString("N") + "/";
        private readonly string app;
        private readonly string update;

        public UpdaterTests() {
            app = root + "app/";
            // This folder sits under the directory that TMPDIR points to for the child process.
            update = root + "tmp/tempcomssupdate";
            Directory.CreateDirectory(app);
            Directory.CreateDirectory(update);
            File.Copy(build + "OBRONIX.Updater.exe", app + "OBRONIX.Updater.exe");
            File.Copy(build + "PresentationFramework.dll", app + "PresentationFramework.dll");
        }

        public void Dispose() {
            Directory.Delete(root, true);
        }

        private string Run(bool stage, string args) {
            if (stage) {
                File.Copy(build + "OBRONIX.Advisor.exe", update + "/OBRONIX.Advisor.exe");
                File.WriteAllText(update + "/data.txt", "update");
            }
            var info = new ProcessStartInfo(app + "OBRONIX.Updater.exe", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            info.EnvironmentVariables["TMPDIR"] = root + "tmp";
            info.EnvironmentVariables["HOME"] = root + "home";
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = root + "machine";
            using (var process = Process.Start(info)) {
                // A hung updater is killed after sixty seconds, and the assertion then fails the
                // test.
                bool ended = process.WaitForExit(60000);
                if (!ended) {
                    process.Kill();
                }
                Assert.True(ended && process.ExitCode == 0);
                return process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            }
        }

        private void AssertUpdatedAndStarted(string folder, string result) {
            Assert.Equal("update", File.ReadAllText(folder + "data.txt"));
            Assert.False(Directory.Exists(update));
            Assert.Contains("OBRONIX Advisor started from " + folder, result);
        }

        [Fact]
        public void RegisteredInstallIsUpdatedAndStarted() {
            string install = root + "install/";
            // Mono keeps CurrentUser registry keys under HOME/.mono/registry, so this uninstall
            // entry is visible only to the child process.
            string key = root + "home/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/uninstall/obronix/";
            Directory.CreateDirectory(install);
            Directory.CreateDirectory(key);
            File.WriteAllText(key + "values.xml", "<values><value name=\"DisplayName\" type=\"string\">OBRONIX Advisor 2</value>"
                + "<value name=\"InstallLocation\" type=\"string\">" + install + "</value></values>");

            AssertUpdatedAndStarted(install, Run(true, "update"));
        }

        [Fact]
        public void WithoutRegisteredInstallItsOwnFolderIsUpdated() {
            AssertUpdatedAndStarted(app, Run(true, "update"));
        }

        [Fact]
        public void WithoutArgumentsNothingHappens() {
            Assert.Equal("", Run(true, ""));
            // Both staged files are still in place, so nothing was moved.
            Assert.Equal(2, Directory.GetFiles(update).Length);
        }

        [Fact]
        public void NothingStagedIsReported() {
            Directory.Delete(update);

            Assert.Equal("OBRONIX Updater: Could not find a part of the path '" + update + "'.\n", Run(false, "update"));
        }
    }
}
