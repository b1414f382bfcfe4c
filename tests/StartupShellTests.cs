/*
 * These xUnit tests start the program's Main through reflection on a task from Ui.Start, after
 * setting its private static listener port and clearing its static shell reference. They then
 * drive the running shell in one of three ways: tag lines sent over TCP, an INI file written
 * beside the assembly, or key presses raised on the form. They check the result through public
 * properties and private fields. Each test keeps its own port, run task and form in instance
 * fields, so StartShell must come before Send, Items or Closed. Dispose closes a form that is
 * still open.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using StartupShell;
using Xunit;

namespace Tests
{
	public class StartupShellTests : InTempDirectory
	{
		/// <summary>
		/// Selects the private static fields and methods of the program type.
		/// </summary>
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;
		/// <summary>
		/// Looked up by name from the shell's assembly so that its private static fields and Main
		/// can be reached through reflection.
		/// </summary>
		static readonly Type ProgramType = typeof(MagellanShell).Assembly.GetType("StartupShell.Program");

		int m_port;
		Task m_run;
		MagellanShell m_shell;

		/// <summary>Starts the program as Main joins it; a port of its own for each test, as one process can't listen twice.</summary>
		void StartShell(int port = 0)
		{
			// Binding port 0 makes the system pick a free port; the listener is stopped at once so
			// that the shell can bind that same port.
			if (port == 0)
			{
				TcpListener free = new TcpListener(IPAddress.Loopback, 0);
				free.Start();
				port = ((IPEndPoint)free.LocalEndpoint).Port;
				free.Stop();
			}
			m_port = port;
			ProgramType.GetField("m_allStreamsListenerPort", Private).SetValue(null, port);
			// Clearing the static reference keeps the wait below from seeing a form left over from
			// an earlier test.
			ProgramType.GetField("m_Shell", Private).SetValue(null, null);
			m_run = Ui.Start(() => ProgramType.GetMethod("Main", Private).Invoke(null, null));
			// Waits until Main has stored its form and the form has a handle and is visible, so
			// that later calls have a live form to act on.
			WaitFor(() => (m_shell = (MagellanShell)Field(ProgramType, null, "m_Shell")) != null && m_shell.IsHandleCreated && m_shell.Visible, "the splash screen");
		}

		/// <summary>Starts the shell with an INI file beside the program, which stays there until the check is done.</summary>
		void StartShellWithIni(string[] lines, Action check)
		{
			// The INI file sits in the assembly's directory rather than the test's temporary one.
			string ini = Path.GetDirectoryName(typeof(MagellanShell).Assembly.Location) + "\\StartupShell.txt";
			File.WriteAllLines(ini, lines);
			try
			{
				StartShell();
				check();
			}
			finally
			{
				// Deleted even if the check fails, so a later StartShell does not read it.
				File.Delete(ini);
			}
		}

		/// <summary>Sends tag commands, one a line, as a client of the shell's TCP port.</summary>
		void Send(params string[] lines)
		{
			TcpClient client = null;
			// Retries connecting, treating a SocketException as "not listening yet", until the
			// shell accepts.
			WaitFor(() =>
			{
				try { client = new TcpClient("localhost", m_port); return true; }
				catch (SocketException) { return false; }
			}, "the shell's port");
			// Disposing the writer flushes the lines and closes the stream, which ends this
			// client's input.
			using (StreamWriter writer = new StreamWriter(client.GetStream()))
			{
				foreach (string line in lines) writer.WriteLine(line);
			}
			client.Close();
		}

		bool Closed()
		{
			// Returns true only if Main's task finishes within five seconds.
			return m_run.Wait(5000);
		}

		SSItemCollection Items()
		{
			return (SSItemCollection)Field(typeof(MagellanShell), m_shell, "m_itemCollection");
		}

		static void WriteImage(string path)
		{
			using (Bitmap image = new Bitmap(8, 8)) image.Save(path);
		}

		public override void Dispose()
		{
			// Closes the form on its own thread only while Main is still running, then waits up to
			// five seconds for Main to return.
			if (m_run != null && !m_run.IsCompleted)
			{
				OnForm(m_shell, () => m_shell.Close());
				m_run.Wait(5000);
			}
			base.Dispose();
		}

		[Fact]
		public void ScreenOpensWithItsBackgroundAndAreas()
		{
			Directory.CreateDirectory("\\Agilent\\Magellan");
			WriteImage("\\Agilent\\Magellan\\FieldFox_SplashScreen.png");
			StartShell();

			Assert.Equal(new Size(640, 480), m_shell.ClientSize);
			Assert.NotNull(Field(typeof(MagellanShell), m_shell, "m_fontTitle"));	// made before the first paint
			OnForm(m_shell, () => m_shell.Refresh());	// paints title, product area, status line
			Assert.NotNull(Field(typeof(MagellanShell), m_shell, "m_backgroundImage"));
			Assert.True(m_shell.ShowMainStatusText);
			Assert.False(m_shell.ShowProgressBar);
			Assert.False(m_shell.ShowScrollText);
		}

		[Fact]
		public void TagCommandsOnPort13100ChangeTheScreenAndQuitCloses()
		{
			WriteImage("\\logo.png");
			StartShell(13100);
			Send("<TITLE=Startup/>", "<PNAME=N9912A/>", "<PDESC=FieldFox/>", "<PURL=www.example.com/>", "<PVER=A.01.00/>",
				"<PCPR=(c) 2026/>", "<PIMG=\\logo.png/>", "<PMSG=ON,Booting/>", "<PBAR=ON,40/>", "<DBG=hidden/>", "<HELLO=world/>");
			// HELLO is an unknown tag that lands in the scrolling text; as the last line sent, it
			// marks the earlier tags as handled.
			WaitFor(() => m_shell.ScrollingText != null, "the scrolling text");

			Assert.Equal("Startup", m_shell.Title);
			Assert.Equal("N9912A", m_shell.ProductNumber);
			Assert.Equal("FieldFox", m_shell.ProductDescripter);
			Assert.Equal("www.example.com", m_shell.ProductUrl);
			Assert.Equal("A.01.00", m_shell.FirmwareVersion);
			Assert.Equal("(c) 2026", m_shell.CopyrightInfo);
			Assert.NotNull(Field(typeof(MagellanShell), m_shell, "m_backgroundImage"));
			Assert.Equal("Booting", m_shell.MainStatusText);
			Assert.True(m_shell.ShowProgressBar);
			Assert.Equal(40, m_shell.ProgressBarValue);
			// The unknown tag is appended after a newline, hence the leading "\n".
			Assert.Equal("\n<HELLO=world/>", m_shell.ScrollingText);

			// PVER without a value is expected to set the version to an empty string.
			Send("<PVER/>", "<PMSG=ON,Ready/>");	// a tag without its value, then the next line of the client
			WaitFor(() => m_shell.MainStatusText == "Ready", "the line after the tag without value");
			Assert.Equal("", m_shell.FirmwareVersion);

			Send("<QUIT/>");
			Assert.True(Closed(), "QUIT did not close the shell");
		}

		[Fact]
		public void PortInUseIsSeenByTheListenersConstructor()
		{
			// Occupies a port on the first address that localhost resolves to.
			TcpListener busy = new TcpListener(Dns.GetHostEntry("localhost").AddressList[0], 0);	// where the shell listens
			busy.Start();
			try
			{
				// not on a thread of the pool, where it would end the program
				Type type = typeof(MagellanShell).Assembly.GetType("StartupShell.AllStreamsTcpListener");
				object listener = Activator.CreateInstance(type, ((IPEndPoint)busy.LocalEndpoint).Port);
				// A null server field shows that the constructor noticed the port was taken.
				Assert.Null(Field(type, listener, "m_TcpServer"));
			}
			finally
			{
				busy.Stop();
			}
		}

		[Fact]
		public void ProgressBarMovesByTheTimerAfterPbauto()
		{
			StartShell();
			Send("<PBAR=ON,0/>", "<PBAUTO=1,20,80/>");
			WaitFor(() => m_shell.ProgressBarValue > 20, "the bar to move");
			// Allows five seconds for the bar to climb from 20 to at least 80 and for the auto end
			// to reset to 0.
			WaitFor(() => m_shell.ProgressBarValue >= 80 && m_shell.ProgressBarEnd == 0, "the bar to reach its end", 5000);
		}

		[Fact]
		public void ItemCommandsChangeTheItemsShown()
		{
			StartShell();
			// Each ITEM line holds an action, an id, a status and a description; "disk" is added
			// second, so it sits at index 1.
			Send("<ITEM=ADD,mem,OK,Memory test/>", "<ITEM=ADD,disk,FAIL,Disk test/>", "<ITEM=ADD,net,RUNNING,Network/>");
			WaitFor(() => Items() != null && Items().Count == 3, "three items");
			Assert.Equal("FAIL", Items()[1].status);
			Assert.Equal("Disk test", Items()[1].description);
			OnForm(m_shell, () => m_shell.Refresh());	// draws the marks and the status text

			Send("<ITEM=UPD,net,OK,Network done/>", "<ITEM=RMV,disk,,/>");
			// Once "disk" is removed, "net" moves to index 1.
			WaitFor(() => Items().Count == 2 && Items()[1].status == "OK", "the update and the removal");
			Assert.Equal("Network done", Items()[1].description);

			Send("<ITEM=CLR,,,/>");
			WaitFor(() => Items().Count == 0, "the items to clear");
		}

		[Fact]
		public void IniFileBesideTheProgramRunsItsLines()
		{
			string marker = Path.Combine(Dir, "fgexe-ran");
			WriteImage("\\splash.png");
			// Covers a comment, a splash image, a command that touches a marker file, SLEEP,
			// SYSMEMDIV 30, an exit-code check and an unknown keyword.
			StartShellWithIni(new[] { "# a comment", "SPLASH \\splash.png", "FGEXE touch " + marker, "SLEEP 10", "SYSMEMDIV 30",
				"FGEXE_EXIT1 /bin/sh -c \"exit 0\"", "BOGUS line" }, () => WaitFor(() => m_shell.ScrollingText != null, "the syntax error"));

			Assert.False(Closed(), "FGEXE_EXIT1 closed the shell on exit code 0");
			Assert.Contains("Syntax Error\n ->BOGUS line", m_shell.ScrollingText);
			Assert.True(m_shell.ShowScrollText);
			Assert.True(File.Exists(marker));
			Assert.NotNull(Field(typeof(MagellanShell), m_shell, "m_backgroundImage"));
			uint store = 0, ram = 0, pageSize = 0;
			MagellanShell.GetSystemMemoryDivision(ref store, ref ram, ref pageSize);
			// SYSMEMDIV 30 gives storage 30% of the total: with store plus ram at 1000 pages,
			// store is 300.
			Assert.Equal((store + ram) * 30 / 100, store);
		}

		[Fact]
		public void IniFgexeExit1ClosesTheShellWhenItsCommandExitsWith1()
		{
			// The sleep keeps the command running until after the form is open.
			StartShellWithIni(new[] { "FGEXE_EXIT1 /bin/sh -c \"sleep 1; exit 1\"" },	// runs while the screen is open
				() => Assert.True(Closed(), "FGEXE_EXIT1 did not close the shell on exit code 1"));
		}

		[Fact]
		public void EscTogglesScrollTextAndQQuits()
		{
			StartShell();
			// Character 27 is Esc; the first press shows the scrolling text and the second hides
			// it.
			OnForm(m_shell, () => Raise(m_shell, "OnKeyPress", new KeyPressEventArgs((char)27)));
			Assert.True(m_shell.ShowScrollText);
			OnForm(m_shell, () => Raise(m_shell, "OnKeyPress", new KeyPressEventArgs((char)27)));
			Assert.False(m_shell.ShowScrollText);
			OnForm(m_shell, () => Raise(m_shell, "OnKeyPress", new KeyPressEventArgs('q')));
			Assert.True(Closed(), "q did not close the shell");
		}
	}
}
