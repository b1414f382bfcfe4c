/*
 * Runs the firmware installer end to end inside the working directory that InTempDirectory gives
 * each test, so the installer's backslash paths are used as they stand. WritePackage builds
 * package files byte by byte: a fixed header, the descriptor XML produced by
 * PackageDescriptor.Save, then every entry's content back to back, each directory entry carrying
 * its offset, length and MD5. Start runs Program.Main on the shared window thread through
 * Ui.Start, and Finish waits for it, so a test can drive the installer's form in between with
 * OnForm and Raise. Assertions read the installed files under App, the install log and the marker
 * files left in \Temp.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Agilent.CYVOTOR.Explorer.FirmwareInstall;
using Agilent.CYVOTOR.Explorer.Utility;
using Xunit;

namespace Tests
{
	public class FirmwareInstallTests : InTempDirectory
	{
		/// <summary>
		/// Log reads INSTALLLOG.TXT from this folder, and the descriptor of an installed package is
		/// saved here under the package's name (Demo.xml).
		/// </summary>
		const string LogDir = "\\UserData\\FWInstallLog\\";
		/// <summary>
		/// This marker appears when the start time runs out, on F6, on a usage error and when
		/// nothing is installable, but not when a running install is cancelled
		/// (CancelDuringInstallAborts).
		/// </summary>
		const string Cancelled = "\\Temp\\.fwinstall_cancelled";
		/// <summary>
		/// When no package is named, the installer scans this folder; tests create it to put media
		/// in and delete it to take media out.
		/// </summary>
		const string MediaDir = "\\Storage Card\\";
		const string App = "\\App\\";	// where the packages install

		/// <summary>
		/// m_run completes when Program.Main returns on the window thread; the lambda stores Main's
		/// result in m_exit, so Finish reads it only after the task has ended.
		/// </summary>
		Task m_run;
		int m_exit;

		/// <summary>
		/// One file to pack: destination path, text content stored as UTF-8, and an optional
		/// argument string such as SELECT_N9913A, SafeReplace or "KillProcess name".
		/// </summary>
		class Entry
		{
			public string Dest;
			public string Content;
			public string Args;
		}

		static Entry E(string dest, string content, string args = null)
		{
			return new Entry { Dest = dest, Content = content, Args = args };
		}

		/// <summary>Writes a .PKG: header, the descriptor as PackageDescriptor.Save writes it, then the file data.</summary>
		static void WritePackage(string path, string name, params Entry[] entries)
		{
			// These are the header values of a well-formed package; the longer overload lets
			// HeaderErrorsAreReportedInTheLog vary the magic, the version and the checksum.
			WritePackage(path, name, 0x05773298, 0x100, false, entries);
		}

		static void WritePackage(string path, string name, uint magic, uint version, bool badChecksum, params Entry[] entries)
		{
			PackageDescriptor descriptor = new PackageDescriptor();
			descriptor.m_Name = name;
			descriptor.m_ReleaseVersion = "1.0";
			descriptor.m_ReleaseDate = "2026-12-10";
			descriptor.m_ReleaseNotes = "First line\nSecond line";
			descriptor.m_Directory = new ArrayList();
			// Each offset is the stream length before that entry is written: for "alpha" then
			// "beta" the offsets are 0 and 5, the lengths 5 and 4.
			MemoryStream data = new MemoryStream();
			foreach (Entry e in entries)
			{
				byte[] content = Encoding.UTF8.GetBytes(e.Content);
				PackageFileEntry pfe = new PackageFileEntry(null, e.Dest, e.Args);
				pfe.m_Length = (uint)content.Length;
				pfe.m_Offset = (uint)data.Length;
				// The installer checks each written file against this MD5 of the entry's content,
				// as the "File Verified" log line and VerifyRepairsFileChangedAfterInstall show.
				pfe.m_Checksum = MD5.Create().ComputeHash(content);
				descriptor.m_Directory.Add(pfe);
				data.Write(content, 0, content.Length);
			}
			// Save writes the XML to a temporary file and returns the bytes that go into the
			// header as its checksum; the XML is read back to be embedded and the temporary file
			// is removed.
			byte[] md5 = descriptor.Save(path + ".xml");
			byte[] xml = File.ReadAllBytes(path + ".xml");
			File.Delete(path + ".xml");
			// A blank checksum of the same length keeps the header layout but fails the
			// installer's check, giving the "header checksum failed" error.
			if (badChecksum) md5 = new byte[16];
			using (BinaryWriter w = new BinaryWriter(File.Create(path + ".part")))
			{
				// Header order: magic, version, descriptor length, 16-byte checksum and a zero
				// word; the length field tells a reader where the descriptor ends and the file
				// data begins.
				w.Write(magic);
				w.Write(version);
				w.Write((uint)xml.Length);
				w.Write(md5);
				w.Write(0u);
				w.Write(xml);
				w.Write(data.ToArray());
			}
			File.Move(path + ".part", path);	// appears whole, as on inserted media
		}

		void Start(params string[] args)
		{
			PackageInstaller.worker = null;	// as in a new process: no worker of an earlier run
			// Main runs on the window thread, so its forms live on the thread that OnForm marshals
			// to.
			m_run = Ui.Start(() => m_exit = Program.Main(args));
		}

		int Finish()
		{
			// The 30-second limit turns a hung installer into a test failure rather than a hung
			// test run.
			Assert.True(m_run.Wait(30000), "FirmwareInstall did not end");
			return m_exit;
		}

		int Run(params string[] args)
		{
			Start(args);
			return Finish();
		}

		static Form WaitForForm()
		{
			Form form = null;
			// Mono keeps a form closed while it loads among the open ones: the shown one is the installer's
			WaitFor(() => (form = Application.OpenForms.Cast<Form>().LastOrDefault(f => !f.IsDisposed && f.IsHandleCreated && f.Visible)) != null, "the installer's window");
			return form;
		}

		static string TextOf(Form form, string name)
		{
			string text = null;
			// Find searches nested controls too; index 0 throws if no control has that name, and
			// the read runs on the form's own thread.
			OnForm(form, () => text = form.Controls.Find(name, true)[0].Text);
			return text;
		}

		static void WaitForVisible(Form form, string name)
		{
			bool visible = false;
			// Visibility is polled, and each read is marshalled onto the window thread.
			WaitFor(() => { OnForm(form, () => visible = form.Controls.Find(name, true)[0].Visible); return visible; }, name);
		}

		static string Log()
		{
			return File.ReadAllText(LogDir + "INSTALLLOG.TXT");
		}

		[Fact]
		public void InstallsPackageNamedOnCommandLineWhenStarted()
		{
			WritePackage("Demo.PKG", "Demo", E(App + "a.txt", "alpha"), E(App + "b.txt", "beta"));

			// The value after /S sets the start behaviour: with 30 the window waits for F1 or F6,
			// 1 runs out and cancels, 0 starts at once, and -1 waits for media.
			Start("/S", "30", "Demo.PKG");
			Form form = WaitForForm();
			WaitFor(() => TextOf(form, "releaseVersion") == "1.0", "the package's version");
			Assert.Equal("2026-12-10", TextOf(form, "releaseDate"));
			Assert.Contains("Second line", TextOf(form, "infoText"));
			// F1 starts the install on the shown package.
			OnForm(form, () => Raise(form, "OnKeyUp", new KeyEventArgs(Keys.F1)));
			OnForm(form, () => Raise(form, "OnKeyUp", new KeyEventArgs(Keys.F1)));	// while it installs: no second start
			Assert.Equal(0, Finish());

			Assert.Equal("alpha", File.ReadAllText(App + "a.txt"));
			Assert.Equal("beta", File.ReadAllText(App + "b.txt"));
			Assert.Contains("...File Verified: " + App + "b.txt", Log());
			// The saved descriptor is what a later /PKG run shows, and the proceed marker is left
			// after a completed install.
			Assert.True(File.Exists(LogDir + "Demo.xml"));
			Assert.True(File.Exists("\\Temp\\.fwinstall_proceed"));
		}

		[Fact]
		public void StartTimeRunningOutCancels()
		{
			WritePackage("P.PKG", "P", E(App + "p.txt", "p"));
			// The exit code is 0 even on a cancel; only the marker file tells the outcome.
			Assert.Equal(0, Run("/S", "1", "P.PKG"));
			Assert.True(File.Exists(Cancelled));
			Assert.False(File.Exists(App + "p.txt"));
		}

		[Fact]
		public void InstallsOnlyEntriesSelectedForTheModel()
		{
			WritePackage("Sel.PKG", "Sel", E(App + "common.txt", "c"), E(App + "n9912.txt", "12", "SELECT_N9912A"), E(App + "n9913.txt", "13", "SELECT_N9913A"));
			// With /SELECTOR N9913A, entries without arguments and those whose SELECT_ argument
			// names that model are installed, and the others are skipped.
			Assert.Equal(0, Run("/S", "0", "/SELECTOR", "N9913A", "Sel.PKG"));
			Assert.True(File.Exists(App + "common.txt"));
			Assert.True(File.Exists(App + "n9913.txt"));
			Assert.False(File.Exists(App + "n9912.txt"));
		}

		[Fact]
		public void SafeReplaceDefersTheDeleteAndReplacesThroughFixCopy()
		{
			// The first run puts lib.dll in place, so the second run has an existing file to
			// replace.
			WritePackage("v1.PKG", "Safe", E(App + "lib.dll", "old", "SafeReplace"));
			Assert.Equal(0, Run("/S", "0", "v1.PKG"));
			WritePackage("v2.PKG", "Safe", E(App + "lib.dll", "new", "SafeReplace"));
			Assert.Equal(0, Run("/S", "0", "v2.PKG"));

			// The new content is in place and no leftover copy remains beside it, while the log
			// records both the deferred delete and the safe replace.
			Assert.Equal("new", File.ReadAllText(App + "lib.dll"));
			Assert.False(File.Exists(App + "lib.dll.fix"));
			Assert.Contains("...Defer deleting File: " + App + "lib.dll", Log());
			Assert.Contains("...Safe replace of file " + App + "lib.dll", Log());
		}

		[Fact]
		public void KillProcessEndsTheRunningProcessBeforeReplacingItsFile()
		{
			// The process id makes the executable name unique, so killing by that name reaches
			// only this test's processes.
			string name = "fwsleeper" + Process.GetCurrentProcess().Id;
			string exe = Path.Combine(Root, name);
			// Copies sleep under the unique name so the processes can be found by name; this needs
			// a host with cp and /bin/sleep.
			Process.Start("cp", "/bin/sleep " + exe).WaitForExit();
			WritePackage("v1.PKG", "Svc", E(App + "svc.bin", "one", "KillProcess " + name));
			Assert.Equal(0, Run("/S", "0", "v1.PKG"));

			// A 60-second sleep outlasts the 5-second waits below, so an exit within them shows
			// the installer ended the process.
			Process running = Process.Start(exe, "60");
			Process second = Process.Start(exe, "60");	// all processes of that name end
			try
			{
				WritePackage("v2.PKG", "Svc", E(App + "svc.bin", "two", "KillProcess " + name));
				Assert.Equal(0, Run("/S", "0", "v2.PKG"));
				Assert.True(running.WaitForExit(5000), "the process still runs");
				Assert.True(second.WaitForExit(5000), "the second process still runs");
				Assert.Equal("two", File.ReadAllText(App + "svc.bin"));
			}
			finally
			{
				// Survivors are killed even when an assertion failed, so no process outlives the
				// test.
				if (!running.HasExited) running.Kill();
				if (!second.HasExited) second.Kill();
			}
		}

		[Fact]
		public void WithoutFileInstallsNewestPackageOnMedia()
		{
			Directory.CreateDirectory(MediaDir);
			// Both packages carry the same model prefix; only the A.02 one is expected to install,
			// and the .ZIP is not taken as a package.
			WritePackage(MediaDir + "/N9912A_A.01.PKG", "Old", E(App + "old.txt", "old"));
			WritePackage(MediaDir + "/N9912A_A.02.PKG", "New", E(App + "new.txt", "new"));
			File.WriteAllText(MediaDir + "/N9912A_A.99.ZIP", "not a package");

			Assert.Equal(0, Run("/S", "0"));
			Assert.True(File.Exists(App + "new.txt"));
			Assert.False(File.Exists(App + "old.txt"));
		}

		[Fact]
		public void SecondPhaseInstallsFolderThenWaitsForMediaRemoval()
		{
			WritePackage("Root.PKG", "Root", E(App + "root.txt", "r"));
			// The root install saves its descriptor in the log folder, which the later /PKG run
			// displays.
			Assert.Equal(0, Run("/S", "0", "Root.PKG"));
			Directory.CreateDirectory("sub");
			WritePackage("sub/Part1.PKG", "Part1", E(App + "part1.txt", "p1"));
			WritePackage("sub/Part2.PKG", "Part2", E(App + "part2.txt", "p2"));

			// /PKG sub installs every package in that folder and then asks for the media to be
			// taken out.
			Start("/PKG", "sub");
			Form form = WaitForForm();
			WaitFor(() => TextOf(form, "WarnLabel").StartsWith("PLEASE REMOVE"), "the request to remove the media");
			Assert.Equal("1.0", TextOf(form, "releaseVersion"));	// from the root package's saved descriptor
			// Removing Root.PKG is how the test takes the media out.
			File.Delete("Root.PKG");
			Assert.Equal(0, Finish());	// the power controller on COM4 is absent: its error path ends the wait

			Assert.Equal("p1", File.ReadAllText(App + "part1.txt"));
			Assert.Equal("p2", File.ReadAllText(App + "part2.txt"));
		}

		[Fact]
		public void CleanEmptiesAndRemovesFolders()
		{
			Directory.CreateDirectory("old1/sub");
			File.WriteAllText("old1/sub/x", "x");
			File.WriteAllText("old1/y", "y");
			Directory.CreateDirectory("old2");
			WritePackage("P.PKG", "P", E(App + "p.txt", "p"));

			// /CLEAN takes a comma-separated list of folders, which are removed with all their
			// contents while the package still installs.
			Assert.Equal(0, Run("/S", "0", "/CLEAN", "old1,old2", "P.PKG"));
			Assert.False(Directory.Exists("old1"));
			Assert.False(Directory.Exists("old2"));
			Assert.True(File.Exists(App + "p.txt"));
		}

		[Fact]
		public void CancelBeforeStartExitsWithCancelledMarker()
		{
			WritePackage("P.PKG", "P", E(App + "p.txt", "p"));
			Start("/S", "30", "P.PKG");
			Form form = WaitForForm();
			WaitFor(() => TextOf(form, "releaseVersion") == "1.0", "the package's version");
			// F6 before the start cancels: the cancel marker appears and nothing is installed.
			OnForm(form, () => Raise(form, "OnKeyUp", new KeyEventArgs(Keys.F6)));

			Assert.Equal(0, Finish());
			Assert.True(File.Exists(Cancelled));
			Assert.False(File.Exists(App + "p.txt"));
		}

		[Fact]
		public void CancelDuringInstallAborts()
		{
			WritePackage("P.PKG", "P", E(App + "p.txt", "p"));
			Start("/S", "0", "P.PKG");
			Form form = WaitForForm();
			WaitForVisible(form, "progressPanel");	// the worker has started
			// Once progressPanel is visible the worker runs, and the click cancels it; the
			// installer then waits for the package to be removed and exits with -2 without writing
			// the cancel marker.
			OnForm(form, () => ((Button)form.Controls.Find("CancelExitButton", true)[0]).PerformClick());
			WaitFor(() => TextOf(form, "WarnLabel").StartsWith("PLEASE REMOVE"), "the request to remove the package");
			Assert.False(m_run.IsCompleted);
			File.Delete("P.PKG");

			Assert.Equal(-2, Finish());
			Assert.False(File.Exists(App + "p.txt"));
			Assert.False(File.Exists(Cancelled));
		}

		[Fact]
		public void CancelAfterMediaInsertWaitsForRemovalWithoutInstallingAgain()
		{
			// With -1 there is no media yet, so the installer polls until a package appears.
			Start("/S", "-1");
			Form form = WaitForForm();
			Directory.CreateDirectory(MediaDir);
			WritePackage(MediaDir + "/N9912A_A.PKG", "Late", E(App + "late.txt", "late"));
			WaitForVisible(form, "progressPanel");
			OnForm(form, () => ((Button)form.Controls.Find("CancelExitButton", true)[0]).PerformClick());
			WaitFor(() => TextOf(form, "WarnLabel").StartsWith("PLEASE REMOVE"), "the request to remove the media");
			Thread.Sleep(2500);	// ticks with the media still there
			Assert.False(File.Exists(App + "late.txt"));
			// Taking the media out ends the wait for its removal.
			Directory.Delete(MediaDir, true);

			Assert.Equal(-2, Finish());
			Assert.False(File.Exists(App + "late.txt"));
		}

		[Fact]
		public void PackageInsertedWhileWaitingWithStartModeZeroInstallsOnce()
		{
			// The form is built directly from a config instead of through Main, so the test can
			// read config.m_Exit; with start mode 0 the package already on the media is installed.
			FWInstallConfig config = new FWInstallConfig();
			config.m_startMode = 0;
			Directory.CreateDirectory(MediaDir);
			WritePackage(MediaDir + "/N9912A_A.PKG", "Late", E(App + "late.txt", "late"));
			PackageInstaller.worker = null;
			m_run = Ui.Start(() => Application.Run(new FWInstallForm(config)));

			// Finish's result is not used here because the lambda runs Application.Run and never
			// sets m_exit.
			Finish();
			Assert.Equal(FWInstallConfig.ExitStates.SUCCESS, config.m_Exit);
			Assert.Equal("late", File.ReadAllText(App + "late.txt"));
		}

		[Fact]
		public void WaitsForMediaAndInstallsWhenPackageAppears()
		{
			Start("/S", "-1");
			Form form = WaitForForm();
			Assert.StartsWith("Please insert", TextOf(form, "WarnLabel"));
			OnForm(form, () => Raise(form, "OnKeyUp", new KeyEventArgs(Keys.F1)));	// no package to start yet
			Thread.Sleep(1500);	// a tick or so with no media
			Directory.CreateDirectory(MediaDir);
			WritePackage(MediaDir + "/N9912A_A.PKG", "Late", E(App + "late.txt", "late"));

			Assert.Equal(0, Finish());
			Assert.Equal("late", File.ReadAllText(App + "late.txt"));
		}

		[Fact]
		public void SwitchWithoutValueGivesUsage()
		{
			// A switch without its value ends with exit 0 and the cancel marker.
			Assert.Equal(0, Run("/SELECTOR"));
			Assert.True(File.Exists(Cancelled));
		}

		[Fact]
		public void DeviceCallsReachTheStandIn()
		{
			uint storage, program;
			// 10000 reads back as 12288, which is 3 × 4096, and 5000 as 8192, which is 2 × 4096;
			// the power calls are only expected not to throw.
			Assert.Equal(NativeMethods.SysMem.Changed, NativeMethods.SetProgramMemory(10000));
			Assert.True(NativeMethods.GetSystemMemoryDivision(out storage, out program));
			Assert.Equal(12288u, program);	// rounded up to whole pages
			Assert.Equal(NativeMethods.SysMem.Changed, NativeMethods.SetStorageMemory(5000));
			Assert.True(NativeMethods.GetSystemMemoryDivision(out storage, out program));
			Assert.Equal(8192u, storage);
			NativeMethods.BackLightPower(false);
			NativeMethods.DisplayPower(true);
			NativeMethods.DevicePower("BKL1:", true);
		}

		[Fact]
		public void HeaderErrorsAreReportedInTheLog()
		{
			WritePackage("magic.PKG", "M", 0x12345678, 0x100, false, E(App + "m.txt", "m"));
			WritePackage("version.PKG", "V", 0x05773298, 0x200, false, E(App + "v.txt", "v"));
			WritePackage("md5.PKG", "C", 0x05773298, 0x100, true, E(App + "c.txt", "c"));

			// worker is static, so it is reset before PerformLoadHeaders; with three bad headers
			// the returned list is empty and each error goes to \Temp\.installlog.txt.
			PackageInstaller.worker = null;
			Assert.Empty(PackageInstaller.PerformLoadHeaders(new ArrayList { "magic.PKG", "version.PKG", "md5.PKG" }, null));
			string log = File.ReadAllText("\\Temp\\.installlog.txt");
			// The log writes the message and the file name without a space, so the expected text
			// runs them together.
			Assert.Contains("ERROR: Bad header format of package filemagic.PKG", log);
			Assert.Contains("ERROR: Package Version not supported version.PKG", log);
			Assert.Contains("ERROR: Package header checksum failed md5.PKG", log);

			// The same bad package named on the command line leaves nothing to install, so the run
			// ends as cancelled.
			Assert.Equal(0, Run("/S", "0", "md5.PKG"));	// nothing to install
			Assert.True(File.Exists(Cancelled));
			Assert.False(File.Exists(App + "c.txt"));
		}

		[Fact]
		public void TruncatedPackageEndsWithTheFileNotRestored()
		{
			WritePackage("T.PKG", "T", E(App + "t.txt", "truncated"));
			// Cutting three bytes shortens the last entry's data; the run still exits 0 and logs
			// that the file could not be restored.
			using (FileStream f = File.OpenWrite("T.PKG")) f.SetLength(f.Length - 3);

			Assert.Equal(0, Run("/S", "0", "T.PKG"));
			Assert.Contains("...Couldn't restore file: " + App + "t.txt", Log());
		}

		[Fact]
		public void VerifyRepairsFileChangedAfterInstall()
		{
			WritePackage("V.PKG", "V", E(App + "v.txt", "valid"));
			// The installer is driven directly in the order ReadPackageHeaderAndDescriptor,
			// Install, Verify, UnLoad; Verify rewrites a file whose content no longer matches its
			// entry.
			PackageInstaller installer = new PackageInstaller(null);
			Assert.True(installer.ReadPackageHeaderAndDescriptor("V.PKG"));
			installer.Install();
			File.WriteAllText(App + "v.txt", "tampered");
			installer.Verify();
			installer.UnLoad();
			Assert.Equal("valid", File.ReadAllText(App + "v.txt"));
		}

		[Fact]
		public void SecondInstallDeletesObsoleteAndKeepsUnchangedFiles()
		{
			// Both versions share the package name "App", so the second install compares against
			// the first: an unchanged file is skipped with "No Change", and a file missing from v2
			// is deleted as obsolete.
			WritePackage("v1.PKG", "App", E(App + "keep.txt", "same"), E(App + "change.txt", "one"), E(App + "obsolete.txt", "old"));
			Assert.Equal(0, Run("/S", "0", "v1.PKG"));
			WritePackage("v2.PKG", "App", E(App + "keep.txt", "same"), E(App + "change.txt", "two"));
			Assert.Equal(0, Run("/S", "0", "v2.PKG"));

			Assert.False(File.Exists(App + "obsolete.txt"));
			Assert.Equal("two", File.ReadAllText(App + "change.txt"));
			Assert.Equal("same", File.ReadAllText(App + "keep.txt"));
			Assert.Contains("..No Change: " + App + "keep.txt", Log());
			Assert.Contains("...Obsolete file: " + App + "obsolete.txt", Log());
		}
	}
}
