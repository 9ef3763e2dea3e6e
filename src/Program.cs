/*
 * Starts the Windows service. It sets the working directory, compacts the SQLite database, and
 * then runs a host whose workers poll the print spooler and run the audit workflows. Services are
 * wired in CreateHostBuilder, with settings bound from configuration and logging done through
 * Serilog.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using iTS.PaperCut.PrintAuditing.Service;
using iTS.PaperCut.PrintAuditing.Service.Extensions;
using iTS.PaperCut.PrintAuditing.Service.Infrastructure;
using iTS.PaperCut.PrintAuditing.Service.Infrastructure.Licensing;
using iTS.PaperCut.PrintAuditing.Service.Infrastructure.Windows;
using iTS.PaperCut.PrintAuditing.Service.Workers;
using iTS.PaperCut.PrintAuditing.Service.Workflows.Interceptors;
using iTS.PaperCut.PrintAuditing.Service.Workflows.Steps;

// Relative paths used elsewhere, such as database.db, store/spools and summary_template.txt,
// resolve against this folder rather than the directory the service was launched from.
Directory.SetCurrentDirectory(AppContext.BaseDirectory);

Console.WriteLine($"what we have here, a pc with {Environment.ProcessorCount} processors...");

var host = CreateHostBuilder(args).Build();

// Maintenance runs before host.Run, so the workflow store has not yet opened the database; if
// maintenance throws, the host never starts.
using (var scope = host.Services.CreateScope())
{
    var dbMaintenanceService = new DatabaseMaintenanceService(scope.ServiceProvider);
    dbMaintenanceService.PerformMaintenance();
}

host.Run();

internal partial class Program
{
    internal static IHostBuilder CreateHostBuilder(string[] args) =>
        Host.CreateDefaultBuilder(args)
            .UseContentRoot(AppContext.BaseDirectory)
            .ConfigureServices((context, services) =>
            {
                services.AddWorkflow(options =>
                {
                    // One workflow per logical processor may run at once, for example 8 on an
                    // 8-processor machine.
                    options.UseMaxConcurrentWorkflows(Environment.ProcessorCount);
                    // This is the same database.db file that is compacted at startup.
                    options.UseSqlite(@"Data Source=database.db;", true);
                });
                services.AddWorkflowMiddleware<PrintWorkflowSummaryMiddleware>();
                services.AddOptionConfiguration<ConvertSpoolStepOptions>(context.Configuration);
                services.AddOptionConfiguration<CreateJobSummaryStepOptions>(context.Configuration);
                services.AddOptionConfiguration<SpoolerJobOptions>(context.Configuration);
                services.AddTransient<SpoolerJobRepository>();
                services.AddTransient<ConvertSpoolStep>();
                services.AddTransient<CreateJobSummaryStep>();
                services.AddLicensingServices();
                services.AddSingleton<IHostedService, WorkflowServiceWorker>();
                services.AddSingleton<IHostedService, SpoolerPollerWorker>();
            })
            .UseSerilog((hostingContext, services, loggerConfiguration) =>
                loggerConfiguration
                    .ReadFrom.Configuration(hostingContext.Configuration)
            )
            .UseWindowsService();
}
