namespace Alnotor.Connectivity.CloudLite
{
    /// <summary>
    /// Used to keep a file from being overwritten while a returned lock is held.
    /// </summary>
    public interface IFileLockHolder
    {
        /// <summary>
        /// Блокирует перезапись файла на пути file
        /// </summary>
        IFileLocker LockFile(string file);
    }
}
