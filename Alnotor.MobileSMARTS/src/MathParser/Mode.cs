namespace MathParser
{
	/// <summary>
	/// Режим выполнения вычислений
	/// </summary>
	public enum Mode
	{
		/// <summary>
		/// в радианах
		/// </summary>
		RAD,
		/// <summary>
		/// в градусах
		/// </summary>
		DEG,
		/// <summary>
		/// в градах
		/// </summary>
		GRAD
	}
}
