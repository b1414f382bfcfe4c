/*
 * Drives a full-screen firmware-update screen along one of three paths picked at load: waiting for
 * removable media that holds a package, unpacking a found package, or going on with an install
 * once a root package is recorded in the config. One form timer serves each waiting phase by
 * swapping its Tick handler, to poll for media, count down to an automatic start or exit, or wait
 * for media removal before rebooting. Starting creates a marker file and runs the background
 * worker, which hands the installer list to PackageInstaller and reports InstallerReport stages
 * back to the UI thread. Those reports tick stage checkboxes and switch power-button blocking over
 * a serial port, while the outcome goes back through fields on the shared FWInstallConfig.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Collections;
using System.Windows.Forms;

using System.IO.Ports;
using OpenNETCF.ComponentModel;

namespace Agilent.CYVOTOR.Explorer.FirmwareInstall
{
	/// <summary>
	/// Reports how the session ended by writing m_Exit, and on some paths m_exitAction, into the
	/// config it was given, not through a return value.
	/// </summary>
	public class FWInstallForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel progressPanel;
		private System.Windows.Forms.Label percentLabel;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Button CancelExitButton;
		private System.Windows.Forms.Button StartButton;
		private System.Windows.Forms.TextBox infoText;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label installStatus;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label releaseDate;
		private System.Windows.Forms.Label releaseVersion;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label packageFile;
		private System.Windows.Forms.Label label1;

		/// <summary>
		/// One timer shared by all waiting phases; each phase attaches its own Tick handler, and a
		/// handler left attached keeps firing alongside the next one.
		/// </summary>
		private System.Windows.Forms.Timer UserInputTimer;

		/// <summary>
		/// PackageInstaller objects from PerformLoadHeaders; DoWork passes them to PerformInstall,
		/// so a load path must fill this before StartButton_Click runs.
		/// </summary>
		private ArrayList m_installers = null;
		/// <summary>
		/// Countdown seeded from m_startMode; a negative value is never decremented in
		/// WaitingForStart_Tick and never reaches zero, so that countdown never expires.
		/// </summary>
		private int m_ProceedTimer;
		private FWInstallConfig installConfig;

		private OpenNETCF.ComponentModel.BackgroundWorker installWorker1;
		/// <summary>
		/// Last report whose State differed from the one before; updateStage compares against it to
		/// decide when to send the power-button block.
		/// </summary>
		private InstallerReport currentReport = null;
		private System.Windows.Forms.CheckBox stage1;
		private System.Windows.Forms.CheckBox stage5;
		private System.Windows.Forms.CheckBox stage4;
		private System.Windows.Forms.CheckBox stage7;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.CheckBox stage6;
		private System.Windows.Forms.CheckBox stage3;
		private System.Windows.Forms.CheckBox stage2;
		private System.Windows.Forms.Label WarnLabel;
		private System.Windows.Forms.PictureBox pictureBox1;

		private System.ComponentModel.IContainer components;

		public FWInstallForm(FWInstallConfig args)
		{
			installConfig = args;
			InitializeComponent();
		}

		/// <summary>
		/// While the worker runs, a click is ignored once stages 1 to 3 are all checked; before
		/// that it requests cancellation and records ABORTED with action -2, leaving the completion
		/// handler to react. With no work running it records CANCELLED with action 0 and closes.
		/// </summary>
		void CancelExitButton_Click(object sender, EventArgs e)
		{
			if (installWorker1.IsBusy)
			{
				if ((stage1.CheckState == CheckState.Checked)&&
				    (stage2.CheckState == CheckState.Checked)&&
				    (stage3.CheckState == CheckState.Checked))
				{
				}
				else
				{
					installWorker1.CancelAsync();
					CancelExitButton.Visible = false;
					CancelExitButton.Enabled = false;
					this.installStatus.Text = "Cancelled Request Pending. Please Wait";
					installStatus.ForeColor = Color.Red;
					this.installConfig.m_exitAction = -2;
					this.installConfig.m_Exit = FWInstallConfig.ExitStates.ABORTED;
				}
			}
			else
			{
				this.installConfig.m_exitAction = 0;
				this.installConfig.m_Exit = FWInstallConfig.ExitStates.CANCELLED;

				Close();
			}

		}

		/// <summary>
		/// Also called from code with null arguments (auto start, F1, install path). It detaches
		/// the start countdown so blinking and the timeout stop, then creates an empty marker file
		/// in the Temp folder before launching the worker.
		/// </summary>
		void StartButton_Click(object sender, EventArgs e)
		{
			UserInputTimer.Enabled = false;
			this.UserInputTimer.Tick -= new System.EventHandler(this.WaitingForStart_Tick);

			StartButton.Visible = false;
			progressPanel.Visible = true;
			panel2.Visible = true;
			infoText.Visible = false;

			System.IO.File.Create("\\Temp\\.fwinstall_proceed").Close();
			this.installWorker1.RunWorkerAsync();

		}

		// packages insertion memory card, usb hdd, network
		// check packages exist in every second
		void WaitingForMediaInsert_Tick(object sender, EventArgs e)
		{
			FileInfo package = Program.SearchForPackages(installConfig);

			// On a hit the handler detaches itself before Unpack_Load, which attaches the start
			// countdown to the same timer.
			if (package != null)
			{
				this.UserInputTimer.Tick -= new System.EventHandler(this.WaitingForMediaInsert_Tick);

				installConfig.m_PackageList.Add(package.FullName);

				this.Unpack_Load(package);
				// A negative start mode skips the countdown Unpack_Load just armed;
				// StartButton_Click detaches it again.
				if (installConfig.m_startMode < 0)
				{
					StartButton_Click(null, null);
				}
			}
			else
			{
				// The counter is not decremented here, so start mode 0 closes on the first empty
				// poll with action -1, while any other value blinks the warning and keeps polling.
				if (m_ProceedTimer != 0)
				{
					SwapLabelColors(WarnLabel);
				}
				else
				{
					this.installConfig.m_exitAction = -1;
					this.installConfig.m_Exit = FWInstallConfig.ExitStates.CANCELLED;
					Close();
				}
			}
		}

		// wait for removing medias
		// and check them at every second
		// automatically go back to main screen
		void WaitingForMediaRemove_Tick(object sender, EventArgs e)
		{
			// Exit mode 0 closes without waiting for removal and without rebooting.
			if (this.installConfig.m_exitMode == 0)
			{
				Close();
			}
			else
			{
				// m_rootMedia is the package file's full path; while it exists the warning blinks
				// each tick, and once it is gone the reboot command is sent.
				if (File.Exists(installConfig.m_rootMedia))
				{
					SwapLabelColors(WarnLabel);
					WarnLabel.Visible = true;
					WarnLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
					WarnLabel.Text = "PLEASE REMOVE ["+installConfig.m_MediaName+"]. System will then reboot within 10 seconds";
				}
				else
				{
					RebootSystem();
					Close();
				}
			}
		}

		// power on and waiting for user request
		// if user press "press to start" or "enter" key
		void WaitingForStart_Tick(object sender, EventArgs e)
		{
			// Example: start mode 10 at 1000 ms goes 9, 8, … 0 over ten ticks, so the form closes
			// as CANCELLED about ten seconds after the prompt unless Start is pressed; each
			// earlier tick inverts the Start button colours.
			if (m_ProceedTimer >= 0)
			{
				m_ProceedTimer--;
			}
			if (m_ProceedTimer == 0)
			{
				UserInputTimer.Enabled = false;
				this.UserInputTimer.Tick -= new System.EventHandler(this.WaitingForStart_Tick);

				this.installConfig.m_exitAction = 0;
				this.installConfig.m_Exit = FWInstallConfig.ExitStates.CANCELLED;
				Close();
			}
			else
			{
				SwapLabelColors(StartButton);
			}
		}

		/// <summary>
		/// Swapping the two colours on every tick makes the control blink at the timer rate.
		/// </summary>
		void SwapLabelColors(Control label)
		{
			Color back = label.BackColor;
			Color fore = label.ForeColor;

			label.BackColor = fore;
			label.ForeColor = back;
		}
		
		void installWorker1_DoWork(object sender, OpenNETCF.ComponentModel.DoWorkEventArgs e)
		{
			// Runs on the worker thread at below-normal priority. It sets m_working, pauses a
			// second, then passes the worker itself to PerformInstall, the only place
			// ReportProgress calls feeding installWorker1_ProgressChanged can come from.
			Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
			installConfig.m_working = true;
			Thread.Sleep(1000);
			PackageInstaller.PerformInstall(installWorker1, installConfig.m_LogDir, m_installers, installConfig.m_CleanFolders);
		}

		void installWorker1_RunWorkerCompleted(object sender, OpenNETCF.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			// Back on the UI thread. The branch follows m_Exit, not e.Cancelled or e.Error, so
			// whatever set m_Exit last decides. SUCCESS without a root package closes; with one it
			// waits for media removal at 500 ms. A value outside the three handled ones leaves the
			// form open with the progress panel hidden.
			installConfig.m_working = false;

			this.progressPanel.Visible = false;

			if (installConfig.m_Exit == FWInstallConfig.ExitStates.SUCCESS)
			{
				if (installConfig.m_rootPackage == null)
				{
					Close();
				}
				else
				{
					UserInputTimer.Enabled = true;
					UserInputTimer.Interval = 500;  // half second
					UserInputTimer.Tick += new System.EventHandler(this.WaitingForMediaRemove_Tick);
				}
			}
			else if (installConfig.m_Exit == FWInstallConfig.ExitStates.ABORTED)
			{
				// e.cancelled is automatically set, signal canceling update and rebooting
				UserInputTimer.Enabled = true;
				UserInputTimer.Tick += new System.EventHandler(this.WaitingForMediaRemove_Tick);
			}
			else if (installConfig.m_Exit == FWInstallConfig.ExitStates.CANCELLED)
			{
				Close();
			}
		}

		void installWorker1_ProgressChanged(object sender, OpenNETCF.ComponentModel.ProgressChangedEventArgs e)
		{
			// The stage update runs before the range check, so a report with a percentage outside
			// 0 to 100 still updates the stage while the bar stays put.
			if (e.UserState != null)
			{
				updateStage((InstallerReport)e.UserState);
			}
			if ((e.ProgressPercentage > 100) || (e.ProgressPercentage < 0))
			{
				return;
			}
			else if (e.ProgressPercentage >= 0)
			{
				progressBar1.Value = e.ProgressPercentage;
				progressBar1.Visible = true;
				percentLabel.Visible = true;
				// Zero blanks the percent text instead of showing 0%.
				if (e.ProgressPercentage != 0)
				{
					percentLabel.Text = progressBar1.Value + "%";
				}
				else
				{
					percentLabel.Text = "";
				}
			}
		}

		void FWInstallForm_Load(object sender, EventArgs e)
		{
			// An empty list waits for media, a list with no recorded root package unpacks its
			// first entry, and a recorded root package goes straight to installing.
			if (installConfig.m_PackageList.Count == 0)
			{
				NoPackage_Load();
			}
			else if (installConfig.m_rootPackage == null)
			{
				FileInfo selectedPackage = new FileInfo((String)installConfig.m_PackageList[0]);
				Unpack_Load(selectedPackage);
			}
			else
			{
				Install_Load();
			}
		}

		void NoPackage_Load()
		{
			WarnLabel.Enabled = true;
			WarnLabel.Visible = true;
			WarnLabel.Text = "Please insert [USB Drive] or [SD Card] with Firmware Update file N9912A";
			panel2.Visible = false;
			infoText.Visible = false;
			StartButton.Visible = false;
			
			UserInputTimer.Enabled = true;
			UserInputTimer.Interval = 1000;
			m_ProceedTimer = installConfig.m_startMode;
			UserInputTimer.Tick += new System.EventHandler(this.WaitingForMediaInsert_Tick);
		}

		/// <summary>
		/// Maps a storage root prefix to a display name, or returns the path when none matches.
		/// Hard Disk2 must be tested before Hard Disk: for a folder under Hard Disk2 the reversed
		/// order would match the shorter prefix and give USB Drive instead of USB2 Drive.
		/// </summary>
		String makeMediaName(String path)
		{
			if (path.StartsWith("\\Storage Card"))
			{
				return "SD Card";
			}
			else if (path.StartsWith("\\Hard Disk2"))
			{
				return "USB2 Drive";
			}
			else if (path.StartsWith("\\Hard Disk"))
			{
				return "USB Drive";
			}
			else
			{
				return path;
			}
		}

		/// <summary>
		/// Records the media, loads headers for every listed package for the model, and shows
		/// release data and notes from the first installer. It marks stage 1 done and appends to
		/// ROOTPACKAGEINFO.TXT, then either starts at once or arms the countdown.
		/// </summary>
		void Unpack_Load(FileInfo selectedPackage)
		{
			installConfig.m_rootMedia = selectedPackage.FullName;
			installConfig.m_MediaName = makeMediaName(selectedPackage.DirectoryName);

			UserInputTimer.Enabled = true;
			UserInputTimer.Interval = 500;
			StartButton.Visible = true;
			CancelExitButton.Visible = true;
			infoText.Visible = true;
			panel2.Visible = false;
			installStatus.Text = "Unpacking to temporary storage";

			m_installers = PackageInstaller.PerformLoadHeaders(
				installConfig.m_PackageList, installConfig.m_Model);
			if (m_installers.Count == 0)
			{
				// no package passed its checks (see the log): nothing to install
				this.installConfig.m_Exit = FWInstallConfig.ExitStates.ERROR;
				Close();
				return;
			}

			PackageInstaller installer = (PackageInstaller)m_installers[0];
			String installerName, releaseNumber, releaseDateTime, releaseNotes;

			installer.ReadPackageInfo(out installerName, 
			                          out releaseNumber,
			                          out releaseDateTime, out releaseNotes);
			releaseVersion.Text = releaseNumber;
			releaseDate.Text = releaseDateTime;
			if (releaseNotes != null)
			{
				StringReader reader = new StringReader(releaseNotes);
				String aLine = null;
				
				// Notes are re-joined with CRLF after a leading blank line, since the multiline
				// TextBox breaks lines on \r\n.
				infoText.Text = "\r\n";
				while ((aLine = reader.ReadLine()) != null)
				{
					infoText.Text += "\r\n"+aLine;
				}
				reader.Close();
			}
			InstallerReport report = new InstallerReport();
			report.m_Stage = InstallerReport.Stage.HEADERS;
			report.m_State = InstallerReport.State.DONE_OK;
			updateStage(report);

			packageFile.Text = "["+installConfig.m_MediaName+"] "+selectedPackage.Name;

			//record newly created installer name to file
			StreamWriter SW = new StreamWriter(installConfig.m_LogDir+"ROOTPACKAGEINFO.TXT", true);
			// The writer opens in append mode, so each unpack adds two lines, installer name plus
			// .xml and the model, after any existing content.
			try
			{
				SW.WriteLine(installerName+".xml");
				SW.WriteLine(installConfig.m_Model);
			}
			finally
			{
				if(SW != null) SW.Dispose();
			}

			// Start mode 0 starts at once; any other value arms WaitingForStart_Tick at one-second
			// ticks.
			if (installConfig.m_startMode == 0)
			{
				StartButton_Click(null, null);
			}
			else
			{
				m_ProceedTimer = installConfig.m_startMode;
				this.UserInputTimer.Tick += new System.EventHandler(this.WaitingForStart_Tick);
				UserInputTimer.Enabled = true;
				UserInputTimer.Interval = 1000;
			}
		}

		/// <summary>
		/// Taken when a root package is recorded: reloads headers, reads release info from m_LogDir
		/// plus m_rootPackage, shows stages 1 to 3 as done and 4 to 7 as pending, turns off
		/// cancellation support and starts with Start and Cancel hidden.
		/// </summary>
		void Install_Load()
		{
			FileInfo mediaFile;

			CheckBox[] stageBoxes;

			mediaFile = new FileInfo(installConfig.m_rootMedia);
			installConfig.m_MediaName = makeMediaName(mediaFile.DirectoryName);

			UserInputTimer.Enabled = false;
			StartButton.Visible = false;
			CancelExitButton.Visible = false;
			infoText.Visible = false;

			m_installers = PackageInstaller.PerformLoadHeaders(installConfig.m_PackageList, installConfig.m_Model);
			// read "releaseVersion", "releaseDate" from root package
			String releaseNumber, releaseDateTime, releaseNotes;

			PackageInstaller.ReadPackageInfo(installConfig.m_LogDir+installConfig.m_rootPackage, 
			                                 out releaseNumber, out releaseDateTime, out releaseNotes);
			releaseVersion.Text = releaseNumber;
			releaseDate.Text = releaseDateTime;

			packageFile.Text = "[" + installConfig.m_MediaName + "] " + mediaFile.Name;
			stageBoxes = new CheckBox[]{ stage1, stage2, stage3};
			
			foreach (CheckBox stageBox in stageBoxes)
			{
				stageBox.CheckState = CheckState.Checked;
				stageBox.ForeColor = Color.Black;
			}
			
			stageBoxes = new CheckBox[]{ stage4, stage5, stage6, stage7,};
			foreach (CheckBox stageBox in stageBoxes)
			{
				stageBox.CheckState = CheckState.Unchecked;
			}

			this.installWorker1.WorkerSupportsCancellation = false;
			StartButton_Click(null, null);
		}

		private const int F1_VK = (int)Keys.F1;
		private const int F6_VK = (int)Keys.F6;
		
		void FWInstallForm_KeyPress(object sender, KeyPressEventArgs e)
		{
		}

		/// <summary>
		/// KeyPreview is on, so these keys reach the form first. F1 acts as Start only while that
		/// button is visible; F6 runs the Cancel handler in every phase, even while the button is
		/// hidden.
		/// </summary>
		void FWInstallForm_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyValue == F1_VK && StartButton.Visible)
			{
				StartButton_Click(sender, e);
				return;
			}
			else if (e.KeyValue == F6_VK)
			{
				CancelExitButton_Click(sender, e);
				return;
			}
		}

		/// <summary>
		/// With no root package, reports drive checkboxes 1 to 3 and the media warning; with one
		/// they drive 4 to 7 and the power warning. A stage outside the switch leaves cb null and
		/// returns after the warning step.
		/// </summary>
		private void updateStage(InstallerReport report)
		{
			CheckBox cb = null;

			if (installConfig.m_rootPackage == null)
			{
				switch (report.m_Stage)
				{
					case InstallerReport.Stage.HEADERS: cb = stage1; break;
					case InstallerReport.Stage.REMOVE:  cb = stage2; break;
					case InstallerReport.Stage.EXTRACT: cb = stage2; break;
					case InstallerReport.Stage.VERIFY:  cb = stage3; break;
					case InstallerReport.Stage.COMPLETE:cb = stage3; break;
				}
				switch (report.m_Stage)
				{
					case InstallerReport.Stage.HEADERS:
					case InstallerReport.Stage.VERIFY:
						WarnLabel.Visible = false;
						break;
					case InstallerReport.Stage.REMOVE:
					case InstallerReport.Stage.EXTRACT:
					case InstallerReport.Stage.COMPLETE:
						WarnLabel.Visible = true;
						WarnLabel.Text = "DO NOT REMOVE MEDIA";
						break;
				}
			}
			else
			{
				switch (report.m_Stage)
				{
					case InstallerReport.Stage.HEADERS:   cb = stage4; break;
					case InstallerReport.Stage.REMOVE:    cb = stage4; break;
					case InstallerReport.Stage.EXTRACT :  cb = stage5; break;
					case InstallerReport.Stage.VERIFY:    cb = stage6; break;
					case InstallerReport.Stage.COMPLETE:  cb = stage7; break;
				}
				switch (report.m_Stage)
				{
					case InstallerReport.Stage.HEADERS:
					case InstallerReport.Stage.VERIFY:
					case InstallerReport.Stage.COMPLETE:
						WarnLabel.Visible = false;
						break;
					case InstallerReport.Stage.REMOVE:
					case InstallerReport.Stage.EXTRACT:
						WarnLabel.Visible = true;
						WarnLabel.Text = "DO NOT POWER DOWN";
						break;
				}
			}
			if (cb == null)
			{
				return;
			}
			else
			{
				// block power button while files are changed
				if (currentReport == null ||
				    currentReport.m_State != report.m_State)
				{
					// The check is on State alone: INPROGRESS on REMOVE followed by INPROGRESS on
					// EXTRACT sends nothing new, while every DONE_OK below unblocks again.
					if (report.m_Stage == InstallerReport.Stage.REMOVE ||
					    report.m_Stage == InstallerReport.Stage.EXTRACT||
					    report.m_Stage == InstallerReport.Stage.VERIFY)
					{
						ListenPowerButton(false);
					}
					currentReport = report;
				}
				
				switch(report.m_State)
				{
					case InstallerReport.State.NOT_STARTED:
						cb.ForeColor = Color.DimGray;
						cb.CheckState = CheckState.Unchecked;
						break;
					case InstallerReport.State.INPROGRESS:
						cb.ForeColor = Color.Blue;
						cb.CheckState = CheckState.Indeterminate;
						break;
					case InstallerReport.State.DONE_ERROR:
						cb.ForeColor = Color.Red;
						cb.CheckState = CheckState.Checked;
						break;
					case InstallerReport.State.DONE_OK:
						cb.CheckState = CheckState.Checked;
						cb.ForeColor = Color.Black;
						ListenPowerButton(true);
						break;
				};
			}
		}

		/// <summary>
		/// Opens COM4 at 38400 baud, 8 data bits, no parity, one stop bit, writes one fixed command
		/// line and holds the port a second before closing. Failures are swallowed, so the caller
		/// closes the form whether or not the command went out.
		/// </summary>
		private void RebootSystem()
		{
			SerialPort port = new SerialPort("COM4", 38400, Parity.None, 8, StopBits.One);
			try
			{
				port.Open();
				// SEND REQUEST
				port.DiscardOutBuffer();
				port.WriteLine(@">06020F0001000100F4");
				Thread.Sleep(1000);
			}
			catch (Exception)
			{
			}
			port.Close();
		}

		/// <summary>
		/// Same port settings; true, sent on DONE_OK, and false, sent when REMOVE, EXTRACT or
		/// VERIFY begins, each pick one fixed command line, held 200 ms with errors swallowed.
		/// </summary>
		private void ListenPowerButton(bool onoff)
		{
			SerialPort port = new SerialPort("COM4", 38400, Parity.None, 8, StopBits.One);
			try
			{
				port.Open();
				// SEND REQUEST
				port.DiscardOutBuffer();
				
				String command;
				
				if (onoff)
				{
					command = ">0602060000000000FD";
				}
				else
				{
					command = ">060206000000B40049";
				}
				port.WriteLine(command);
				Thread.Sleep(200);
			}
			catch (Exception)
			{
			}
			port.Close();
		}
		
		#region Windows Form Designer generated code

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FWInstallForm));
			this.progressPanel = new System.Windows.Forms.Panel();
			this.percentLabel = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.CancelExitButton = new System.Windows.Forms.Button();
			this.StartButton = new System.Windows.Forms.Button();
			this.infoText = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.installStatus = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.releaseDate = new System.Windows.Forms.Label();
			this.releaseVersion = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.packageFile = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.UserInputTimer = new System.Windows.Forms.Timer();
			this.installWorker1 = new OpenNETCF.ComponentModel.BackgroundWorker();
			this.stage1 = new System.Windows.Forms.CheckBox();
			this.stage5 = new System.Windows.Forms.CheckBox();
			this.stage4 = new System.Windows.Forms.CheckBox();
			this.stage7 = new System.Windows.Forms.CheckBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this.stage6 = new System.Windows.Forms.CheckBox();
			this.stage3 = new System.Windows.Forms.CheckBox();
			this.stage2 = new System.Windows.Forms.CheckBox();
			this.WarnLabel = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.progressPanel.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// progressPanel
			// 
			this.progressPanel.BackColor = System.Drawing.Color.LightSkyBlue;
			this.progressPanel.Controls.Add(this.percentLabel);
			this.progressPanel.Controls.Add(this.progressBar1);
			this.progressPanel.Location = new System.Drawing.Point(4, 437);
			this.progressPanel.Name = "progressPanel";
			this.progressPanel.Size = new System.Drawing.Size(525, 41);
			this.progressPanel.Visible = false;
			// 
			// percentLabel
			// 
			this.percentLabel.BackColor = System.Drawing.Color.LightSkyBlue;
			this.percentLabel.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.percentLabel.Location = new System.Drawing.Point(478, 10);
			this.percentLabel.Name = "percentLabel";
			this.percentLabel.Size = new System.Drawing.Size(44, 20);
			this.percentLabel.Text = "100%";
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(5, 10);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(467, 20);
			// 
			// CancelExitButton
			// 
			this.CancelExitButton.BackColor = System.Drawing.Color.LightSkyBlue;
			this.CancelExitButton.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.CancelExitButton.Location = new System.Drawing.Point(534, 437);
			this.CancelExitButton.Name = "CancelExitButton";
			this.CancelExitButton.Size = new System.Drawing.Size(101, 41);
			this.CancelExitButton.TabIndex = 41;
			this.CancelExitButton.Text = "Cancel";
			this.CancelExitButton.Click += new System.EventHandler(this.CancelExitButton_Click);
			// 
			// StartButton
			// 
			this.StartButton.BackColor = System.Drawing.Color.FromArgb(((System.Int32)(((System.Byte)(128)))), ((System.Int32)(((System.Byte)(255)))), ((System.Int32)(((System.Byte)(255)))));
			this.StartButton.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.StartButton.Location = new System.Drawing.Point(4, 438);
			this.StartButton.Name = "StartButton";
			this.StartButton.Size = new System.Drawing.Size(101, 41);
			this.StartButton.TabIndex = 36;
			this.StartButton.Text = "Start";
			this.StartButton.Click += new System.EventHandler(this.StartButton_Click);
			// 
			// infoText
			// 
			this.infoText.BackColor = System.Drawing.Color.Gainsboro;
			this.infoText.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.infoText.Location = new System.Drawing.Point(3, 187);
			this.infoText.Multiline = true;
			this.infoText.Name = "infoText";
			this.infoText.ReadOnly = true;
			this.infoText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.infoText.Size = new System.Drawing.Size(631, 212);
			this.infoText.TabIndex = 35;
			// 
			// label8
			// 
			this.label8.BackColor = System.Drawing.Color.LightSkyBlue;
			this.label8.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.label8.Location = new System.Drawing.Point(3, 144);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(146, 20);
			this.label8.Text = "Release Date";
			this.label8.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// installStatus
			// 
			this.installStatus.BackColor = System.Drawing.Color.PaleTurquoise;
			this.installStatus.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.installStatus.Location = new System.Drawing.Point(152, 164);
			this.installStatus.Name = "installStatus";
			this.installStatus.Size = new System.Drawing.Size(482, 20);
			// 
			// label6
			// 
			this.label6.BackColor = System.Drawing.Color.PaleTurquoise;
			this.label6.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.label6.Location = new System.Drawing.Point(3, 164);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(146, 20);
			this.label6.Text = "Install Status";
			this.label6.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// releaseDate
			// 
			this.releaseDate.BackColor = System.Drawing.Color.LightSkyBlue;
			this.releaseDate.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.releaseDate.Location = new System.Drawing.Point(152, 144);
			this.releaseDate.Name = "releaseDate";
			this.releaseDate.Size = new System.Drawing.Size(482, 20);
			// 
			// releaseVersion
			// 
			this.releaseVersion.BackColor = System.Drawing.Color.PaleTurquoise;
			this.releaseVersion.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.releaseVersion.Location = new System.Drawing.Point(152, 124);
			this.releaseVersion.Name = "releaseVersion";
			this.releaseVersion.Size = new System.Drawing.Size(482, 20);
			// 
			// label4
			// 
			this.label4.BackColor = System.Drawing.Color.PaleTurquoise;
			this.label4.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.label4.Location = new System.Drawing.Point(3, 124);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(146, 20);
			this.label4.Text = "Release Version";
			this.label4.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// packageFile
			// 
			this.packageFile.BackColor = System.Drawing.Color.LightSkyBlue;
			this.packageFile.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.packageFile.Location = new System.Drawing.Point(152, 104);
			this.packageFile.Name = "packageFile";
			this.packageFile.Size = new System.Drawing.Size(482, 20);
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.LightSkyBlue;
			this.label1.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.label1.Location = new System.Drawing.Point(3, 104);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(146, 20);
			this.label1.Text = "Package File";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// installWorker1
			// 
			this.installWorker1.WorkerReportsProgress = true;
			this.installWorker1.WorkerSupportsCancellation = true;
			this.installWorker1.DoWork += new OpenNETCF.ComponentModel.DoWorkEventHandler(this.installWorker1_DoWork);
			this.installWorker1.RunWorkerCompleted += new OpenNETCF.ComponentModel.RunWorkerCompletedEventHandler(this.installWorker1_RunWorkerCompleted);
			this.installWorker1.ProgressChanged += new OpenNETCF.ComponentModel.ProgressChangedEventHandler(this.installWorker1_ProgressChanged);
			// 
			// stage1
			// 
			this.stage1.ThreeState = true;
			this.stage1.BackColor = System.Drawing.Color.PaleTurquoise;
			this.stage1.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.stage1.ForeColor = System.Drawing.Color.DarkGray;
			this.stage1.Location = new System.Drawing.Point(149, 1);
			this.stage1.Name = "stage1";
			this.stage1.Size = new System.Drawing.Size(485, 21);
			this.stage1.TabIndex = 7;
			this.stage1.Text = "FW Update Package found";
			// 
			// stage5
			// 
			this.stage5.ThreeState = true;
			this.stage5.BackColor = System.Drawing.Color.PaleTurquoise;
			this.stage5.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.stage5.ForeColor = System.Drawing.Color.DarkGray;
			this.stage5.Location = new System.Drawing.Point(149, 85);
			this.stage5.Name = "stage5";
			this.stage5.Size = new System.Drawing.Size(485, 21);
			this.stage5.TabIndex = 4;
			this.stage5.Text = "Install ";
			// 
			// stage4
			// 
			this.stage4.ThreeState = true;
			this.stage4.BackColor = System.Drawing.Color.LightSkyBlue;
			this.stage4.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.stage4.ForeColor = System.Drawing.Color.DarkGray;
			this.stage4.Location = new System.Drawing.Point(149, 64);
			this.stage4.Name = "stage4";
			this.stage4.Size = new System.Drawing.Size(485, 21);
			this.stage4.TabIndex = 3;
			this.stage4.Text = "Remove obsolete files";
			// 
			// stage7
			// 
			this.stage7.ThreeState = true;
			this.stage7.BackColor = System.Drawing.Color.PaleTurquoise;
			this.stage7.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.stage7.ForeColor = System.Drawing.Color.DarkGray;
			this.stage7.Location = new System.Drawing.Point(149, 127);
			this.stage7.Name = "stage7";
			this.stage7.Size = new System.Drawing.Size(485, 21);
			this.stage7.TabIndex = 6;
			this.stage7.Text = "FW Update completed";
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.Color.Blue;
			this.panel2.Controls.Add(this.stage1);
			this.panel2.Controls.Add(this.stage7);
			this.panel2.Controls.Add(this.stage6);
			this.panel2.Controls.Add(this.stage5);
			this.panel2.Controls.Add(this.stage4);
			this.panel2.Controls.Add(this.stage3);
			this.panel2.Controls.Add(this.stage2);
			this.panel2.Location = new System.Drawing.Point(3, 187);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(631, 212);
			// 
			// stage6
			// 
			this.stage6.ThreeState = true;
			this.stage6.BackColor = System.Drawing.Color.LightSkyBlue;
			this.stage6.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.stage6.ForeColor = System.Drawing.Color.DarkGray;
			this.stage6.Location = new System.Drawing.Point(149, 106);
			this.stage6.Name = "stage6";
			this.stage6.Size = new System.Drawing.Size(485, 21);
			this.stage6.TabIndex = 5;
			this.stage6.Text = "Verify ";
			// 
			// stage3
			// 
			this.stage3.ThreeState = true;
			this.stage3.BackColor = System.Drawing.Color.PaleTurquoise;
			this.stage3.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.stage3.ForeColor = System.Drawing.Color.DarkGray;
			this.stage3.Location = new System.Drawing.Point(149, 43);
			this.stage3.Name = "stage3";
			this.stage3.Size = new System.Drawing.Size(485, 21);
			this.stage3.TabIndex = 2;
			this.stage3.Text = "Integrity check ";
			// 
			// stage2
			// 
			this.stage2.ThreeState = true;
			this.stage2.BackColor = System.Drawing.Color.LightSkyBlue;
			this.stage2.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.stage2.ForeColor = System.Drawing.Color.DarkGray;
			this.stage2.Location = new System.Drawing.Point(149, 22);
			this.stage2.Name = "stage2";
			this.stage2.Size = new System.Drawing.Size(485, 21);
			this.stage2.TabIndex = 1;
			this.stage2.Text = "Unpack";
			// 
			// WarnLabel
			// 
			this.WarnLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.WarnLabel.ForeColor = System.Drawing.Color.LightGray;
			this.WarnLabel.Location = new System.Drawing.Point(3, 408);
			this.WarnLabel.Name = "WarnLabel";
			this.WarnLabel.Size = new System.Drawing.Size(631, 19);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(-1, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(640, 101);
			// 
			// FWInstallForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.Blue;
			this.ClientSize = new System.Drawing.Size(640, 480);
			this.ControlBox = false;
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.WarnLabel);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.progressPanel);
			this.Controls.Add(this.CancelExitButton);
			this.Controls.Add(this.StartButton);
			this.Controls.Add(this.infoText);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.installStatus);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.releaseDate);
			this.Controls.Add(this.releaseVersion);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.packageFile);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.KeyPreview = true;
			this.Name = "FWInstallForm";
			this.Text = "FWInstallForm";
			this.Load += new System.EventHandler(this.FWInstallForm_Load);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FWInstallForm_KeyUp);
			this.progressPanel.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

	}
}
