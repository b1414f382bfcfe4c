/*
 * Reads command-line options into an FWInstallConfig and, if no package was named, searches fixed
 * storage folders for one. It then runs FWInstallForm with that config and returns the form's exit
 * action. It signals other processes through marker files in \Temp: the cancelled and proceed
 * markers are deleted and a prompting marker is created at start. A cancelled marker is created on
 * a usage error, when there is nothing to install, or when the exit action is zero or more.
 * InstallerReport pairs an install stage and its state with a progress count.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;

namespace Agilent.CYVOTOR.Explorer.FirmwareInstall {
    static class Program {
        /// <summary>
        /// Prints the syntax and also creates the cancelled marker, so every caller that returns
        /// after Usage leaves cancellation signalled.
        /// </summary>
        static void Usage() {
            Console.WriteLine("Command Line Args: [/S {0|n|-1} ][/E {0|-1}] [/PKG <dir>] [/SELECTOR <model>] [<Package File>] [<Package File>] [/CLEAN <folder>] [/CHKSIZE <folder=freeMB> \n");
            File.Create("\\Temp\\.fwinstall_cancelled").Close();
        }
        /// <summary>
        /// Returns the package candidate with the greatest name across all three folders, or null.
        /// retPI carries over between folders, so a later folder replaces an earlier match only
        /// with a strictly greater name; on a tie the earlier folder wins.
        /// </summary>
        public static FileInfo SearchForPackages(FWInstallConfig installArgs) {
            string[] dirs = { "\\Hard Disk2", "\\Hard Disk", "\\Storage Card\\" };
            // For model "X" this matches names like "X_A.01"; with "X_A.01" and "X_A.02" present,
            // "X_A.02" is chosen.
            string searchPattern = installArgs.m_Model + "_A.*";  // All Platforms, model gets selected by /SELECTOR option
            FileInfo retPI = null;
            foreach (string dirName in dirs) {
                DirectoryInfo dirInfo = new DirectoryInfo(dirName);
                if (dirInfo.Exists) {
                    foreach (FileInfo fInfo in dirInfo.GetFiles(searchPattern)) {
                        // ZIP archives are skipped even when they match the pattern.
                        if (!fInfo.Name.EndsWith(".ZIP", StringComparison.CurrentCultureIgnoreCase)) {
                            if (retPI == null || fInfo.Name.CompareTo(retPI.Name) > 0) {
                                retPI = fInfo;
                            }
                        }
                    }
                    // Fallback: a file named exactly as the model is used only when nothing has
                    // matched yet and exactly one such file exists.
                    if (retPI == null) {
                        FileInfo[] modelFiles = dirInfo.GetFiles(installArgs.m_Model);
                        if (modelFiles.Length == 1) {
                            retPI = modelFiles[0];
                        }
                    }
                }
            }
            return retPI;
        }


        /// <summary>
        /// Returns 0 on argument errors and when nothing is to be installed; otherwise it returns
        /// the form's m_exitAction.
        /// </summary>
        public static int Main(string[] Args) {
            File.Delete("\\Temp\\.fwinstall_cancelled");
            File.Delete("\\Temp\\.fwinstall_proceed");
            if (!File.Exists("\\Temp\\.fwinstall_prompting")) {
                File.Create("\\Temp\\.fwinstall_prompting").Close();
            }
            FWInstallConfig fwConfig = new FWInstallConfig();
            int i = 0;
            // Each option consumes its own value, so i moves by two for options and by one for a
            // package path; any unrecognised token is treated as a package path.
            while (i != Args.Length) {
                if (Args[i].ToUpper().CompareTo("/PKG") == 0) {
                    i++;
                    if (i == Args.Length) {
                        Console.WriteLine("Not enough command line args");
                        Usage();
                        return 0;
                    }
                    DirectoryInfo pkgDir = new DirectoryInfo(Args[i]);
                    if (pkgDir.Exists) {
                        FileInfo[] pkgFiles = pkgDir.GetFiles("*.PKG");
                        foreach (FileInfo pkgFile in pkgFiles) {
                            fwConfig.m_PackageList.Add(pkgFile.FullName);
                        }
                        try {
                            // When reading config we need to copy the LOG file from old location if needed
                            string fName = "ROOTPACKAGEINFO.TXT";
                            // The copy runs only when the file is missing from m_LogDir and
                            // present in m_OldLogDir, so an existing new-location file is never
                            // overwritten.
                            if (!File.Exists(fwConfig.m_LogDir + fName) && File.Exists(fwConfig.m_OldLogDir+fName)) {
                                File.Copy(fwConfig.m_OldLogDir + fName, fwConfig.m_LogDir + fName);
                            }

                            StreamReader sr = new StreamReader(fwConfig.m_LogDir + fName);
                            // The file is read as up to three lines: media, package, model. A
                            // missing model line gives null, and any I/O failure is swallowed,
                            // leaving the earlier config values.
                            fwConfig.m_rootMedia = sr.ReadLine();
                            fwConfig.m_rootPackage = sr.ReadLine();
                            try {
                                fwConfig.m_Model = sr.ReadLine();
                            } catch { }
                            sr.Close();
                        } catch (Exception) {
                        }
                    }
                    i++;
                } else if (Args[i].ToUpper().CompareTo("/S") == 0) {
                    i++;
                    if (i == Args.Length) {
                        Console.WriteLine("Not enough command line args");
                        Usage();
                        return 0;
                    }
                    // Failed parsing aborts with Usage rather than continuing with a default start
                    // mode.
                    if (!int.TryParse(Args[i], out fwConfig.m_startMode)) {
                        Usage();
                        return 0;
                    }
                    i++;
                } else if (Args[i].ToUpper().CompareTo("/E") == 0) {
                    i++;
                    if (i == Args.Length) {
                        Console.WriteLine("Not enough command line args");
                        Usage();
                        return 0;
                    }
                    if (!int.TryParse(Args[i], out fwConfig.m_exitMode)) {
                        Usage();
                        return 0;
                    }
                    i++;
                } else if (Args[i].ToUpper().CompareTo("/SELECTOR") == 0) {
                    i++;
                    if (i == Args.Length) {
                        Console.WriteLine("Not enough command line args");
                        Usage();
                        return 0;
                    }
                    fwConfig.m_Model = Args[i];
                    i++;
                } else if (Args[i].ToUpper().CompareTo("/CLEAN") == 0) {
                    i++;
                    if (i == Args.Length) {
                        Console.WriteLine("Not enough command line args");
                        Usage();
                        return 0;
                    }
                    // The value is split on commas, so "A,B" gives two folders.
                    fwConfig.m_CleanFolders = Args[i].Split(',');
                    i++;
                } else {
                    fwConfig.m_PackageList.Add(Args[i]);
                    // When a package is passed in, we need to update ROOTPACKAGEINFO.TXT
                    File.Delete(fwConfig.m_LogDir + "ROOTPACKAGEINFO.TXT");
                    StreamWriter sw = new StreamWriter(fwConfig.m_LogDir + "ROOTPACKAGEINFO.TXT");
                    using (sw) {
                        sw.WriteLine(Args[i]);
                    }
                    i++;
                }
            }
            if (fwConfig.m_PackageList.Count == 0) {
                    // Package list still empty, we have to search for a package in the object store
                    FileInfo factoryPI = SearchForPackages(fwConfig);
                    if (factoryPI != null) {
                        // A package found by search is not a recorded root package, so any root
                        // package read by /PKG is cleared.
                        fwConfig.m_rootPackage = null;
                        fwConfig.m_PackageList.Add(factoryPI.FullName);
                    }
            }
            // Start mode -1 lets the form run with an empty package list; any other mode with no
            // package ends here as cancelled.
            if (fwConfig.m_PackageList.Count == 0 && fwConfig.m_startMode!= -1 ) {
                // No Package specified and not checking free memory, so signal cancellation
                File.Create("\\Temp\\.fwinstall_cancelled").Close();
                return 0;
            }
            // Spin up the app to start installation
            Application.Run(new FWInstallForm(fwConfig));
            // Non-negative exit actions are reported to other processes as cancellation; the value
            // is also the process exit code.
            if (fwConfig.m_exitAction >= 0) {
                // Create file indicating we cancelled
                File.Create("\\Temp\\.fwinstall_cancelled").Close();
            }
            return fwConfig.m_exitAction;
        }
    }

    /// <summary>
    /// Records where an install is: which stage it has reached, that stage's state, and a progress
    /// count.
    /// </summary>
    public class InstallerReport {
        public enum Stage {
            HEADERS,
            REMOVE,
            EXTRACT,
            VERIFY,
            COMPLETE
        }

        public enum State {
            NOT_STARTED,
            INPROGRESS,
            DONE_OK,
            DONE_ERROR
        }

        public Stage m_Stage;
        public State m_State;
        public int m_progress;
    }
}
