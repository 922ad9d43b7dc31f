namespace Alnotor.MobileSMARTS
{
    /// <summary>
    /// Данные события изменения прогресса
    /// </summary>
    public class ProgressInfo { }

    /// <summary>
    /// Данные события завершения работы
    /// </summary>
    public class WorkCompleteInfo { }
}
