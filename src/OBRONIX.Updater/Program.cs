/*
 * Applies a pending update to the OBRONIX Advisor application. When started with at least one
 * argument, it takes the install folder from the Windows uninstall registry entries, or falls back
 * to the updater's own folder. It then copies every file from a temp update folder into that
 * folder, deleting each source file after it is copied, launches the executable and removes the
 * temp folder. The registry lookup checks per-user entries, then machine-wide, then 32-bit
 * machine-wide ones. Any exception ends the run with an error message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace OBRONIX.Updater {
    class Program {
        static void Main(string[] args) {
            try {
                // Any argument starts the update, but the argument values themselves are never
                // read.
                if (args.Length == 0) {
                    return;
                }

                string appFolder;
                string obronixApp = GetApplicationInstalled("OBRONIX Advisor");

                if (obronixApp == "") {
                    appFolder = AppDomain.CurrentDomain.BaseDirectory;
                    obronixApp = appFolder + "OBRONIX.Advisor.exe";
                } else {
                    // The stored location is joined by plain concatenation, so it must end with a
                    // separator, e.g. "C:\App\" gives "C:\App\OBRONIX.Advisor.exe".
                    appFolder = obronixApp;
                    obronixApp = obronixApp + "OBRONIX.Advisor.exe";
                }

                string updateFolder = Path.GetTempPath() + "tempcomssupdate";

                string[] updateFiles = Directory.GetFiles(updateFolder, "*.*");

                foreach (string filePath in updateFiles) {
                    // Retries until the copy succeeds, e.g. while the running application still
                    // locks the target file; non-IO exceptions escape to the outer handler.
                    while (true) {
                        try {
                            File.Copy(filePath, appFolder + Path.GetFileName(filePath), true);
                            break;
                        } catch (IOException) {
                            // ignored
                        }
                    }

                    File.Delete(filePath);
                }

                Process.Start(obronixApp);
                // Non-recursive delete fails if the folder still holds subfolders, which GetFiles
                // does not list.
                Directory.Delete(updateFolder);
            } catch(Exception ex) {
                MessageBox.Show(ex.Message, "OBRONIX Updater", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private static string GetApplicationInstalled(string pName) {
            String subKeyName = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

            String sResult = ExistsInSubKey(Registry.CurrentUser, subKeyName, "DisplayName", pName);

            if (sResult != "") {
                return sResult;
            }

            subKeyName = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

            sResult = ExistsInSubKey(Registry.LocalMachine, subKeyName, "DisplayName", pName);

            if (sResult != "") {
                return sResult;
            }

            subKeyName = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

            sResult = ExistsInSubKey(Registry.LocalMachine, subKeyName, "DisplayName", pName);

            if (sResult != "") {
                return sResult;
            }

            return "";
        }

        private static String ExistsInSubKey(RegistryKey pRoot, String pSubKeyName, String pAttributeName, String pName) {
            using (var subkey = pRoot.OpenSubKey(pSubKeyName)) {
                if (subkey != null) {
                    foreach (String skName in subkey.GetSubKeyNames()) {
                        using (var sk = subkey.OpenSubKey(skName)) {
                            if (sk != null) {
                                var valueAsString = sk.GetValue(pAttributeName) as string;

                                if (valueAsString != null) {
                                    // A prefix match, so the first subkey in enumeration order
                                    // whose display name begins with the given name wins.
                                    if (valueAsString.StartsWith(pName)) {
                                        // If the matched entry has no InstallLocation value,
                                        // ToString throws and Main reports it in the message box.
                                        return sk.GetValue("InstallLocation").ToString();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return "";
        }
    }
}
