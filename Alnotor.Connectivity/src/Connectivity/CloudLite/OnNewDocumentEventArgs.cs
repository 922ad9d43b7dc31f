using System;

namespace Alnotor.Connectivity.CloudLite
{
    /// <summary>
    /// Данные события о новом документе.
    /// </summary>
    public class OnNewDocumentEventArgs : EventArgs
    {
    }
}
