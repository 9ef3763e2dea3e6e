/*
 * Writes one information line when a workflow has ended, with its id, its status and the print
 * job's id, document name and converted file, then calls the next middleware.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using WorkflowCore.Interface;
using WorkflowCore.Models;

namespace iTS.PaperCut.PrintAuditing.Service.Workflows.Interceptors
{
    /// <summary>
    /// Logs one summary line for each finished workflow.
    /// </summary>
    public class PrintWorkflowSummaryMiddleware : IWorkflowMiddleware
    {
        private readonly ILogger<PrintWorkflowSummaryMiddleware> _logger;

        public WorkflowMiddlewarePhase Phase => WorkflowMiddlewarePhase.PostWorkflow;

        public PrintWorkflowSummaryMiddleware(ILogger<PrintWorkflowSummaryMiddleware>? logger = default)
        {
            // With no logger given, the messages are dropped.
            _logger = logger ?? NullLogger<PrintWorkflowSummaryMiddleware>.Instance;
        }

        public Task HandleAsync(WorkflowInstance workflow, WorkflowDelegate next)
        {
            // Other data types or a missing job give null here, which prints as empty brackets
            // instead of throwing.
            var data = workflow.Data as AuditPrintJobData;
            _logger.LogInformation($"workflow [{workflow.Id}] finished with status [{workflow.Status}], job [{data?.PrintJobInfo?.JobId}], document [{data?.PrintJobInfo?.DocumentName}], converted file [{data?.ConvertedFilePath}]");

            return next();
        }
    }
}
