namespace Alnotor
{
    /// <summary>
    /// Дополнительная информация для лога
    /// </summary>
    public interface IAdvancedInfoLogProvider
    {
        /// <summary>
        /// Дополнительная информация для лога
        /// </summary>
        string CurrentAdditionalInfo { get; }
    }
}
