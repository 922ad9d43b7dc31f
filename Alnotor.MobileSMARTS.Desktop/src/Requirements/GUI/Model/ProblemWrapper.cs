namespace Alnotor.Requirements.GUI.Model
{
	using System;
	using System.ComponentModel;

	/// <summary>
	/// Одна проверка с необязательным исправлением и её состояние.
	/// </summary>
	public class ProblemWrapper : INotifyPropertyChanged
	{
		private readonly Func<bool> check;
		private readonly Action fix;

		public ProblemWrapper(string name, Func<bool> check, Action fix = null)
		{
			Name = name;
			this.check = check;
			this.fix = fix;
		}

		public string Name { get; private set; }

		public bool CanFix
		{
			get { return fix != null; }
		}

		/// <summary>
		/// null, пока проверка не выполнялась.
		/// </summary>
		public bool? IsOk { get; private set; }

		/// <summary>
		/// Ошибка последней проверки или исправления.
		/// </summary>
		public string Error { get; private set; }

		public string State
		{
			get
			{
				if (IsOk == null)
					return "Not checked";
				if (IsOk.Value)
					return "OK";
				return (CanFix ? "Not fixed" : "Needs attention") + (Error != null ? ": " + Error : "");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public bool Check()
		{
			try
			{
				IsOk = check();
				// A failed check keeps the error of the fix before it.
				if (IsOk.Value)
					Error = null;
			}
			catch (Exception ex)
			{
				Log.Write(Name, ex);
				IsOk = false;
				Error = ex.Message;
			}
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(""));
			return IsOk.Value;
		}

		public void Fix()
		{
			if (fix == null)
				return;
			try
			{
				fix();
			}
			catch (Exception ex)
			{
				Log.Write(Name, ex);
				Error = ex.Message;
			}
		}
	}
}
