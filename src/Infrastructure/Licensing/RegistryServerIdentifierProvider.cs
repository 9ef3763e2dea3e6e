/*
 * Reads the Windows MachineGuid from HKLM\SOFTWARE\Microsoft\Cryptography to use as this server's
 * identifier. The key is read through both the 32-bit and the 64-bit registry views, because the
 * two views can differ.
 */
using Microsoft.Win32;

namespace iTS.PaperCut.PrintAuditing.Service.Infrastructure.Licensing
{
    public class RegistryServerIdentifierProvider
    {
        public string GetServerId()
        {
            var id1 = string.Empty;
            var id2 = string.Empty;
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                var crypto = key.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", false);
                // If the subkey is missing, crypto is null and the id becomes null. If the value
                // is missing, the default "" is returned instead.
                id1 = crypto?.GetValue("MachineGuid", "").ToString();
            }
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                var crypto = key.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", false);
                id2 = crypto?.GetValue("MachineGuid", "").ToString();
            }

            // The 32-bit view's value wins unless it is null or whitespace. In that case the
            // 64-bit value is returned, even if it is empty too.
            return string.IsNullOrWhiteSpace(id1) ? id2 : id1;
        }
    }
}
