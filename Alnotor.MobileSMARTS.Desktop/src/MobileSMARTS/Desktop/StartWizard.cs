/*
 * Hosts a step-by-step wizard window that shows one page at a time inside mainContent. OpenPage
 * swaps pages, pushes each page left going forward onto callStack and pops it again going back.
 * The virtual GetPage family supplies the pages; a null page ends the wizard with DialogResult
 * true. Pages advance and go back through the routed Close command, whose Boolean parameter
 * selects the direction. The button and header properties are read from the current page when it
 * is an INavigationController or UserForm, and OnPropertyChanged("") refreshes all of them after
 * each page change.
 */
namespace Alnotor.MobileSMARTS.Desktop
{
	using System;
	using System.Collections.Generic;
	using Microsoft.Win32;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.ComponentModel;
	using System.Windows.Input;
	using MultiLang;
	using System.Windows.Ink;

	using Alnotor.MobileSMARTS.Desktop.Support;

	/// <summary>
	/// Мастер запуска приложения 
	/// </summary>
	public partial class StartWizard : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Holds the most recently constructed wizard and is exposed through WizardWindow.
		/// </summary>
		protected static Window wizardWindow;
		/// <summary>
		/// Only forward moves push pages here, so going back returns the same page instances
		/// instead of creating new ones.
		/// </summary>
		private Stack<FrameworkElement> callStack = new Stack<FrameworkElement>();
		/// <summary>
		/// Raised by Forward and lowered by Back; Close handling uses it to block going back before
		/// step 2.
		/// </summary>
		private int wizardStep = 0;
		private OptionsLevel exchangeOptionsLevel;
		private FrameworkElement currentPage;
		/// <summary>
		/// Reset only in GetPageBack when the restored page is an INavigationController.
		/// </summary>
		private bool skippedCloud;

		public static Window WizardWindow
		{
			get { return wizardWindow; }
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		public StartWizard()
			: base()
		{
			this.InitializeComponent();

			// Maximizes the window when its designed size does not fit the primary screen.
			if (SystemParameters.PrimaryScreenHeight < Height || SystemParameters.PrimaryScreenWidth < Width)
				this.WindowState = WindowState.Maximized;

			wizardWindow = this;

			// Binds XAML to the wizard's own properties, such as PageHeader and ForwardEnabled.
			this.DataContext = this;
		}

		#region Event handlers
		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string name = "")
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		private void WindowLoaded(object sender, RoutedEventArgs e)
		{
			if (App.AppIcon != null)
			{	// Регистрация иконки мастера. Иконка мастера должна соответствовать иконке приложения.
				// Save leaves the stream position at the end, so it is rewound to 0 before
				// BitmapFrame.Create reads the icon back.
				var damnImageStream = new System.IO.MemoryStream();
				App.AppIcon.Save(damnImageStream);
				damnImageStream.Seek(0, System.IO.SeekOrigin.Begin);
				this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(damnImageStream);
			}

			Begin();

			this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}
		#endregion Event handlers

		#region Abstract members
		public virtual bool NumerationVisible { get { return true; } }
		public virtual bool AbortEnabled
		{
			get
			{
				// The page decides when it implements INavigationController; otherwise abort is
				// allowed on every step except the finishing one.
				var iff = currentPage as INavigationController;
				if (iff != null)
					return iff.AbortEnabled;
				if (IsFinish())
					return false;
				return true;
			}
		}
		public virtual string ForwardButtonText { get { return IsFinish() ? TR.Translate("AV46Xw-370", "Done") : TR.Translate("AV43VQ-284", "Next"); } }
		#endregion Abstract members

		#region Model Properties
		public int WizardStep { get { return wizardStep; } set { wizardStep = value; OnPropertyChanged(""); } }
		public OptionsLevel ExchangeOptionsLevel
		{
			get
			{
				return exchangeOptionsLevel;
			}

			set
			{
				exchangeOptionsLevel = value;
				OnPropertyChanged("ExchangeOptionsLevel");
			}
		}
		#endregion Model Properties

		#region System overrides
		/// <summary>
		/// Обрабатывает закрытие мастера на WM_CLOSE (отлавливать крестик приложения)
		/// </summary>
		/// <param name="e"></param>
		protected override void OnClosing(CancelEventArgs e)
		{
			// Asks for confirmation unless this is the finishing step. During application shutdown
			// it returns early, without asking and without calling the page's OnClosing or
			// base.OnClosing.
			if (!IsFinish())
			{
				var app = Application.Current as App;
				if (app != null && app.IsShuttingDown)
				{
					return;
				}

				if (MessageBox.Show(this, BreakWizardText, BreakWizardCaptionText, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
					e.Cancel = true;
			}

			// Runs whatever the user answered in the message box.
			var ciff = currentPage as INavigationController;
			if (ciff != null)
				ciff.OnClosing();

			base.OnClosing(e);
		}
		/// <summary>
		/// Обрабатывает закрытие мастера после WM_CLOSE
		/// </summary>
		/// <param name="e"></param>
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);

			if (currentPage != null)
				currentPage.Focus();
		}
		#endregion System overrides

		#region Internal methods
		private void Begin()
		{
			wizardStep = 0;
			OpenPage(wizardStep, true);
		}
		/// <summary>
		/// The page being left is pushed only when moving forward; going back discards it, because
		/// the page to show is popped from the stack.
		/// </summary>
		private void OpenPage(int step, bool forward)
		{
			if (currentPage != null)
			{
				mainContent.Children.Remove(currentPage);
				if (forward)
					callStack.Push(currentPage);
			}

			// The page just left is passed as "before", so a null "before" means the first page is
			// being requested.
			currentPage = GetPage(step, currentPage, forward);

			// A null page ends the wizard through Finish instead of showing an empty step.
			if (currentPage != null)
			{
				mainContent.Children.Add(currentPage);
				currentPage.Focus();
				OnPropertyChanged("");
			}
			else
				Finish();
		}
		#endregion Internal methods

		#region Virtual model properties
		public virtual string PageHeader
		{
			get
			{
				if (currentPage == null)
					return string.Empty;
				// For a page that is both UserForm and INavigationController, the UserForm title
				// wins over PageTitle.
				var uf = currentPage as UserForm;
				if (uf != null)
					return uf.Title;
				var ciff = currentPage as INavigationController;
				if (ciff != null)
					return ciff.PageTitle;
				return string.Empty;
			}
		}

		public virtual String PageHeaderDescription
		{
			get
			{
				UserForm uf = currentPage as UserForm;
				if (uf != null)
					return uf.TitleDescription;
				return "";
			}
		}

		public virtual System.Windows.Media.ImageSource PageIcon
		{
			get
			{
				UserForm uf = currentPage as UserForm;
				if (uf != null)
					return uf.Icon;
				return null;
			}
		}
		#endregion Virtual model properties

		#region Virtual steps implementation
		/// <summary>
		/// Создает страницу выбора типа подключения
		/// </summary>
		/// <param name="def"></param>
		/// <returns></returns>
		private FrameworkElement CreateSelectConnectionTypePage(string def = "OneC")
		{
			return CreateAfterConnectionTypePage();
		}
		protected virtual FrameworkElement CreateAfterConnectionTypePage()
		{
			return null;
		}

		/// <summary>
		/// With an empty stack this returns null, so OpenPage calls Finish. A restored page
		/// receives a Refresh command so it can reload its state.
		/// </summary>
		protected virtual FrameworkElement GetPageBack(int step)
		{
			if (callStack.Count == 0)
				return null;

			var ret = callStack.Pop();
			if (ret is INavigationController)
				skippedCloud = false;
			NavigationCommands.Refresh.Execute(null, ret);
			return ret;
		}
		protected virtual FrameworkElement GetPageForwardNullBefore(int step)
		{
			return null;
		}

		protected virtual bool NeedSetup1CConfigId(System.Windows.FrameworkElement before)
		{
			return false;
		}

		protected virtual FrameworkElement GetPageForward(int step, FrameworkElement before)
		{
			return null;
		}

		protected virtual System.Windows.FrameworkElement GetPageForwardExtended(int step, System.Windows.FrameworkElement before)
		{
			return null;
		}

		protected void OnPageChanges()
		{
			OnPropertyChanged("");
		}

		/// <summary>
		/// Pages reached by going back come from the stack and skip the self-DataContext step.
		/// Navigation-aware pages get OnPageChanges as their change callback, so they can ask the
		/// wizard to refresh its bindings.
		/// </summary>
		protected virtual FrameworkElement GetPage(int step, FrameworkElement before, bool forward = true)
		{
			FrameworkElement ret = null;
			if (!forward)
				ret = GetPageBack(step);
			else
			{
				if (before == null)
					ret = GetPageForwardNullBefore(step);
				else
					ret = GetPageForward(step, before);

				if (ret != null && ret.DataContext == null)
					ret.DataContext = ret;
			}

			if (ret is INavigationController)
			{
				(ret as INavigationController).OnPropertiesChanged = OnPageChanges;
				(ret as INavigationController).RefreshOnShow();
			}

			return ret;
		}
		#endregion Virtual steps implementation

		#region Closing handlers
		/// <summary>
		/// From the page or mainContent, Close is always allowed. From elsewhere, the page's own
		/// answer counts, but a false parameter below step 2 is refused; for example, at step 1
		/// Back is disabled, and at step 2 it is enabled. Handled is set even with no page, which
		/// leaves CanExecute false.
		/// </summary>
		protected virtual void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (currentPage != null)
			{
				if (sender == currentPage || sender == mainContent)
				{
					e.CanExecute = true;
				}
				else if (ApplicationCommands.Close.CanExecute(e.Parameter, currentPage))
				{
					if (e.Parameter != null && !((bool)e.Parameter) && wizardStep < 2)
						e.CanExecute = false;
					else
						e.CanExecute = true;
				}
			}
			e.Handled = true;
		}

		/// <summary>
		/// Close(true) from the page or mainContent moves forward. From elsewhere, Close(false) at
		/// step 2 or later moves back; any other case is re-sent to the current page as
		/// Close(true), so the page's handlers act on it first.
		/// </summary>
		protected virtual void Close_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (currentPage != null)
			{
				if (sender == currentPage || sender == mainContent)
				{
					if (e.Parameter != null && ((bool)e.Parameter))
					{
						Forward();
						e.Handled = true;
						this.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
					}
				}
				else
				{
					if (e.Parameter != null && (!((bool)e.Parameter) && wizardStep >= 2))
					{
						Back();
						this.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
					}
					else
					{
						ApplicationCommands.Close.Execute(true, currentPage);
					}
				}
				e.Handled = true;
			}
		}

		public bool CanSkip { get { return CanSkipPage(currentPage); } }
		public virtual bool SkipEnabled
		{
			get
			{
				var iff = currentPage as INavigationController;
				if (iff != null)
					return iff.SkipEnabled;
				return CanSkip;
			}
			// The assigned value is ignored; the setter only raises the change notification.
			// BackEnabled and ForwardEnabled use the same pattern.
			set
			{
				OnPropertyChanged("SkipEnabled");
			}
		}

		protected virtual bool CanSkipPage(FrameworkElement element)
		{
			return false;
		}
		private void Skip_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (currentPage != null)
			{
				var v = CanExecuteSkip(currentPage);
				e.CanExecute = v;
				// Handled is set only when skipping is possible, so otherwise the command keeps
				// routing.
				e.Handled = v;
			}
		}

		protected virtual bool CanExecuteSkip(FrameworkElement currentPage)
		{
			return false;
		}
		protected virtual bool ExecutedSkip(FrameworkElement currentPage)
		{
			return false;
		}
		private void Skip_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (currentPage != null)
			{
				// Only a skip that the subclass reports as done advances the wizard.
				if (ExecutedSkip(currentPage))
				{
					Forward();
					this.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
					e.Handled = true;
				}
			}
		}
		#endregion Closing handlers

		#region Navigation
		/// <summary>
		/// Делает шагание назад
		/// </summary>
		internal void Back()
		{
			wizardStep--;
			OpenPage(wizardStep, false);
		}
		protected virtual bool DoSomethingBeforeForward()
		{
			var ciff = currentPage as INavigationController;
			return ciff != null && ciff.DoSomethingBeforeForward();
		}
		/// <summary>
		/// Делает шагание вперед
		/// </summary>
		protected void Forward()
		{

			if (!DoSomethingBeforeForward())
			{
				if (CanForward(currentPage))
				{
					if (IsFinish())
					{
						this.Finish();
					}
					else
					{
						wizardStep++;
						OpenPage(wizardStep, true);
					}
				}
			}
		}

		public virtual bool BackEnabled
		{
			get
			{
				// Pages without INavigationController never disable Back or Forward.
				if (currentPage == null || !(currentPage is INavigationController))
					return true;
				return (currentPage as INavigationController).BackEnabled;
			}

			set
			{
				OnPropertyChanged("BackEnabled");
			}
		}
		public virtual bool ForwardEnabled
		{
			get
			{
				if (currentPage == null || !(currentPage is INavigationController))
					return true;
				return (currentPage as INavigationController).ForwardEnabled;
			}
			set
			{
				OnPropertyChanged("ForwardEnabled");
			}
		}
		protected virtual bool CanForward(FrameworkElement currentPage)
		{
			return true;
		}
		#endregion Navigation

		#region Closing
		/// <summary>
		/// The base never reports a finishing step, so the base wizard ends only when GetPage
		/// returns null.
		/// </summary>
		protected virtual bool IsFinish()
		{
			return false;
		}

		protected virtual void Finish()
		{
			// WPF accepts DialogResult only on a window shown with ShowDialog.
			DialogResult = true;

			Close();
		}

		protected virtual string BreakWizardText { get { return TR.Translate("AV46Ow-364", "Abort the setup wizard?"); } }
		protected virtual string BreakWizardCaptionText { get { return string.Empty; } }

		private void BreakWizard_Click(object sender, RoutedEventArgs e)
		{
			// Goes through OnClosing, so the abort confirmation still applies.
			this.Close();
		}
		#endregion Closing


		/// <summary>
		/// Инициира открытие справки (?)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Help_Click(object sender, RoutedEventArgs e)
		{
			// The application's support link is used when it is set; otherwise a fixed support
			// address is opened.
			if ((App.AppDescription != null) && !string.IsNullOrEmpty(App.AppDescription.AppSupportLink))
				App.OpenPage(App.AppDescription.AppSupportLink, "");
			else
				App.OpenPage("http://support-portal.example/support", "");
		}

	}
}
