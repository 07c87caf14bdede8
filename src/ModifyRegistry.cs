using Microsoft.Win32;

namespace Utility.ModifyRegistry
{
    /// <summary>
    /// The program's settings under HKEY_CURRENT_USER\Software\PelrebexDownloader. Other processes
    /// read and write the same key to start a download and follow its outcome.
    /// </summary>
    public class ModifyRegistry
    {
        private const string SubKey = @"Software\PelrebexDownloader";

        // Returns the value, or null where the key or the value is missing.
        public string Read(string keyName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SubKey))
            {
                return key?.GetValue(keyName) as string;
            }
        }

        // Creates the key where needed and sets the value.
        public void Write(string keyName, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SubKey))
            {
                key.SetValue(keyName, value);
            }
        }
    }
}
