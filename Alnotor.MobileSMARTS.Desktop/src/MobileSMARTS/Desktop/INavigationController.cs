namespace Alnotor.MobileSMARTS.Desktop
{
	using System;

	/// <summary>
	/// Страница мастера, которая сама управляет навигацией.
	/// </summary>
	public interface INavigationController
	{
		string PageTitle { get; }
		bool AbortEnabled { get; }
		bool BackEnabled { get; }
		bool ForwardEnabled { get; }
		bool SkipEnabled { get; }

		/// <summary>
		/// Вызывается мастером, когда свойства страницы изменились.
		/// </summary>
		Action OnPropertiesChanged { get; set; }

		void RefreshOnShow();

		/// <summary>
		/// true оставляет мастер на текущей странице.
		/// </summary>
		bool DoSomethingBeforeForward();

		void OnClosing();
	}

	/// <summary>
	/// Уровень настроек обмена.
	/// </summary>
	public enum OptionsLevel
	{
		Basic,
		Advanced
	}
}
