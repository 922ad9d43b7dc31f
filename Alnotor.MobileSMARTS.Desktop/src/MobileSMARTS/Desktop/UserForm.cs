/*
 * Base page control for the wizard. It holds the header's title, description and icon, and it
 * routes its own Loaded event to the virtual OnLoaded so derived pages can act when shown.
 */
namespace Alnotor.MobileSMARTS.Desktop
{
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;

	/// <summary>
	/// Страница мастера: заголовок, описание и значок для шапки мастера.
	/// </summary>
	public class UserForm : UserControl, INotifyPropertyChanged
	{
		public UserForm()
		{
			Loaded += OnLoaded;
		}

		public string Title { get; set; }

		public string TitleDescription { get; set; }

		public ImageSource Icon { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			// Title, TitleDescription and Icon raise no notice themselves; only calls to this
			// method do.
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		protected virtual void OnLoaded(object sender, RoutedEventArgs e)
		{
		}
	}
}
