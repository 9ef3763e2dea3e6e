/*
 * Registers the audit workflow definition with the WorkflowCore host and then starts that host,
 * which runs the workflows the spooler poller queues.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using WorkflowCore.Interface;
using iTS.PaperCut.PrintAuditing.Service.Workflows;

namespace iTS.PaperCut.PrintAuditing.Service.Workers
{
    public class WorkflowServiceWorker : BackgroundService
    {
        private readonly IWorkflowHost _wfHost;
        private readonly ILogger<WorkflowServiceWorker> _logger;

        public WorkflowServiceWorker(IWorkflowHost wfHost, ILogger<WorkflowServiceWorker>? logger = default)
        {
            _wfHost = wfHost;
            _logger = logger ?? NullLogger<WorkflowServiceWorker>.Instance;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("registering workflows into host");
            // Registration must happen before StartWorkflow is called with this workflow's Id. It
            // runs synchronously before the first await, so it is finished by the time this
            // worker's start returns. Program registers this worker ahead of the poller.
            _wfHost.RegisterWorkflow<AuditPrintJobWorkflowV1,AuditPrintJobData>();

            _logger.LogInformation("starting workflow host");
            await _wfHost.StartAsync(stoppingToken);
        }
    }
}
