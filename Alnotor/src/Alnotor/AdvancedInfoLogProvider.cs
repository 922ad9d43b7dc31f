/*
 * Holds the global provider whose CurrentAdditionalInfo Log.Write appends as core info.
 */
namespace Alnotor
{
    public static class AdvancedInfoLogProvider
    {
        public static IAdvancedInfoLogProvider Instance { get; set; }
    }
}
