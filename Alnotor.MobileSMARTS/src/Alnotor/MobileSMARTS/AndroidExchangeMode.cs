namespace Alnotor.MobileSMARTS
{
    /// <summary>
    /// Режим обмена с Android-устройством
    /// </summary>
    public enum AndroidExchangeMode
    {
        /// <summary>
        /// Через MTP
        /// </summary>
        MTP = 0,
        /// <summary>
        /// Через ADB
        /// </summary>
        ADB = 1
    }
}
