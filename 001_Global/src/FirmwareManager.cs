/*
 * Reads firmware package files and installs their contents. Each package holds a binary header, an
 * XML descriptor and the files' data stored one after another, and each file is written to the
 * destination path its descriptor lists. PerformLoadHeaders creates one PackageInstaller per
 * package, connects its events to a shared static log writer and to byte counters, and keeps only
 * the installers whose header and descriptor pass the checks. PerformInstall then runs stages over
 * that list in order: remove requested folders and old files, extract missing files, save each
 * descriptor, verify each file by MD5 and repair it from the package, and finally start the files
 * marked for execution. Byte counts flow through InstallBytesDone into static counters that become
 * a percentage for a BackgroundWorker, and stage changes go through reportStage. The static
 * writer, report and counters are shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;


using System.Collections;

using Agilent.CYVOTOR.Explorer.Utility;


namespace Agilent.CYVOTOR.Explorer.FirmwareInstall
{
    /// <summary>
    /// Each instance owns one package file and its parsed descriptor. The reader stays open from
    /// ReadPackageHeaderAndDescriptor until UnLoad, so Install and Verify can seek into the
    /// package's data area.
    /// </summary>
    public class PackageInstaller
    {
        // EVENT Handler for consumers to observe install activity
        public delegate void InstallActivityHandler(string msg);
        public delegate void InstallErrorHandler(string msg);
        /// <summary>
        /// The count is signed. Positive values add file sizes to the totals when a package is
        /// loaded, and negative values subtract bytes as they are extracted or hashed.
        /// </summary>
        public delegate void InstallBytesDoneHandler(int count);

        public event InstallErrorHandler InstallError;
        public event InstallActivityHandler LogActivity;
        public event InstallBytesDoneHandler InstallBytesDone;

        /// <summary>
        /// Opened by ReadPackageHeaderAndDescriptor, held open across the install stages, and
        /// closed by UnLoad.
        /// </summary>
        FileStream pkgFS;       // The package file
        BinaryReader pkgReader; // Binary Reader used to get anything out of package.

        /// <summary>
        /// Stays null until ReadPackageHeaderAndDescriptor parses the XML. Every instance method
        /// below dereferences it, so that call must come first.
        /// </summary>
        private PackageDescriptor m_PackageDescriptor=null;
        private byte[] m_xmlContents=null;
        /// <summary>
        /// Receives the MD5 that PackageDescriptor.Recall computes over the XML bytes. It is
        /// compared with the 16-byte checksum stored in the header.
        /// </summary>
        private byte[] m_xmlMD5 = null;

        /// <summary>
        /// Starts at the descriptor's entry count and is decremented by RemoveChanged for each file
        /// that is kept unchanged.
        /// </summary>
        private int m_Files=0;
        /// <summary>
        /// When both this and an entry's m_Args are non-null, an entry marked with "SELECT_" is
        /// processed only if its args also contain this selector.
        /// </summary>
        private string m_Selector = null;
        /// <summary>
        /// Stream position just after the XML descriptor, which is the start of the data area. Each
        /// entry's m_Offset is relative to it: with the XML ending at 4096 and an offset of 1000,
        /// the file data starts at byte 5096.
        /// </summary>
        private long m_FileDataPosition;

        /// <summary>
        /// Set by PerformInstall. Progress and stage reports go to it only when it is non-null.
        /// </summary>
        public static OpenNETCF.ComponentModel.BackgroundWorker worker = null;
        /// <summary>
        /// totalBytes only grows, on positive counts. totalBytesToDo grows on positive counts and
        /// shrinks on negative ones. totalBytesInPackage holds a snapshot of totalBytesToDo so the
        /// count can restart before the verify stage.
        /// </summary>
        public static int totalBytesInPackage = 0;
        public static int totalBytes = 0;
        public static int totalBytesToDo = 0;

        /// <summary>
        /// The selector is kept for the conditional extraction in Install and Verify.
        /// </summary>
        public PackageInstaller(string selector)
        {
            m_Selector = selector;
        }

        /// <summary>
        /// Each report helper raises its event only when a handler is attached, so an installer
        /// with no subscribers runs silently.
        /// </summary>
        private void reportInfo(string s)
        {
            if (LogActivity != null)
            {
                LogActivity(s);
            }
        }
        private void reportBytesDone(int count)
        {
            if (InstallBytesDone != null)
            {
                InstallBytesDone(count);
            }
        }
        private void reportError(string s)
        {
            if (InstallError != null)
            {
                InstallError(s);
            }
        }

        /// <summary>
        /// Copies fields from the loaded descriptor. It needs a prior successful
        /// ReadPackageHeaderAndDescriptor and returns true whenever it returns at all.
        /// </summary>
        public bool ReadPackageInfo(out string name, out string vers, out string date, out string info)
        {
            name = m_PackageDescriptor.m_Name;
            vers = m_PackageDescriptor.m_ReleaseVersion;
            date = m_PackageDescriptor.m_ReleaseDate;
            info = m_PackageDescriptor.m_ReleaseNotes;
            return true;
        }
        /// <summary>
        /// The header is read in this order: two 32-bit identifiers, the XML length, a 16-byte MD5,
        /// and a 32-bit offset; the XML follows. It returns false if the file is missing, if either
        /// identifier differs, or if the XML checksum does not match. Once the file is opened, the
        /// stream stays with the instance until UnLoad.
        /// </summary>
        public bool ReadPackageHeaderAndDescriptor(string packageFile)
        {
            // open the package file.
            if (!File.Exists(packageFile))
            {
                reportError("Package file not found" + packageFile);
                return false;
            }

            // Opened read-only and kept open, because ExtractFile seeks back into this same stream
            // later.
            pkgFS = new FileStream(packageFile, FileMode.Open, FileAccess.Read);
            pkgReader = new BinaryReader(pkgFS);

            
            // Verify Header 0x05773298
            if (pkgReader.ReadUInt32() != 0x05773298)
            {
                // bad format
                reportError("Bad header format of package file" + packageFile);
                return false;
            }
            // Verify Header 0x00000100
            if (pkgReader.ReadUInt32() != 0x00000100)
            {
                // not supported
                reportError("Package Version not supported "+packageFile);
                return false;
            }

            // Get XML file size
            uint xmlsize = pkgReader.ReadUInt32();

            // Get MD5 for xml description
            byte[] xmlmd5chksum = pkgReader.ReadBytes(16);

            // Get File Contents Offset
            uint fcfOffset = pkgReader.ReadUInt32();

            // Read PackageDescription XML.
            m_xmlContents = pkgReader.ReadBytes((int)xmlsize);

			
			reportInfo("$Reading Package Description");
            
			// Parses the XML bytes into the descriptor and computes their MD5 into m_xmlMD5 in the
			// same call.
			m_PackageDescriptor = PackageDescriptor.Recall(m_xmlContents,out m_xmlMD5);


            // Get the package files
            m_FileDataPosition = pkgReader.BaseStream.Position;
            // The data area starts where the XML ends, so this position has to be captured before
            // any other read moves the stream.
            m_Files = m_PackageDescriptor.m_Directory.Count;

            // Reports every entry's length as a positive count, which grows both static totals.
            // For example, entries of 1000 and 3000 bytes add 4000 to totalBytes and to
            // totalBytesToDo, and extraction and hashing count down against that.
            foreach (PackageFileEntry pfe in m_PackageDescriptor.m_Directory)
            {
                reportBytesDone((int)pfe.m_Length);
            }


            // The comparison runs only after the descriptor has been parsed and its sizes
            // reported.
            if(!PackageDescriptor.CheckSum(ref m_xmlMD5,ref xmlmd5chksum))
            {
                reportError("Package header checksum failed " + packageFile);
                return false;
            }
            
            // done
            return true;
        }
        /// <summary>
        /// Closes the package stream and its reader. ExtractFile, and the repair step in Verify,
        /// cannot read the package after this.
        /// </summary>
        public void UnLoad()
        {
            if (pkgFS != null)
            {
                pkgFS.Close();
            }
            if (pkgReader != null)
            {
                pkgReader.Close();
            }
            
        }
        public bool SavePackageDescriptorToFile(string destPath)
        {
            // destPath is joined directly, so it must end with a backslash. For example, "\Log\"
            // and the name "Main" give "\Log\Main.xml".
            string installxmlfile = destPath + m_PackageDescriptor.m_Name + ".xml";


            // Success requires both that the directory exists or can be created and that Save
            // returns non-null. Both failure paths end at the second warning and return false.
            if (CreateDirectoryPath(installxmlfile))
            {
                if (m_PackageDescriptor.Save(installxmlfile) != null)
                {
                    reportInfo("Install Package descriptor saved"+installxmlfile);
                    return true;
                }
            }
            else
            {
                reportInfo("Warning: Failed to Create directory for file " + installxmlfile);
            }
            reportInfo("Warning: Install Package descriptor saved  failed " + installxmlfile);
            return false;
        }

        /// <summary>
        /// Remove all files that are defined in this package.
        /// Note: Use for development only if you dont have the desciption file
        /// of the object. Should be called from a IO Thread.
        /// </summary>
        public void Remove()
        {
            // Uses the newly loaded descriptor's destination list. Each existing file has its
            // attributes cleared so read-only files can be deleted, and failures are only logged.
            reportInfo("Remove all files of package " + m_PackageDescriptor.m_Name);

            foreach (PackageFileEntry pfe in m_PackageDescriptor.m_Directory)
            {
                if (File.Exists(pfe.m_DestFile))
                {
                    try
                    {
                        reportInfo("...Deleting file "+pfe.m_DestFile);

                        FileInfo fi = new FileInfo(pfe.m_DestFile);
                        fi.Attributes = FileAttributes.Normal;
                        File.Delete(pfe.m_DestFile);
                    }
                    catch
                    {
                        reportInfo("...Deleting file failed( maybe busy!) " + pfe.m_DestFile);
                    }
                }
            }
        }
        /// <summary>
        /// Remove folders passed
        /// </summary>
        /// <param name="folders"> list of folders</param>
        private static void RemoveFolders(string[] folders)
        {
            // For each folder, deletes its subfolders recursively except "Lost Clusters", then its
            // files, then the folder itself. Failures are written straight to the static
            // logWriter, so that writer must be open when this runs.
            reportStage(InstallerReport.Stage.REMOVE, InstallerReport.State.INPROGRESS);

            foreach (string dir in folders)
            {
                DirectoryInfo directory = new DirectoryInfo(dir);
                DirectoryInfo[] subDirectories = directory.GetDirectories();

                foreach (DirectoryInfo subDirectory in subDirectories)
                {
                    if (subDirectory.Name != "Lost Clusters")
                    {
                        try
                        {
                            subDirectory.Delete(true);
                        }
                        catch (IOException)
                        {
                            logWriter.WriteLine("Not able to delete folder {0}", subDirectory.Name);                            
                        }
                    }
                }

                FileInfo[] files = directory.GetFiles();

                foreach (FileInfo file in files)
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (Exception)
                    {
                        logWriter.WriteLine("Not able to delete file {0}", file.FullName);   
                    }
                }
                // now that it's empty, remove the folder 
                try
                {
                    // This is a non-recursive delete, so it throws IOException when anything is
                    // left inside, such as the skipped "Lost Clusters" folder. That exception is
                    // logged and the loop continues.
                    directory.Delete();
                }
                catch (IOException)
                {
                    logWriter.WriteLine("Not able to delete folder {0}", directory.Name);                            
                }

                // This sits inside the loop, so DONE_OK is reported once per folder, each time
                // with the 500 ms pause in reportStage.
                reportStage(InstallerReport.Stage.REMOVE, InstallerReport.State.DONE_OK);
            }
        }
        /// <summary>
        /// Remove all files that were installed by a previous installation.
        /// Use the description file of that installaiton.
        /// Note: Should be called from a IO Thread.
        /// </summary>
        /// <param name="xmlFile">Path to the XML description file</param>
        public void Remove(string xmlFile)
    {
        // Read the XML file for directory
        PackageDescriptor installedpackage = PackageDescriptor.Create(xmlFile);

        // Works from the descriptor of the previous installation read from xmlFile, not from the
        // loaded package. Deletion failures go to reportError instead of the info log.
        reportInfo("Remove all files from previous installation " + installedpackage.m_Name + " Version=" + installedpackage.m_ReleaseVersion+" Date=" + installedpackage.m_ReleaseDate);

        foreach (PackageFileEntry pfe in installedpackage.m_Directory)
        {
            string fileToDelete = pfe.m_DestFile;
            if (File.Exists(fileToDelete))
            {
                try
                {
                    FileInfo fi = new FileInfo(pfe.m_DestFile);
                    fi.Attributes = FileAttributes.Normal;
                    File.Delete(fileToDelete);
                    reportInfo("...Deleting file " + fileToDelete);
                }
                catch (Exception e)
                {
                    string errmsg = e.ToString();
                    reportError("...Deleting file failed "+fileToDelete+ "\n" + errmsg);
                }
            }
        }
    }

        #region changed
        /// <summary>
        /// For each file of the previous installation, looks for an entry in the new package with
        /// the same destination path. If that file exists and both checksums match, the file is
        /// kept and its length is subtracted from progress, because Install skips files that
        /// already exist. A changed file is deleted so Install re-extracts it, unless it is marked
        /// SafeReplace. A file with no matching entry, or whose matched file is gone, is deleted as
        /// obsolete.
        /// </summary>
        public void RemoveChanged(string curXML)
        {
            // Read the install XML file for directory
            PackageDescriptor installedpackage = PackageDescriptor.Create(curXML);

            reportInfo("Checking files for changes");
            foreach (PackageFileEntry pfeInstalled in installedpackage.m_Directory)
            {
                // Investigate status of file.
                bool remove = true;
                
                foreach (PackageFileEntry pfeNew in m_PackageDescriptor.m_Directory)
                {
                    if (pfeInstalled.m_DestFile.CompareTo(pfeNew.m_DestFile) == 0)
                    { // name match
                        if (File.Exists(pfeNew.m_DestFile))
                        {
                            // The checksums compared here are the two descriptors' stored values.
                            // The file on disk is not hashed at this point.
                            if (PackageDescriptor.CheckSum(ref pfeInstalled.m_Checksum, ref pfeNew.m_Checksum))
                            {
                                remove = false;
                                reportInfo("..No Change: " + pfeNew.m_DestFile);
                                m_Files--; //nothing to install
                                // Install only extracts missing files and so never reports this
                                // file's bytes. Subtracting its length here keeps the percentage
                                // reachable.
                                reportBytesDone(- (int) pfeNew.m_Length);
                            }
                            else
                            { // File changed.  Kill the process
                                if (pfeNew.m_Args != null && pfeNew.m_Args.StartsWith("KillProcess"))
                                {
                                    // Args of the form "KillProcess name" are split on spaces, and
                                    // the second token is the process name. The 5000 is passed to
                                    // ProcessUtil as given.
                                    string[] s = pfeNew.m_Args.Split(' ');
                                    try
                                    {
                                        ProcessUtil.KillProcessByName(s[1], 5000);
                                    }
                                    catch (Exception)
                                    {
                                        reportInfo("...Unable to Kill Process: " + s[1]);
                                    }
                                }
                                // SafeReplace files stay on disk. Verify later finds the mismatch
                                // and replaces the file through a ".fix" copy.
                                if (pfeNew.m_Args != null && pfeNew.m_Args.StartsWith("SafeReplace"))
                                {
                                    remove = false;
                                    reportInfo("...Defer deleting File: " + pfeNew.m_DestFile);
                                    break;
                                }

                                try
                                {
                                    reportInfo("...Newer file found. First Delete " + pfeInstalled.m_DestFile);
                                    // remove is cleared before deleting, so a file whose deletion
                                    // fails is not tried again as obsolete after the loop.
                                    remove = false;
                                    FileInfo fi = new FileInfo(pfeInstalled.m_DestFile);
                                    fi.Attributes = FileAttributes.Normal;

                                    File.Delete(pfeInstalled.m_DestFile);
                                    
                                    break;
                                }
                                catch (Exception e)
                                {
                                    string errmsg = e.ToString();
                                    reportError("...Deleting file failed "+pfeInstalled.m_DestFile + "\n"+errmsg);
                                }
                                break;
                            }
                        }
                    }
                }
                // Still true when no new entry has the same destination, or when the matched
                // destination file does not exist. File.Delete does not throw for a file that is
                // already missing.
                if (remove)
                {
                    try
                    {
                        File.Delete(pfeInstalled.m_DestFile);
                        reportInfo("...Obsolete file: " + pfeInstalled.m_DestFile);
                    }
                    catch (Exception e)
                    {
                        string errmsg = e.ToString();
                        reportInfo("ERROR: Deleting obsolete file " + pfeInstalled.m_DestFile + "\n" + errmsg);
                    }
                }                
            }
        }
        #endregion changed

        /// <summary>
        /// Will create the disk directory path for a given filepath and name
        /// @param filePathAndName String in the form of [path][filename]
        /// Return true if valid directory path.
        /// Note: Should be called from a IO Thread.
        /// </summary>
        /// <param name="filePathAndName">filePathAndName</param>
        /// <returns></returns>
        private bool CreateDirectoryPath(string filePathAndName)
        {
            // The right-to-left split with a count of 2 cuts only at the last backslash. For
            // example, "\Temp\App\a.dll" gives "\Temp\App", and "\a.dll" gives an empty path,
            // which returns true.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"\\", System.Text.RegularExpressions.RegexOptions.RightToLeft);   
            string [] fns = reg.Split(filePathAndName,2);

            string pth= fns[0];
            if (pth == null || pth.CompareTo("") == 0)
            {
                return true;
            }

            DirectoryInfo di = new DirectoryInfo(pth);
            if (! di.Exists)
            {
                di.Create();
            }

            // DirectoryInfo caches its state, so a fresh instance is needed to see whether Create
            // worked.
            di = new DirectoryInfo(pth); //refresh and test again.
            return di.Exists;
        }
        /// <summary>
        /// Extract a file from the pacakge.
        /// should be called from a IO Thread.
        /// </summary>
        /// <param name="fileEntry">Package file entry from descriptor</param>
        /// <param name="fileName">destination path and file name</param>
        private void ExtractFile(PackageFileEntry fileEntry,string fileName)
        {
            // Seeks the shared package stream to the entry's data, then copies exactly m_Length
            // bytes in chunks of at most 64 KiB, reporting each chunk as a negative count. For
            // example, 150000 bytes are copied as 65536, 65536 and 18928.
            pkgReader.BaseStream.Position = m_FileDataPosition + fileEntry.m_Offset; // This should be the beginning of the file data

            // FileMode.Create truncates an existing file, including a leftover ".fix" file from
            // Verify.
            FileStream outFS = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            BinaryWriter outWriter = new BinaryWriter(outFS);
            reportInfo("...Extracting file: " + fileName);
            byte[] buffer = new byte[65536];
            long endpos = m_FileDataPosition + fileEntry.m_Offset + fileEntry.m_Length;
            try
            {
                while (pkgReader.BaseStream.Position != endpos)
                {
                    int copybytes = buffer.Length;
                    if (pkgReader.BaseStream.Position + buffer.Length > endpos)
                    {
                        copybytes = (int)(endpos - pkgReader.BaseStream.Position);
                    }
                    copybytes = pkgReader.Read(buffer, 0, copybytes);
                    // A read of zero means the package stream has ended, so the loop stops instead
                    // of spinning forever at a position short of endpos.
                    if (copybytes == 0)
                    {
                        break; // the package ends before the file's data does
                    }
                    outWriter.Write(buffer, 0, copybytes);
                    reportBytesDone(-copybytes);
                }
                outWriter.Flush();
            }
            finally
            {
                // Closing the writer also closes outFS, even when a read or write throws.
                outWriter.Close();
            }
        }
        /// <summary>
        /// Install all files to destination from package.
        /// </summary>
        public void Install()
        {
            // open the stream to the data portion of the package file.
            reportInfo("Extracting files from package: "+m_PackageDescriptor.m_Name);
     
            // Entries are processed in descriptor order, and each destination directory is created
            // on demand.
            foreach (PackageFileEntry pfe in m_PackageDescriptor.m_Directory)
            {
                string destFile = pfe.m_DestFile;

                //Conditional extraction
                if (pfe.m_Args != null && m_Selector != null)
                {
                    // An entry whose args contain "SELECT_" is skipped unless they also contain
                    // the selector, while entries without "SELECT_" are always installed. For
                    // example, with the selector "SELECT_A", args of "SELECT_B" are skipped and
                    // "SELECT_A SELECT_B" are installed.
                    if (pfe.m_Args.Contains("SELECT_") && !pfe.m_Args.Contains(m_Selector))
                    {
                        continue;
                    }
                }

                // Files that already exist are left alone. This covers files RemoveChanged kept as
                // unchanged and deferred SafeReplace files, which Verify handles.
                if (!File.Exists(destFile))
                {
                    if (!CreateDirectoryPath(pfe.m_DestFile))
                    {
                        reportInfo("...Failed to Create Directory for  " + pfe.m_DestFile);
                        continue;
                    }
                    ExtractFile(pfe,destFile);
                }
            }
        }
        /// <summary>
        /// Computes the MD5 checksum for a given file (file path+file name).
        /// Should be called from a IO Thread.
        /// </summary>
        /// <param name="file">File path and file name</param>
        /// <param name="md5value">out MD5 16 Bytes</param>
        /// <returns></returns>
        public static uint ComputeFileMD5(PackageInstaller pInstaller, string file, out byte[] md5value)
        {
            byte[] buffer;

            // A missing file returns a length of 0 and a null hash, and reports no progress.
            FileInfo fi = new FileInfo(file);
            if (!fi.Exists)
            {
                md5value = null;
                return 0;
            }

            FileStream checkFS = new FileStream(file, FileMode.Open, FileAccess.Read);

            System.Security.Cryptography.MD5 md5 = new
                System.Security.Cryptography.MD5CryptoServiceProvider();

            System.Security.Cryptography.CryptoStream cryptostream = new
                System.Security.Cryptography.CryptoStream(checkFS, md5,
                    System.Security.Cryptography.CryptoStreamMode.Read);

            buffer = new byte[65536];
            
            // Reading through the CryptoStream feeds every byte into the MD5. The loop tracks
            // checkFS.Position against the file length and reports each chunk as negative progress
            // to the given installer's counters.
            while (checkFS.Position != fi.Length)
            {
                int copybytes = buffer.Length;
                if ((checkFS.Position + buffer.Length) > fi.Length)
                {
                    copybytes = (int)(fi.Length - checkFS.Position);
                }
                cryptostream.Read(buffer, 0, copybytes);
                pInstaller.reportBytesDone(-copybytes);
            }
            
            cryptostream.FlushFinalBlock();
            cryptostream.Close();
            
            // The hash is read only after the crypto stream has been finalized and closed.
            md5value = md5.Hash;
            return (uint)fi.Length;
        }
        /// <summary>
        /// Verifies that the destination path has correct installed contents.
        /// using the package installer object initialized with a descriptor.
        /// Should be called from a IO Thread.
        /// </summary>
        public void Verify()
        {    // Verify I have all target contents installed (Development facility)
            // For each selected entry, hashes the destination file and compares its length and MD5
            // with the descriptor. On a mismatch, extracts the entry to "<dest>.fix", replaces the
            // original with it, and hashes again to confirm.
            reportInfo("Verify files phase. Package:"+ m_PackageDescriptor.m_Name);

            // Compare the current targets for the package version computed MD5 with the file from manifest.
            // if not the same, repair/log the target file. 
            byte[] md5;
 
            
            foreach (PackageFileEntry pfe in m_PackageDescriptor.m_Directory)
            {
                // The count is saved before hashing so that, on a mismatch, the bytes hashed from
                // the bad file can be undone before the repair reports its own bytes.
                int savedTotalBytesToDo = totalBytesToDo;
                // Selective installation
                if (pfe.m_Args != null && m_Selector != null)
                {
                    if (pfe.m_Args.Contains("SELECT_") && !pfe.m_Args.Contains(m_Selector))
                    {
                        continue;
                    }
                }

                reportInfo("...Verifying File: " + pfe.m_DestFile);

                // is this file contents changed??
                uint len = PackageInstaller.ComputeFileMD5(this, pfe.m_DestFile, out md5);

                // A missing file returns a length of 0, so this fails at the length test for any
                // entry with a non-zero length, before CheckSum sees the null hash.
                if (pfe.m_Length == len && PackageDescriptor.CheckSum(ref md5, ref pfe.m_Checksum))
                {
                    reportInfo("...File Verified: " + pfe.m_DestFile);
                    continue; // Everything is fine proceed
                }
                else
                {
                    totalBytesToDo = savedTotalBytesToDo; // Reset byte count

                    if (pfe.m_Args != null && pfe.m_Args.StartsWith("SafeReplace"))
                    {
                        reportInfo("...Safe Replace: " + pfe.m_DestFile);

                    }           
                    else
                    {
                        reportInfo("...File was changed after previous install." + pfe.m_DestFile);
                        reportInfo("...Fixing file from package " + pfe.m_DestFile);
                    }
                    // pkgReader is set only by ReadPackageHeaderAndDescriptor, so repair needs the
                    // package to still be open.
                    if (pkgReader != null)
                    {
                        try
                        {
                            
                            // Clears any leftover ".fix" file. File.Delete does not fail when the
                            // file is absent.
                            File.Delete(pfe.m_DestFile + ".fix");

                            reportInfo("...Safe replace of file " + pfe.m_DestFile);
                            //extract to a tmp file and replace that way.
                            ExtractFile(pfe, pfe.m_DestFile + ".fix");
                            // The new copy is fully extracted before the original is deleted, so a
                            // failed extraction leaves the original in place. Any exception in
                            // these steps ends at the catch-all below.
                            File.Delete(pfe.m_DestFile);
                            File.Move(pfe.m_DestFile + ".fix", pfe.m_DestFile);

                            len = PackageInstaller.ComputeFileMD5(this, pfe.m_DestFile, out md5);

                            if (pfe.m_Length == len && PackageDescriptor.CheckSum(ref md5, ref pfe.m_Checksum))
                            {
                                reportInfo("...File Verified: " + pfe.m_DestFile);
                                continue;
                            }
                            else
                            {
                                reportInfo("...Couldn't restore file: " + pfe.m_DestFile);
                            }
                        }
                        catch
                        {
                            reportInfo("ERROR: File was not replaced (inuse or attributes!) "+pfe.m_DestFile);
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// Starts, in descriptor order, each file whose args contain "/EXECUTE", without waiting
        /// for any of them. The text after the marker becomes the command line: "/EXECUTE -r" gives
        /// " -r". The working directory is the grandparent of the file, so "\Windows\App\setup.exe"
        /// runs in "\Windows".
        /// </summary>
        public void Execute()
        {
            // Execute or do more stuff defined in the Package description.
            // notice that order in the package filename table is important here for dependencies..
            reportInfo("Execute Phase");

            foreach (PackageFileEntry pfe in m_PackageDescriptor.m_Directory)
            {
                string exeStr = "/EXECUTE";
                if (pfe.m_Args != null && pfe.m_Args.Contains(exeStr))
                {
                    reportInfo("...File marked for execute file " + m_PackageDescriptor.m_Name + ":" + pfe.m_DestFile);

                    string theArgs = pfe.m_Args.Substring(pfe.m_Args.IndexOf(exeStr) + exeStr.Length);// get Argument. 
                    // DirectoryInfo is used here only for FullName and Parent of the file path.
                    DirectoryInfo di = new DirectoryInfo(pfe.m_DestFile);

                    System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(di.FullName, theArgs);
                    psi.WorkingDirectory = di.Parent.Parent.FullName;
                    psi.UseShellExecute=false;
                    reportInfo("...Executing: " + di.FullName +" "+theArgs);
                    System.Diagnostics.Process.Start(psi);

                }
            }
        }

        #region static methods and members
        /// <summary>
        /// Collects log lines during PerformLoadHeaders. PerformInstall later copies them into the
        /// real install log and deletes this file.
        /// </summary>
        private static string tmpLogfile = @"\Temp\.installlog.txt";
        /// <summary>
        /// Shared by every installer's static handlers, which write only while it is non-null.
        /// </summary>
        static StreamWriter logWriter;
        /// <summary>
        /// One report object is reused for every ReportProgress call. It is created in
        /// PerformLoadHeaders, so reportStage needs that call first.
        /// </summary>
        private static InstallerReport report;
        /// <summary>
        /// Holds the most recently created installer. Handlers are detached from this one at the
        /// end of PerformInstall.
        /// </summary>
        private static PackageInstaller installer; //used for event registering
        

        /// <summary>
        /// Native Windows CE calls that read and set the split of memory pages between storage and
        /// program RAM.
        /// </summary>
        [DllImport("CoreDll.dll")]
        public static extern int GetSystemMemoryDivision(ref UInt32 lpdwStorePages,
                                                  ref UInt32 lpdwRamPages, ref UInt32 lpdwPageSize);
        [DllImport("CoreDll.dll")]
        public static extern int SetSystemMemoryDivision(
                                        UInt32 lpdwStorePages);


        // Read the header from a package file.
        /// <summary>
        /// Reads the package description information.
        /// </summary>
        /// <param name="descriptorFile"></param>
        /// <param name="vers"></param>
        /// <param name="date"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static bool ReadPackageInfo(string descriptorFile, out string vers, out string date, out string info)
        {
            // Any exception while parsing the descriptor gives false, with all three outputs set
            // to null.
            try 
            {
                PackageDescriptor installedpackage = PackageDescriptor.Create(descriptorFile);
                vers = installedpackage.m_ReleaseVersion;
                date = installedpackage.m_ReleaseDate;
                info = installedpackage.m_ReleaseNotes;
                return true;
            }
            catch (Exception)
            {
                vers = null;
                date = null;
                info = null;

                return false;
            }
        }

        /// <summary>
        /// Builds the installer list for PerformInstall. It recreates the shared report and the
        /// temporary log, creates one installer per package path with the static handlers attached,
        /// and keeps only the installers whose header and descriptor read succeeds.
        /// </summary>
        public static ArrayList PerformLoadHeaders(ArrayList packageList, string selector)
        {
            ArrayList InstallerList = new ArrayList();

            report = new InstallerReport();
            File.Delete(tmpLogfile);

            logWriter = new StreamWriter(tmpLogfile);
            PackageInstaller.pInstaller_LogActivity("$Starting Firmware Install...");
            foreach (string pkgFile in packageList)
            {

                PackageInstaller.pInstaller_LogActivity("Process install package file: " + pkgFile);
                installer = new PackageInstaller(selector);
                installer.LogActivity += new PackageInstaller.InstallActivityHandler(pInstaller_LogActivity);
                installer.InstallBytesDone += new PackageInstaller.InstallBytesDoneHandler(pInstaller_InstallBytesDone);
                installer.InstallError += new PackageInstaller.InstallErrorHandler(pInstaller_InstallError);
                if (installer.ReadPackageHeaderAndDescriptor(pkgFile))
                {
                    InstallerList.Add(installer);
                }
            }

            // The temporary log is closed here. PerformInstall opens the final log and copies this
            // content into it.
            logWriter.Close();
            return InstallerList;
        }


        /// <summary>
        /// Do Package install
        /// </summary>
        /// <param name="bgworker">Background worker receiving the progress</param>
        public static void PerformInstall(OpenNETCF.ComponentModel.BackgroundWorker bgworker, string  FWInstallLogDir, ArrayList InstallerList, string[] dirsToRemove)
        {
            // Stored in the static field so the byte and stage handlers can report to it.
            worker = bgworker;
            // FWInstallLogDir is joined directly, so it must end with a backslash.
            string pLog = FWInstallLogDir + "INSTALLLOG.TXT";
            // create a writer and open the file
            if (!File.Exists(pLog))
            {
                logWriter = new StreamWriter(pLog);
            }
            else
            {
                // Install during shutdown the old dcCommLib uses the log file?, sleep some and try again
                int retry = 5;
                // Up to five attempts to append, 2 seconds apart, or about 10 seconds in all.
                // After that, the log goes to a file at the root.
                while (retry != 0)
                {
                    try
                    {
                        logWriter = File.AppendText(pLog);
                    }
                    catch (Exception)
                    {
                        retry--;
                        System.Threading.Thread.Sleep(2000);
                        continue;
                    }
                    break;
                }
                if (retry == 0)
                {
                    logWriter = new StreamWriter(@"\INSTALLOG.TXT");
                }
            }

            // Sets storage to 60% of all storage and RAM pages together, before any files are
            // written.
            PackageInstaller.AdjustStorageMemory(60);
            
            // AutoFlush writes each log line to disk immediately.
            logWriter.AutoFlush = true;

            StreamReader streamReader = new StreamReader(tmpLogfile);
            logWriter.Write(streamReader.ReadToEnd());
            streamReader.Close();
            File.Delete(tmpLogfile);



            // At this point totalBytesToDo holds the sum of all package entry lengths reported
            // during loading. The snapshot is used to restart the countdown before the verify
            // stage.
            totalBytesInPackage = totalBytesToDo;
            if (dirsToRemove != null)
            {
                RemoveFolders(dirsToRemove);
            }

            reportStage(InstallerReport.Stage.REMOVE, InstallerReport.State.INPROGRESS);

            // I also require my own installed package descriptor
            // Therefore saved in the install log directory
            foreach (PackageInstaller pInstaller in InstallerList)
            {
                string savedXML = FWInstallLogDir +pInstaller.m_PackageDescriptor.m_Name+".xml";
                
                // A descriptor saved by an earlier install selects the comparison in
                // RemoveChanged. Without one, every destination listed in the new package is
                // deleted.
                if (File.Exists(savedXML))
                {// Remove the files
                    pInstaller.RemoveChanged(savedXML); // use previous installation descriptor
                }
                else
                {
                    pInstaller.Remove();// use new as supplied.
                }
            }

            //  After this we can install
            reportStage(InstallerReport.Stage.REMOVE, InstallerReport.State.DONE_OK);

            // Cancellation is checked only between stages, and worker is dereferenced here, so a
            // non-null BackgroundWorker is required.
            if (worker.CancellationPending)
            {
                logWriter.Close();
                logWriter = null;
                return ;
            }


            reportStage(InstallerReport.Stage.EXTRACT, InstallerReport.State.INPROGRESS);

            foreach (PackageInstaller pInstaller in InstallerList)
            {
                pInstaller.Install(); // Perform installation
            }

            if (worker.CancellationPending)
            {
                logWriter.Close();
                logWriter = null;
                return;
            }

            reportStage(InstallerReport.Stage.EXTRACT, InstallerReport.State.DONE_OK);


            // Verify
            totalBytesToDo = totalBytesInPackage;

            reportStage(InstallerReport.Stage.VERIFY, InstallerReport.State.INPROGRESS);

            foreach (PackageInstaller pInstaller in InstallerList)
            {
                // The descriptor is saved before verifying, so the next run's RemoveChanged
                // compares against this package.
                pInstaller.SavePackageDescriptorToFile(FWInstallLogDir); // save my package 
                pInstaller.Verify();
            }

            reportStage(InstallerReport.Stage.VERIFY, InstallerReport.State.DONE_OK);
            if (worker.CancellationPending)
            {
                logWriter.Close();
                logWriter = null;
                return;
            }

            installer.LogActivity -= new PackageInstaller.InstallActivityHandler(pInstaller_LogActivity);
            installer.InstallBytesDone -= new PackageInstaller.InstallBytesDoneHandler(pInstaller_InstallBytesDone);
            installer.InstallError -= new PackageInstaller.InstallErrorHandler(pInstaller_InstallError);
            // Once logWriter is null, the static handlers drop any log lines from the Execute
            // stage.
            logWriter.Close();
            logWriter = null;
            foreach (PackageInstaller pInstaller in InstallerList)
            {
                // Cancellation is checked before each Execute. COMPLETE is reported only if every
                // package ran.
                if (worker.CancellationPending)
                {
                    return;
                }

                pInstaller.Execute(); // Perform Post Install
            }

            reportStage(InstallerReport.Stage.COMPLETE, InstallerReport.State.DONE_OK);

        }

        static void pInstaller_InstallError(string msg)
        {
            if (logWriter != null)
            {
                logWriter.WriteLine("ERROR: {0}", msg);
            }
        }

        /// <summary>
        /// A positive count grows both totals, while a negative one only lowers the remaining
        /// count. The percentage is 100 minus remaining over total: 1000 remaining out of 4000
        /// gives 100 - 25 = 75.
        /// </summary>
        static void pInstaller_InstallBytesDone(int count)
        {
            if (count > 0)
            {
                totalBytes += count;
                totalBytesToDo += count;
            }
            else
            {
                totalBytesToDo += count;
            }

            int percentComplete = 100 - (int)(((double)totalBytesToDo / totalBytes) * 100);
            if (worker != null)
            {
                // Each progress report pauses for 10 ms, which applies to every chunk extracted or
                // hashed.
                System.Threading.Thread.Sleep(10);
                worker.ReportProgress(percentComplete, report);

                if (worker.CancellationPending)
                {
                    logWriter.WriteLine("Cancel Pending: {0}.. We will exit");
                }
            }
        }

        static void pInstaller_LogActivity(string msg)
        {
            if (logWriter != null)
            {
                logWriter.WriteLine(msg);
            }
        }
        #endregion static methods and members


        #region report
        /// <summary>
        /// Report Current Background status.
        /// </summary>
        /// <param name="stage">Current stage</param>
        /// <param name="state">Current state</param>
        private static void reportStage(InstallerReport.Stage stage, InstallerReport.State state)
        {
            // Stage changes are sent with -1 as the percentage, unlike the byte-based values. Each
            // one pauses for 500 ms.
            report.m_State = state;
            report.m_Stage = stage;
            if (worker != null)
            {
                worker.ReportProgress(-1, report);
            }
            System.Threading.Thread.Sleep(500);
        }
        /// <summary>
        /// Sets the storage memory to the given percentage of the total
        /// storage and program memory pages.
        /// </summary>
        public static void AdjustStorageMemory(uint percent)
        {
            uint storePages = 0;
            uint ramPages = 0;
            uint pageSize = 0;
            GetSystemMemoryDivision(ref storePages, ref ramPages, ref pageSize);
            // The page size is not used. For example, 2000 store pages plus 6000 RAM pages at 60
            // percent give 4800 store pages.
            storePages = ((storePages + ramPages) * percent) / 100;

            SetSystemMemoryDivision(storePages);
        }
        #endregion report
    }   // class PackageInstaller
}
