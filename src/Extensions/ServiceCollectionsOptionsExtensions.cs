/*
 * Binds an options class to the configuration section named after that class and registers the
 * class itself. Consumers can then take the plain class instead of an options wrapper.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace iTS.PaperCut.PrintAuditing.Service.Extensions
{
    public static class ServiceCollectionsOptionsExtensions
    {

        public static IServiceCollection AddOptionConfiguration<T>(this IServiceCollection services, IConfiguration configuration)
           where T : class
        {
            var typeName = typeof(T).Name;

            // The section key is the type's simple name without its namespace, so a class Foo
            // binds to the "Foo" section.
            var optionsSection = configuration.GetSection(typeName);

            services.Configure<T>(optionsSection);

            // The registration is transient and reads IOptionsMonitor.CurrentValue, so each
            // resolution gets the monitor's current value rather than a copy taken at startup.
            services.AddTransient(provider => provider.GetRequiredService<IOptionsMonitor<T>>()
                                                      .CurrentValue);

            return services;
        }
    }
}
