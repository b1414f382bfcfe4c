// Stand-in for OpenNETCF.ComponentModel's BackgroundWorker (OpenNETCF Smart Device Framework, not served by
// NuGet): only the members FirmwareInstall calls, handing the work on to System.ComponentModel.BackgroundWorker.
using System;

namespace OpenNETCF.ComponentModel
{
	/// <summary>
	/// Wraps a System.ComponentModel.BackgroundWorker and re-raises its DoWork, ProgressChanged and
	/// RunWorkerCompleted events through this class's own delegate and argument types, with this
	/// wrapper as sender; the properties and methods pass straight through to the inner worker.
	/// </summary>
	public delegate void DoWorkEventHandler(object sender, DoWorkEventArgs e);
	public delegate void ProgressChangedEventHandler(object sender, ProgressChangedEventArgs e);
	public delegate void RunWorkerCompletedEventHandler(object sender, RunWorkerCompletedEventArgs e);

	public class DoWorkEventArgs : System.ComponentModel.DoWorkEventArgs
	{
		public DoWorkEventArgs(object argument) : base(argument) { }
	}

	public class ProgressChangedEventArgs : System.ComponentModel.ProgressChangedEventArgs
	{
		public ProgressChangedEventArgs(int progressPercentage, object userState) : base(progressPercentage, userState) { }
	}

	public class RunWorkerCompletedEventArgs : System.ComponentModel.RunWorkerCompletedEventArgs
	{
		public RunWorkerCompletedEventArgs(object result, Exception error, bool cancelled) : base(result, error, cancelled) { }
	}

	public class BackgroundWorker
	{
		private System.ComponentModel.BackgroundWorker m_worker = new System.ComponentModel.BackgroundWorker();

		public event DoWorkEventHandler DoWork;
		public event ProgressChangedEventHandler ProgressChanged;
		public event RunWorkerCompletedEventHandler RunWorkerCompleted;

		public BackgroundWorker()
		{
			m_worker.DoWork += delegate(object sender, System.ComponentModel.DoWorkEventArgs e)
			{
				if (DoWork != null) DoWork(this, new DoWorkEventArgs(e.Argument));
			};
			m_worker.ProgressChanged += delegate(object sender, System.ComponentModel.ProgressChangedEventArgs e)
			{
				if (ProgressChanged != null) ProgressChanged(this, new ProgressChangedEventArgs(e.ProgressPercentage, e.UserState));
			};
			m_worker.RunWorkerCompleted += delegate(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
			{
				if (RunWorkerCompleted != null) RunWorkerCompleted(this, new RunWorkerCompletedEventArgs(e.Cancelled || e.Error != null ? null : e.Result, e.Error, e.Cancelled));
			};
		}

		public bool WorkerReportsProgress
		{
			get { return m_worker.WorkerReportsProgress; }
			set { m_worker.WorkerReportsProgress = value; }
		}

		public bool WorkerSupportsCancellation
		{
			get { return m_worker.WorkerSupportsCancellation; }
			set { m_worker.WorkerSupportsCancellation = value; }
		}

		public bool IsBusy
		{
			get { return m_worker.IsBusy; }
		}

		public bool CancellationPending
		{
			get { return m_worker.CancellationPending; }
		}

		public void RunWorkerAsync()
		{
			m_worker.RunWorkerAsync();
		}

		public void CancelAsync()
		{
			m_worker.CancelAsync();
		}

		public void ReportProgress(int percentProgress, object userState)
		{
			m_worker.ReportProgress(percentProgress, userState);
		}
	}
}
