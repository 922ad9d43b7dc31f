namespace Alnotor.MobileSMARTS.Desktop
{
	using System;
	using System.Diagnostics;
	using System.Reflection;
	using System.Windows;

	/// <summary>
	/// Приложение: показывает мастер диагностики диалогом и завершается после него.
	/// </summary>
	public class App : Application
	{
		private static System.Drawing.Icon appIcon;

		public static App Instance
		{
			get { return Current as App; }
		}

		public string Id
		{
			get { return Assembly.GetEntryAssembly().GetName().Name; }
		}

		public bool IsShuttingDown { get; private set; }

		/// <summary>
		/// Значок программы.
		/// </summary>
		public static System.Drawing.Icon AppIcon
		{
			get
			{
				if (appIcon == null)
					appIcon = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);
				return appIcon;
			}
		}

		public static AppDescription AppDescription { get; set; }

		/// <summary>
		/// Открывает страницу или запускает программу; ошибки запуска не показываются.
		/// </summary>
		public static void OpenPage(string url, string args)
		{
			try
			{
				Process.Start(new ProcessStartInfo(url, args) { UseShellExecute = true });
			}
			catch (Exception ex)
			{
				Log.Write(url, ex);
			}
		}

		[STAThread]
		public static void Main()
		{
			new App().Run();
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			Log.Initialize(Id);
			ShutdownMode = ShutdownMode.OnExplicitShutdown;
			new DiagnosticsWizard().ShowDialog();
			IsShuttingDown = true;
			Shutdown();
		}

		protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
		{
			IsShuttingDown = true;
			base.OnSessionEnding(e);
		}
	}

	/// <summary>
	/// Описание приложения.
	/// </summary>
	public class AppDescription
	{
		public string AppSupportLink { get; set; }
	}

	/// <summary>
	/// Мастер из одной страницы: диагностика и исправление ошибок.
	/// </summary>
	public class DiagnosticsWizard : StartWizard
	{
		protected override FrameworkElement GetPageForwardNullBefore(int step)
		{
			var page = new DiagnosticsSupportPage();
			page.Title = page.PageTitle;
			return page;
		}

		protected override bool IsFinish()
		{
			return true;
		}
	}
}
