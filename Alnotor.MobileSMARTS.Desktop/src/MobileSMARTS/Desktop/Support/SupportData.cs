namespace Alnotor.MobileSMARTS.Desktop.Support
{
	/// <summary>
	/// Данные для обращения в поддержку.
	/// </summary>
	public static class SupportData
	{
		/// <summary>
		/// Итог диагностики.
		/// </summary>
		public static string Verdict { get; set; }
	}
}
