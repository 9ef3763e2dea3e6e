/*
 * Runs a WQL query against root\cimv2 on the local machine; the caller owns the returned
 * collection and must dispose it.
 */
using System.Management;

namespace iTS.PaperCut.PrintAuditing.Service.Infrastructure.Windows
{
    internal static class WmiInfoService
    {
        public static ManagementObjectCollection ExecuteQuery(string wmiQueryString)
        {
            using var searcher = new ManagementObjectSearcher(@"\\" + Environment.MachineName + "\\root\\cimv2", wmiQueryString);
            return searcher.Get();
        }
    }
}
