/*
 * Compacts the SQLite file database.db by running VACUUM once over a short-lived connection,
 * logging each stage and rethrowing any failure after logging it. Program calls it before the host
 * runs, so it works on the same file the workflow store uses before the workflow host has started.
 */
using System;
using System.Data;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace iTS.PaperCut.PrintAuditing.Service.Infrastructure
{
    public class DatabaseMaintenanceService
    {
        private readonly ILogger<DatabaseMaintenanceService> _logger;

        public DatabaseMaintenanceService(IServiceProvider services)
        {
            // Only the logger is taken from the provider, and GetRequiredService throws if none is
            // registered.
            _logger = services.GetRequiredService<ILogger<DatabaseMaintenanceService>>();
        }

        public void PerformMaintenance()
        {
            _logger.LogInformation("starting maintenance routine");
            try
            {
                _logger.LogDebug("creating connection");
                // The relative path resolves against the current directory, which Program sets to
                // the application folder.
                using (var connection = new SqliteConnection("Data Source=database.db;"))
                {
                    connection.Open();
                    var command = connection.CreateCommand();
                    command.CommandType = CommandType.Text;
                    command.CommandText = "VACUUM;";

                    _logger.LogDebug("running routine");
                    var rowsAffected = command.ExecuteNonQuery();

                    _logger.LogDebug($"closing connection (result: [{rowsAffected}])");
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to run maintenance routine");
                throw;
            }
        }
    }
}
