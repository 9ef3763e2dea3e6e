/*
 * Reads and removes Windows print jobs through WMI queries on Win32_PrintJob. GetAllPrintedJobs
 * selects the jobs whose JobStatus equals the configured text and maps each one to a PrintJob
 * using the spool folder path. Delete then removes a single job by its id once that job has been
 * handed on.
 */
using System.Management;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using iTS.PaperCut.PrintAuditing.Service.Domain;

namespace iTS.PaperCut.PrintAuditing.Service.Infrastructure.Windows
{
    public class SpoolerJobRepository
    {
        private readonly SpoolerJobOptions _jobOptions;
        
        private readonly ILogger<SpoolerJobRepository> _logger;

        public SpoolerJobRepository(SpoolerJobOptions jobOptions, ILogger<SpoolerJobRepository>? logger = default)
        {
            _jobOptions = jobOptions;
            _logger = logger ?? NullLogger<SpoolerJobRepository>.Instance;
        }

        public ICollection<PrintJob> GetAllPrintedJobs()
        {
            // Backslashes are doubled and single quotes get a backslash in front, so the
            // configured text stays inside the quoted WQL literal. For example, it's becomes
            // it\'s.
            var statusName = _jobOptions.PrintedStatusName?.Replace("\\", "\\\\").Replace("'", "\\'");
            var query = $"SELECT * FROM Win32_PrintJob WHERE JobStatus = '{statusName}'";

            _logger.LogTrace("Executing WMI query for jobs: {Query}", query);
            using var queryResult = WmiInfoService.ExecuteQuery(query);
            var printJobs = new List<PrintJob>();

            foreach (var wmiObject in queryResult)
            {
                var printJob = WmiPrintJobMapper.MapFrom(wmiObject, @"C:\Windows\System32\spool\PRINTERS");
                printJobs.Add(printJob);
                // Each object is disposed as soon as it is mapped, and the collection itself is
                // disposed by the using declaration.
                wmiObject.Dispose();
            }
            return printJobs;
        }

        public bool Delete(int jobId)
        {
            using var queryResult = WmiInfoService.ExecuteQuery($"SELECT * FROM Win32_PrintJob WHERE JobId = {jobId}");
            // Zero matches or several matches return false without deleting anything.
            if (queryResult.Count != 1)
            {
                return false;
            }
            foreach (ManagementObject job in queryResult)
            {
                job.Delete();
                job.Dispose();
                return true;
            }

            
            return false;
        }
    }
}
