namespace Alnotor.Requirements.GUI
{
	using System.Windows.Controls;

	/// <summary>
	/// Список проверок и их состояние; DataContext - ProblemsViewModel.
	/// </summary>
	public partial class ProblemsControl : UserControl
	{
		public ProblemsControl()
		{
			InitializeComponent();
		}
	}
}
