using System;
using Alnotor.RFID.Printing.DataAccess;

namespace AddIn
{
    /// <summary>
    /// ДополнительныеФункцииAlnotorInterop
    /// </summary>
    public class RfidPrintingAlnotorInteropStatics : AlnotorInteropStatics
    {
        /// <summary>
        /// Подробный лог или нет
        /// </summary>
        public override bool DetailedLog
        {
            get
            {
                // Detailed logging follows the static flag on RFIDPrintingApi, which the VelvaVik
                // static constructor sets to false before any instance exists.
                return RFIDPrintingApi.DetailedLog;
            }
        }

        /// <summary>
        /// Исключение не обрабатывается
        /// </summary>
        /// <param name="ex">Исключение</param>
        public override void SetStaticException(Exception ex)
        {
        }
    }
}
