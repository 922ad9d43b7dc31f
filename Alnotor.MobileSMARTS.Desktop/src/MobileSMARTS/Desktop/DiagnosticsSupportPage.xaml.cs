/*
 * Runs diagnostics and automatic error correction as a wizard page, keeping navigation disabled
 * until the fix finishes. The problem list comes from the constructor or, if none was given, from
 * the common problem set built on load. Loading starts the model's fix command at once, and its
 * completion event clears Processing and enables Close. Going forward copies the model's verdict
 * into SupportData before the wizard moves on.
 */
namespace Alnotor.MobileSMARTS.Desktop
{
	using Alnotor.Infrastructure;
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Input;
	using Alnotor.Requirements.GUI;
	using System.Windows.Threading;
	using Alnotor.Requirements;
	using MultiLang;
	using System.ServiceProcess;
	using Microsoft.Win32;
	using Alnotor.MobileSMARTS.Desktop.Support;

	/// <summary>
	/// Логика взаимодействия для DiagnosticsSupportPage.xaml
	/// </summary>
	public partial class DiagnosticsSupportPage : UserForm, INavigationController
	{
		ICommand fixCommand;

		ProblemsViewModel model;

		/// <summary>
		/// Set only when the fix completes; until then Close_CanExecute keeps the Close command
		/// disabled.
		/// </summary>
		bool canGo;

		#region constructors
		public DiagnosticsSupportPage()
			: this(null)
		{
		}
		private static string GetAppInstanceIdIfAvailable()
		{
			var app = App.Instance;
			if (app != null)
			{
				return app.Id;
			}
			return String.Empty;
		}
		/// <summary>
		/// A non-null list builds the model here; with null, OnLoaded builds it from the common
		/// problems, so the model exists only after one of the two has run.
		/// </summary>
		public DiagnosticsSupportPage(List<Alnotor.Requirements.GUI.Model.ProblemWrapper> list)
		{
			// Set before anything else so that the Back, Forward and Abort properties report
			// disabled from the first binding until the fix completes.
			Processing = true;
			InitializeComponent();

			if (list != null)
			{
				model = new ProblemsViewModel(list);
				model.FixExecutionCompleted += Model_FixExecutionCompleted;
			}

			ProblemFix.Focus();

		}
		#endregion constructors

		#region page initialization
		protected override void OnLoaded(object sender, RoutedEventArgs e)
		{
			base.OnLoaded(sender, e);
			// Invoking on the current dispatcher runs the lambda synchronously on the UI thread.
			Dispatcher.CurrentDispatcher.Invoke(() =>
			{
				if (model == null)
				{
					model = new ProblemsViewModel(Alnotor.Requirements.Problems.ProblemsFactory.GetBaseAndCommonProblemsWrappers(GetAppInstanceIdIfAvailable()));
					model.FixExecutionCompleted += Model_FixExecutionCompleted;
				}
				fixCommand = model.FixCommand;
				ProblemFix.DataContext = model;
				// The fix starts as soon as the page loads, and Model_FixExecutionCompleted reacts
				// when it ends.
				fixCommand.Execute(null);
			});
		}
		#endregion page initialization

		private void Model_FixExecutionCompleted(object sender, EventArgs e)
		{
			Processing = false;
			canGo = true;
			// The wizard assigns this callback in StartWizard.GetPage, so calling it makes the
			// wizard re-read every navigation property.
			if (OnPropertiesChanged != null)
				OnPropertiesChanged();
			// Makes WPF query Close_CanExecute again, which now sees canGo set.
			CommandManager.InvalidateRequerySuggested();
		}

		#region IDynamicFlowPage
		public string PageTitle { get { return TR.Translate("AV46Hw-361", "Diagnostics and error correction"); } }
		#endregion IDynamicFlowPage

		#region INavigationController implementation
		public bool ForwardEnabled { get { return !Processing; } }
		public bool BackEnabled { get { return !Processing; } }
		public bool FinishEnabled { get { return false; } }
		public Action OnPropertiesChanged { get; set; }
		private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = canGo;
			e.Handled = true;
		}
		private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Sends Close with true to the parent, which StartWizard.OpenPage sets to mainContent;
			// StartWizard.Close_Executed takes that as a step forward.
			ApplicationCommands.Close.Execute(true, this.Parent as IInputElement);
		}

		public void RefreshOnShow()
		{
		}

		bool processing;
		public bool Processing
		{
			get
			{
				return processing;
			}

			set
			{
				processing = value;
				OnPropertyChanged("");
			}
		}

		public bool AbortEnabled { get { return !Processing; } }

		public string ForwardButtonText { get { return TR.Translate("AV43VQ-284", "Next"); } }




		public bool SkipVisible { get { return false; } }

		public bool SkipEnabled
		{ get { return false; } }
		#endregion END INavigationController implementation

		public bool DoSomethingBeforeForward()
		{
			// Returning false lets StartWizard.Forward continue past this hook.
			SupportData.Verdict = model.DiagnosticsVerdict;
			return false;
		}

		public void OnClosing()
		{
		}
	}


}
