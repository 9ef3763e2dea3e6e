/*
 * Turns WMI print-job objects into PrintJob domain objects. It reads the job id, owner, document
 * and description properties and derives the spool file path from the job id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using iTS.PaperCut.PrintAuditing.Service.Domain;

namespace iTS.PaperCut.PrintAuditing.Service.Infrastructure.Windows
{
    public class WmiPrintJobMapper
    {
        public static PrintJob MapFrom(ManagementBaseObject win32PrintJob, string spoolerDir = @"C:\Windows\System32\spool\PRINTERS")
        {
            // The job id must parse as an int, because it is used both as the id and to build the
            // spool file name.
            if (string.IsNullOrWhiteSpace(win32PrintJob["JobId"].ToString()) || !int.TryParse(win32PrintJob["JobId"].ToString(), out var jobId))
            {
                throw new ArgumentException("cannot obtain job id from management object");
            }

            // The printer name is the description text before its first comma, so "Office1,12"
            // gives "Office1". The spool path pads the id to five digits, so job 42 maps to
            // spooler dir\00042.spl.
            var job = new PrintJob(jobId,
                win32PrintJob["Owner"].ToString(),
                win32PrintJob["Document"].ToString(),
                win32PrintJob["Description"].ToString().Split(',').FirstOrDefault(),
                Path.Combine(spoolerDir, $"{jobId:D5}.spl")
            );

            return job;
        }

        /// <summary>
        /// Maps the jobs lazily with yield. Each object is converted only when the result is
        /// enumerated, so mapping exceptions appear during enumeration, not at this call.
        /// </summary>
        public static IEnumerable<PrintJob> MapFrom(ManagementObjectCollection win32PrintJobs, string spoolerDir = @"C:\Windows\System32\spool\PRINTERS")
        {
            foreach (var win32PrintJob in win32PrintJobs)
            {
                yield return MapFrom(win32PrintJob, spoolerDir);
            }
        }
    }
}
