/*
 * Registers LicenseManager as a transient service and LicenseWorker as a singleton hosted service,
 * so the host starts the worker.
 */
using iTS.PaperCut.PrintAuditing.Service.Workers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace iTS.PaperCut.PrintAuditing.Service.Infrastructure.Licensing
{
    public static class LicensingServicesExtensions
    {
        public static IServiceCollection AddLicensingServices(this IServiceCollection services)
        {

            services.AddTransient<LicenseManager>();

            services.AddSingleton<IHostedService, LicenseWorker>();

            return services;
        }
    }
}
