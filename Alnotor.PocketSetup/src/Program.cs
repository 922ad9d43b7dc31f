using System;
using System.Windows.Forms;

namespace Alnotor.PocketSetup {
	/// <summary>
	/// Точка входа программы: открывает главное окно MainFormAdb.
	/// </summary>
	static class Program {
		[STAThread]
		static void Main() {
			Application.EnableVisualStyles();
			Application.Run(new MainFormAdb());
		}
	}
}
