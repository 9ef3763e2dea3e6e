/*
 * Checks the license once an hour for as long as the service runs. As soon as a load reports any
 * status other than Ok, it logs the status and its errors and stops the whole application. The
 * first check happens right at startup, before the first wait.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using iTS.PaperCut.PrintAuditing.Service.Infrastructure.Licensing;

namespace iTS.PaperCut.PrintAuditing.Service.Workers
{
    public class LicenseWorker : BackgroundService
    {
        private readonly IHostApplicationLifetime _applicationLifetime;
        private readonly LicenseManager _licenseManager;
        private readonly ILogger<LicenseWorker> _logger;

        public LicenseWorker(IHostApplicationLifetime applicationLifetime, LicenseManager licenseManager, ILogger<LicenseWorker>? logger = default)
        {
            _applicationLifetime = applicationLifetime;
            _licenseManager = licenseManager;
            _logger = logger ?? NullLogger<LicenseWorker>.Instance;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("Starting license worker");

            while (!stoppingToken.IsCancellationRequested)
            {
                var license = _licenseManager.LoadLicense();
                if (license.Status != LicenseStatus.Ok)
                {
                    _logger.LogInformation($"license status [{license.Status}], with errors [{String.Join(',', license.Errors)}] terminating application");
                    // StopApplication asks the host to shut down, and the break ends the loop so
                    // that no further check is scheduled.
                    _applicationLifetime.StopApplication();
                    break;
                }
                else
                {
                    _logger.LogDebug($"license file is OK");
                }

                // Cancellation during the hour-long wait throws out of the delay and ends the
                // method.
                await Task.Delay(TimeSpan.FromHours(1), stoppingToken);
            }
        }
    }
}
