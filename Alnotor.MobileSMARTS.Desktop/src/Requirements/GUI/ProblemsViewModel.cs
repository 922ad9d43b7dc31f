/*
 * FixCommand runs FixAll on a thread-pool thread. FixAll checks each problem, fixes it if it
 * failed and has a fix, checks it again, and builds a verdict from what is still not OK. The
 * running flag blocks a second run until Completed. Completed is posted to the caller's
 * SynchronizationContext when there is one, clears the flag and raises FixExecutionCompleted.
 */
namespace Alnotor.Requirements.GUI
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Windows.Input;
	using Alnotor.Requirements.GUI.Model;

	/// <summary>
	/// Runs the checks, fixes what can be fixed, checks again and gives the verdict.
	/// </summary>
	public class ProblemsViewModel
	{
		private bool running;

		public ProblemsViewModel(List<ProblemWrapper> problems)
		{
			Problems = problems;
			FixCommand = new FixAllCommand(this);
		}

		public List<ProblemWrapper> Problems { get; private set; }

		public ICommand FixCommand { get; private set; }

		/// <summary>
		/// Raised on the thread that executed FixCommand (the UI thread) when the fixes have ended.
		/// </summary>
		public event EventHandler FixExecutionCompleted;

		public string DiagnosticsVerdict { get; private set; }

		private void FixAll()
		{
			foreach (var problem in Problems)
			{
				if (!problem.Check() && problem.CanFix)
				{
					problem.Fix();
					problem.Check();
				}
			}
			// IsOk != true counts both false and null. For example, a fix that threw, followed by
			// a failing recheck, yields "Name (Not fixed: message)".
			var left = Problems.Where(p => p.IsOk != true).ToList();
			DiagnosticsVerdict = left.Count == 0
				? "All checks passed."
				: "Problems left: " + string.Join("; ", left.Select(p => p.Name + " (" + p.State + ")"));
			Log.Write("Diagnostics: " + DiagnosticsVerdict);
		}

		private void Completed()
		{
			// Cleared before the event is raised, so handlers can execute the command again.
			running = false;
			if (FixExecutionCompleted != null)
				FixExecutionCompleted(this, EventArgs.Empty);
		}

		private class FixAllCommand : ICommand
		{
			private readonly ProblemsViewModel model;

			public FixAllCommand(ProblemsViewModel model)
			{
				this.model = model;
			}

			public event EventHandler CanExecuteChanged;

			public bool CanExecute(object parameter)
			{
				return !model.running;
			}

			public void Execute(object parameter)
			{
				// Guards against a call that arrives without consulting CanExecute.
				if (model.running)
					return;
				model.running = true;
				if (CanExecuteChanged != null)
					CanExecuteChanged(this, EventArgs.Empty);
				// Captured before the hop to the pool, because inside the work item Current is the
				// pool thread's context, not the caller's.
				SynchronizationContext ui = SynchronizationContext.Current;
				ThreadPool.QueueUserWorkItem(state =>
				{
					model.FixAll();
					// Without a context, Completed and the event run on the pool thread.
					if (ui != null)
						ui.Post(s => model.Completed(), null);
					else
						model.Completed();
				});
			}
		}
	}
}
