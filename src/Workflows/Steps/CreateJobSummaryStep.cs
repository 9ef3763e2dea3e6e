/*
 * Files a finished job by moving the spool file and the converted file into the configured output
 * folder. It then writes an XML summary beside the converted file. The summary is built from
 * summary_template.txt, whose placeholders are replaced with XML-escaped job fields and the new
 * paths.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using WorkflowCore.Interface;
using WorkflowCore.Models;
using iTS.PaperCut.PrintAuditing.Service.Utils;

namespace iTS.PaperCut.PrintAuditing.Service.Workflows.Steps
{
    public class CreateJobSummaryStep : StepBody
    {
        private readonly CreateJobSummaryStepOptions _options;
        private readonly ILogger<CreateJobSummaryStep> _logger;

        public Domain.PrintJob PrintJob { get; set; }
        public string ConvertedFilePath { get; set; }

        public CreateJobSummaryStep(CreateJobSummaryStepOptions options, ILogger<CreateJobSummaryStep>? logger = default)
        {
            _options = options;
            _logger = logger ?? NullLogger<CreateJobSummaryStep>.Instance;
        }

        public override ExecutionResult Run(IStepExecutionContext context)
        {
            // File.Move without overwrite throws if a file with the same name already exists in
            // the output folder.
            // The moved spool file is recorded in the workflow's data at once, so a retry after a
            // later failure moves it from where it is now.
            PrintJob.SpoolFilePath = FileUtils.MoveFileToFolder(PrintJob.SpoolFilePath, _options.OutputFolderPath);
            // ConvertedFilePath is updated too, so the summary reports where the converted file
            // now lives.
            var outputConvertedPath = FileUtils.MoveFileToFolder(ConvertedFilePath, _options.OutputFolderPath);
            
            ConvertedFilePath = outputConvertedPath;

            // For example, out\00012.pdf gets out\00012.xml.
            var metaFilePath = Path.ChangeExtension(outputConvertedPath, "xml");
            
            _logger.LogDebug($"creating summary file in [{metaFilePath}]");
            
            var fileContent = CreateXmlMetaFileContent();
            File.WriteAllText(metaFilePath, fileContent);

            return ExecutionResult.Next();
        }

        private string CreateXmlMetaFileContent()
        {
            // The template is read from the current directory, which Program sets to the
            // application folder. A missing file throws and fails the step.
            var template = File.ReadAllText("summary_template.txt");
            
            // Values are escaped before they are inserted. Placeholder names are matched
            // literally, and every occurrence is replaced.
            var filledTemplate = template
                .Replace("[converted-file-path]", EscapeXml(ConvertedFilePath))
                .Replace("[job-spool-file-path]", EscapeXml(PrintJob.SpoolFilePath))
                .Replace("[job-owner]", EscapeXml(PrintJob.Owner))
                .Replace("[job-document-name]", EscapeXml(PrintJob.DocumentName))
                .Replace("[job-printer-name]", EscapeXml(PrintJob.PrinterName));

            return filledTemplate;
        }

        private static string EscapeXml(string value)
        {
            // The ampersand is replaced first so that the & in the entities added afterwards is
            // not escaped again. For example, A&B<1> becomes A&amp;B&lt;1&gt;. A null value
            // throws.
            return value.Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("'", "&apos;");
        }
    }

    public class CreateJobSummaryStepOptions
    {
        public string OutputFolderPath { get; set; }
    }
}
