/*
 * Runs an external program to completion and reports success as an exit code of zero. The output
 * and error streams are redirected and read asynchronously. The process runs in the folder that
 * holds the program file.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace iTS.PaperCut.PrintAuditing.Service.Utils
{
    public class Runner
    {
        /// <summary>
        /// Blocks the calling thread until the process exits. The value returned by Start is only
        /// logged, and a failure to start surfaces as an exception from Start.
        /// </summary>
        public static bool RunProcess(string file, string args, bool elevated = false, ILogger? logger = null)
        {
            var usedLogger = logger ?? NullLogger.Instance;

            usedLogger.LogDebug($"creating process [{file}] with arguments [{args}]");
            using var process = CreateProcess(file, args, elevated);

            usedLogger.LogDebug("starting");
            var started = process.Start();
            // The redirected streams are drained, so a tool that writes more than a pipe holds
            // does not block on its output.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            usedLogger.LogDebug($"started [{started}], waiting for finish");
            process.WaitForExit();
            usedLogger.LogDebug("exited");

            // Exit code 0 gives true and any other code gives false.
            return process.ExitCode == 0;
        }

        private static Process CreateProcess(string file, string args, bool elevated)
        {
            return new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    Arguments = args,
                    FileName = file,
                    ErrorDialog = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    WorkingDirectory = Path.GetDirectoryName(file),
                    
                }
            };
        }
    }
}
