using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// The one thread all windows of the tests run on, as in a program: Mono's WinForms hands the work that a
	/// background worker reports to the thread that made the first window.
	/// </summary>
	public static class Ui
	{
		static readonly BlockingCollection<Action> s_work = new BlockingCollection<Action>();

		static Ui()
		{
			Thread thread = new Thread(delegate()
			{
				Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);	// a failure, not a dialog
				// Makes reports from a background worker post back to this thread.
				SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
				// Actions run one at a time, in order. While one runs Application.Run, later
				// actions wait, which is why OnForm goes through the form instead.
				foreach (Action action in s_work.GetConsumingEnumerable()) action();
			});
			// A background thread, so it never keeps the test host alive.
			thread.IsBackground = true;
			// WinForms needs a single-threaded apartment.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		/// <summary>Starts the action on the window thread.</summary>
		public static Task Start(Action action)
		{
			TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
			s_work.Add(delegate()
			{
				// The exception goes into the task, so Wait rethrows it in the test.
				try { action(); done.SetResult(true); }
				catch (Exception e) { done.SetException(e); }
			});
			return done.Task;
		}

		/// <summary>Runs the action on the window thread and waits for it.</summary>
		public static void Run(Action action)
		{
			Task task = Start(action);
			Assert.True(task.Wait(60000), "the window thread did not finish");
		}
	}

	/// <summary>Each test runs in a working directory of its own, where the device's paths are plain names.</summary>
	public abstract class InTempDirectory : IDisposable
	{
		protected readonly string Root;	// the test's own folder
		protected readonly string Dir;	// the working directory, a folder of Root
		readonly string m_oldDir;

		protected InTempDirectory()
		{
			// A fresh folder per test, so markers and logs never carry over.
			Root = Path.Combine(Path.GetTempPath(), "clienttests-" + Guid.NewGuid().ToString("N"));
			Dir = Path.Combine(Root, "work");
			Directory.CreateDirectory(Dir);
			m_oldDir = Environment.CurrentDirectory;
			// The working directory is process-wide. That is why the assembly turns off parallel
			// tests.
			Environment.CurrentDirectory = Dir;
		}

		public virtual void Dispose()
		{
			Environment.CurrentDirectory = m_oldDir;
			// A folder still in use stays behind rather than failing the test.
			try { Directory.Delete(Root, true); } catch (IOException) { }
		}

		protected static void WaitFor(Func<bool> condition, string what, int timeoutMs = 20000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
			while (!condition())
			{
				Assert.True(DateTime.Now < end, "timed out waiting for " + what);
				Thread.Sleep(50);
			}
		}

		/// <summary>Runs a UI action on the form's own thread; fails when that thread no longer answers.</summary>
		protected static void OnForm(Form form, Action action)
		{
			// BeginInvoke with a timeout rather than Invoke, so a hung window thread fails after
			// 20 s instead of blocking. EndInvoke rethrows what the action threw.
			IAsyncResult result = form.BeginInvoke((MethodInvoker)delegate { action(); });
			Assert.True(result.AsyncWaitHandle.WaitOne(20000), "the window thread did not answer");
			form.EndInvoke(result);
		}

		/// <summary>Raises a protected On... method of a control, as the window system would.</summary>
		protected static void Raise(Control control, string method, EventArgs e)
		{
			// The lookup needs the argument's exact type. For example, KeyEventArgs finds
			// OnKeyUp(KeyEventArgs).
			control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null)
				.Invoke(control, new object[] { e });
		}

		protected static object Field(Type type, object o, string name)
		{
			return type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).GetValue(o);
		}
	}
}
