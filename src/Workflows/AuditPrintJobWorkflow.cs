/*
 * Defines the audit workflow and the data it carries. An instance logs its start and converts the
 * job's spool file through ConvertSpoolStep, storing the converted path in the data. It then hands
 * the job and the converted path to CreateJobSummaryStep, which files everything into the output
 * folder.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using WorkflowCore.Interface;
using iTS.PaperCut.PrintAuditing.Service.Workflows.Steps;

namespace iTS.PaperCut.PrintAuditing.Service.Workflows
{
    public class AuditPrintJobData
    {        
        public string ConvertedFilePath { get; set; }
        public Domain.PrintJob PrintJobInfo { get; set; }
    }

    public class AuditPrintJobWorkflowV1 : IWorkflow<AuditPrintJobData>
    {
        private readonly ILogger<AuditPrintJobWorkflowV1> _logger;
        /// <summary>
        /// Must match the name the spooler poller passes to StartWorkflow.
        /// </summary>
        public string Id { get; } = "AuditPrintJobWorkflowV1";
        public int Version { get; } = 1;

        public AuditPrintJobWorkflowV1(ILogger<AuditPrintJobWorkflowV1>? logger = default)
        {
            _logger = logger ?? NullLogger<AuditPrintJobWorkflowV1>.Instance;
        }

        public void Build(IWorkflowBuilder<AuditPrintJobData> builder)
        {
            // Input copies a data value into the step before the step runs. Output copies the
            // step's OutputFilePath back into the data after it runs, and the next step's input
            // reads it from there.
            builder
                .StartWith(context =>
                {
                    _logger.LogInformation("starting flow [" + context.Workflow.Id + "]");
                })
                .Name("Init")
                .Then<ConvertSpoolStep>()
                .Input(step => step.SpoolFilePath,data => data.PrintJobInfo.SpoolFilePath)
                .Output(data => data.ConvertedFilePath, step => step.OutputFilePath)
                .Name("ConvertSpoolStep")
                .Then<CreateJobSummaryStep>()
                .Input(step => step.PrintJob,data => data.PrintJobInfo)
                .Input(step => step.ConvertedFilePath,data => data.ConvertedFilePath)
                .Name("CreateJobSummaryStep");
        }
    }
}
