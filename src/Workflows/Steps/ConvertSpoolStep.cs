/*
 * Converts a spool file into another format by running an external program set in the options. It
 * then passes the expected output path on to the next step.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using WorkflowCore.Interface;
using WorkflowCore.Models;
using iTS.PaperCut.PrintAuditing.Service.Utils;

namespace iTS.PaperCut.PrintAuditing.Service.Workflows.Steps
{
    public class ConvertSpoolStep : StepBody
    {
        private readonly ConvertSpoolStepOptions _options;
        private readonly ILogger<ConvertSpoolStep> _logger;

        public string SpoolFilePath { get; set; }
        public string OutputFilePath { get; set; }

        public ConvertSpoolStep(ConvertSpoolStepOptions options, ILogger<ConvertSpoolStep>? logger = default)
        {
            _options = options;
            _logger = logger ?? NullLogger<ConvertSpoolStep>.Instance;
        }

        public override ExecutionResult Run(IStepExecutionContext context)
        {
            // The output sits beside the spool file with only the extension changed. For example,
            // store/spools/00012.SPL with pdf gives store/spools/00012.pdf.
            OutputFilePath = Path.ChangeExtension(SpoolFilePath, _options.ConversionOutputFileExtension);
            
            // Every [input] and [output] placeholder in the configured argument string is replaced
            // with those paths, for example in "-i [input] -o [output]".
            var args = _options.ConversionProgramArgs
                .Replace("[input]", SpoolFilePath)
                .Replace("[output]", OutputFilePath);
            
            Runner.RunProcess(_options.ConversionProgramPath, args, logger: _logger);

            return ExecutionResult.Next();
        }
    }

    public class ConvertSpoolStepOptions
    {
        public string ConversionProgramPath { get; set; }
        public string ConversionProgramArgs { get; set; }
        public string ConversionOutputFileExtension { get; set; }
    }
}
