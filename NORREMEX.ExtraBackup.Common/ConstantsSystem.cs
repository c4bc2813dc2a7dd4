/*
 * Holds three public string constants, fixed text values with no logic of their own.
 */
namespace NORREMEX.ExtraBackup.Common
{
    /// <summary>
    /// Constants
    /// </summary>
    public class ConstantsSystem
    {
        public const string MUTEX_INTERFACE = "NORREMEX ExtraBackup Interface";
        public const string MUTEX_SERVICE = "NORREMEX ExtraBackup";
        /// <summary>
        /// Its value is identical to its own name.
        /// </summary>
        public const string DONT_LOG_EXCEPTION = "DONT_LOG_EXCEPTION";
    }
}
