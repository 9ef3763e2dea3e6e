/*
 * Runs the service's real host, with the licence worker taken out, against a spooler folder of job
 * files, and checks what ends up in the audit, store and spooler folders. Each test queues
 * .shd/.spl pairs, starts the host, waits with WaitFor for an audit file and stops the host before
 * asserting. All tests share the working directory and database.db, so ResetWorkingDirectory
 * clears them before every test. Within one test, a second host sees what the first one stored.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using WorkflowCore.Interface;
using Xunit;
using iTS.PaperCut.PrintAuditing.Service.Domain;
using iTS.PaperCut.PrintAuditing.Service.Infrastructure.Windows;
using iTS.PaperCut.PrintAuditing.Service.Utils;
using iTS.PaperCut.PrintAuditing.Service.Workers;
using iTS.PaperCut.PrintAuditing.Service.Workflows;

// The tests share the working directory, the spooler folder and database.db.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace iTS.PaperCut.PrintAuditing.Service.Tests
{
    public class AuditJobTests
    {
        /// <summary>
        /// This is the same path string the spooler stub reads. Off Windows it is one folder name
        /// relative to the working directory.
        /// </summary>
        internal const string SpoolerFolder = @"C:\Windows\System32\spool\PRINTERS";
        private const string PostScript = "%!PS\n/Helvetica findfont 20 scalefont setfont 72 720 moveto (audit) show showpage\n";

        public AuditJobTests()
        {
            // xUnit builds a new instance for each test, so each test starts from a reset
            // directory.
            ResetWorkingDirectory();
        }

        /// <summary>
        /// The program runs in its output folder; what an earlier test left there is removed.
        /// </summary>
        internal static void ResetWorkingDirectory()
        {
            // From here on, every relative path used below resolves against this folder, the
            // spooler folder included.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            foreach (var folder in new[] { SpoolerFolder, "store", "audit" }.Where(Directory.Exists))
            {
                Directory.Delete(folder, true);
            }
            // Pooled connections would keep writing to the deleted file.
            SqliteConnection.ClearAllPools();
            File.Delete("database.db");
            Directory.CreateDirectory(SpoolerFolder);
        }

        /// <summary>
        /// Job 1 gives 00001.spl holding the PostScript and 00001.shd with lines such as JobId=1
        /// and Description=Office Printer, 1. The tests expect Office Printer as the printer name.
        /// </summary>
        internal static void QueueJob(int jobId, string status, string owner, string document)
        {
            File.WriteAllText(Path.Combine(SpoolerFolder, $"{jobId:D5}.spl"), PostScript);
            File.WriteAllLines(Path.Combine(SpoolerFolder, $"{jobId:D5}.shd"),
                new[] { $"JobId={jobId}", $"Owner={owner}", $"Document={document}", $"Description=Office Printer, {jobId}", $"JobStatus={status}" });
        }

        [Fact]
        public async Task PrintedJobIsConvertedAndSummarisedInTheOutputFolder()
        {
            QueueJob(1, "Printed", "O'Brien & Co", "a<b>.ps");
            QueueJob(2, "Spooling", "someone", "queued.ps");
            var log = new StringWriter();
            Console.SetOut(log);

            using (var host = await StartHostWithoutLicenseWorker())
            {
                // WaitFor returns after about 60 seconds even if the file never appears, and the
                // asserts below then fail.
                await WaitFor(() => File.Exists("audit/00001.xml"));
                await host.StopAsync();
            }

            Assert.StartsWith("%PDF", File.ReadAllText("audit/00001.pdf"));
            Assert.Equal(PostScript, File.ReadAllText("audit/00001.spl"));
            var summary = File.ReadAllText("audit/00001.xml");
            // The apostrophe and the ampersand in the owner must appear as XML entities in the
            // summary.
            Assert.Contains("<Owner>O&apos;Brien &amp; Co</Owner>", summary);
            Assert.Contains("<DocumentName>a&lt;b&gt;.ps</DocumentName>", summary);
            Assert.Contains("<PrinterName>Office Printer</PrinterName>", summary);
            Assert.Contains($"<SpoolFilePath>{Path.GetFullPath("audit/00001.spl")}</SpoolFilePath>", summary);
            // Job 1's files have left the spooler, while job 2, still spooling, is left in place.
            Assert.Equal(new[] { "00002.shd", "00002.spl" }, Directory.GetFiles(SpoolerFolder).Select(Path.GetFileName).Order());
            Assert.Matches(@"workflow \[.+\] finished with status \[Complete\], job \[1\], document \[a<b>\.ps\]", log.ToString());
        }

        [Fact]
        public async Task WorkflowUnfinishedAtStopIsFinishedOnNextStart()
        {
            // The spool file is put where a moved job would be, so the resumed workflow has a file
            // to convert.
            Directory.CreateDirectory("store/spools");
            var spoolFilePath = Path.GetFullPath("store/spools/00003.spl");
            File.WriteAllText(spoolFilePath, PostScript);
            using (var host = await StartHostWithoutLicenseWorker())
            {
                // The workflow host is stopped first, so the workflow is stored but not run.
                var workflowHost = host.Services.GetRequiredService<IWorkflowHost>();
                await workflowHost.StopAsync(CancellationToken.None);
                var data = new AuditPrintJobData { PrintJobInfo = new PrintJob(3, "owner", "resumed.ps", "Office Printer", spoolFilePath) };
                await workflowHost.StartWorkflow("AuditPrintJobWorkflowV1", data);
                await host.StopAsync();
            }
            Assert.False(File.Exists("audit/00003.xml"));

            // The second host reads the same database.db, because nothing resets the directory
            // between the two hosts.
            using (var host = await StartHostWithoutLicenseWorker())
            {
                await WaitFor(() => File.Exists("audit/00003.xml"));
                await host.StopAsync();
            }

            Assert.Contains("<DocumentName>resumed.ps</DocumentName>", File.ReadAllText("audit/00003.xml"));
        }

        [Fact]
        public async Task JobThatCannotBeMovedStaysQueuedAndLaterJobsAreAudited()
        {
            QueueJob(6, "Printed", "owner", "collides.ps");
            Directory.CreateDirectory("store/spools");
            // An existing file with job 6's name in store/spools makes the move of job 6 collide.
            File.WriteAllText("store/spools/00006.spl", "earlier");

            using (var host = await StartHostWithoutLicenseWorker())
            {
                // The three-second wait lets the service try job 6 before job 7 is queued.
                await Task.Delay(TimeSpan.FromSeconds(3));
                QueueJob(7, "Printed", "owner", "later.ps");
                await WaitFor(() => File.Exists("audit/00007.xml"));
                await host.StopAsync();
            }

            Assert.True(File.Exists("audit/00007.xml"));
            Assert.Equal(new[] { "00006.shd", "00006.spl" }, Directory.GetFiles(SpoolerFolder).Select(Path.GetFileName).Order());
            Assert.Equal("earlier", File.ReadAllText("store/spools/00006.spl"));
        }

        [Fact]
        public void ToolWithMoreOutputThanThePipeHoldsIsWaitedFor()
        {
            // seq 100000 writes 588,895 bytes, far more than a 64 KiB pipe buffer, so the runner
            // has to drain the output while it waits or the tool blocks.
            var run = Task.Run(() => Runner.RunProcess("/usr/bin/seq", "100000"));

            // A hang shows up as a failure after 30 seconds, and Result is read only once Wait has
            // succeeded.
            Assert.True(run.Wait(TimeSpan.FromSeconds(30)) && run.Result);
        }

        [Fact]
        public void JobIdThatIsNoNumberIsRejected()
        {
            File.WriteAllLines(Path.Combine(SpoolerFolder, "00004.shd"), new[] { "JobId=four", "JobStatus=Printed" });

            // The non-numeric JobId must make reading the printed jobs throw ArgumentException.
            Assert.Throws<ArgumentException>(() => new SpoolerJobRepository(new SpoolerJobOptions()).GetAllPrintedJobs());
        }

        private static async Task<IHost> StartHostWithoutLicenseWorker()
        {
            // Single fails the test if LicenseWorker is registered other than exactly once.
            var host = Program.CreateHostBuilder(Array.Empty<string>())
                .ConfigureServices(services => services.Remove(services.Single(service => service.ImplementationType == typeof(LicenseWorker))))
                .Build();
            await host.StartAsync();
            return host;
        }

        private static async Task WaitFor(Func<bool> condition)
        {
            // Checks up to 600 times, 100 ms apart, for about 60 seconds, and returns quietly if
            // the condition stays false.
            for (var attempt = 0; attempt < 600 && !condition(); attempt++)
            {
                await Task.Delay(100);
            }
        }
    }
}
