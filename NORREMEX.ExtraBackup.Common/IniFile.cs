/*
 * Reads and writes INI-style key values in the file at path through the Windows profile-string
 * API. Each call opens the file again, so no state is kept between calls.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace NORREMEX.ExtraBackup.Common
{
    public class IniFile
    {
        public string path;

        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// INIFile Constructor.
        /// </summary>
        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        public void IniWriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, path);
        }

        public string IniReadValue(string Section, string Key, string Default)
        {
            StringBuilder temp = new StringBuilder(512);
            int i = GetPrivateProfileString(Section, Key, "", temp, temp.Capacity, path);
            // The API gets an empty default, and an empty result is replaced by Default. So a key
            // that exists but has an empty value also returns Default. Values longer than the
            // 512-character buffer come back cut short.
            return temp.Length > 0 ? temp.ToString() : Default;
        }

    }
}
