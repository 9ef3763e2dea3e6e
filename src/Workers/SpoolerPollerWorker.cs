/*
 * Every two seconds, pulls the spooler jobs in the printed state and handles them one after
 * another. For each job it moves the spool file into store/spools, starts an
 * AuditPrintJobWorkflowV1 instance and then removes the job from the spooler. A failure on one job
 * is logged without stopping the other jobs or the loop.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using WorkflowCore.Interface;
using iTS.PaperCut.PrintAuditing.Service.Infrastructure.Windows;
using iTS.PaperCut.PrintAuditing.Service.Utils;
using iTS.PaperCut.PrintAuditing.Service.Workflows;

namespace iTS.PaperCut.PrintAuditing.Service.Workers
{
    public class SpoolerPollerWorker : BackgroundService
    {
        private readonly IWorkflowHost _wfHost;
        private readonly ILogger<SpoolerPollerWorker> _logger;
        private readonly SpoolerJobRepository _spoolRepo;

        public SpoolerPollerWorker(IWorkflowHost wfHost, SpoolerJobRepository spoolRepo, ILogger<SpoolerPollerWorker>? logger = default)
        {
            _wfHost = wfHost;
            _spoolRepo = spoolRepo;
            _logger = logger ?? NullLogger<SpoolerPollerWorker>.Instance;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        { 
            while (!stoppingToken.IsCancellationRequested)
            {
                var jobs = _spoolRepo.GetAllPrintedJobs();

                foreach (var job in jobs)
                {
                    // The original path is kept for the catch block, because job.SpoolFilePath is
                    // overwritten with the moved location next.
                    var spoolFilePath = job.SpoolFilePath;
                    string? wfId = null;
                    try
                    {
                        job.SpoolFilePath = FileUtils.MoveFileToFolder(job.SpoolFilePath, "store/spools");
                        // The workflow name must equal the Id of AuditPrintJobWorkflowV1. The job
                        // object, carrying its updated spool path, becomes the workflow data.
                        wfId = await _wfHost.StartWorkflow("AuditPrintJobWorkflowV1", new AuditPrintJobData() { PrintJobInfo = job });
                         _logger.LogDebug($"Started workflow with ID [{wfId}] for job [{job.JobId}]");

                        // Runs only once StartWorkflow has returned an id, after which the file
                        // belongs to the workflow.
                        _spoolRepo.Delete(job.JobId);
                    }
                    catch (Exception ex)
                    {
                        // The job stays in the spooler for the next poll, so a spool file that no
                        // workflow took goes back beside it.
                        _logger.LogError(ex, $"auditing job [{job.JobId}] failed");
                        if (wfId == null && job.SpoolFilePath != spoolFilePath)
                        {
                            File.Move(job.SpoolFilePath, spoolFilePath);
                        }
                    }
                }
                // A stop request cancels this wait by throwing, which ends the loop.
                await Task.Delay(TimeSpan.FromSeconds(2), stoppingToken);
            }
        }
    }
}
