/*
 * Status codes for a file operation: success, error or still sending.
 */
namespace Alnotor.Connectivity.CloudLite.Models
{
    public enum FileOperationStatusType { Success=0, Error=1, Sending=2}
}
