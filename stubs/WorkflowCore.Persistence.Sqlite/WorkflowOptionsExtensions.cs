// Stand-in for the WorkflowCore.Persistence.Sqlite package, which no registry here serves.
using WorkflowCore.Models;
using WorkflowCore.Persistence.Sqlite;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class WorkflowOptionsExtensions
    {
        /// <summary>
        /// Keeps the workflows in the SQLite database of the connection string; with canCreateDB the
        /// tables are created when the workflow host starts.
        /// </summary>
        public static WorkflowOptions UseSqlite(this WorkflowOptions options, string connectionString, bool canCreateDB)
        {
            options.UsePersistence(_ => new SqlitePersistenceProvider(connectionString, canCreateDB));
            return options;
        }
    }
}
