using System;

namespace Alnotor.Connectivity.CloudLite
{
    /// <summary>
    /// Блокировка перезаписи файла, полученная от IFileLockHolder.LockFile; держится до Dispose.
    /// </summary>
    public interface IFileLocker : IDisposable
    {
    }
}
