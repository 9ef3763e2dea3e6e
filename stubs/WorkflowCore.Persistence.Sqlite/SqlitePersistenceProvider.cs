// Stand-in for the WorkflowCore.Persistence.Sqlite package, which no registry here serves: it keeps
// workflow instances and execution errors in SQLite. Events, subscriptions and scheduled commands are
// never stored, since this service uses none of them.
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using WorkflowCore.Interface;
using WorkflowCore.Models;

namespace WorkflowCore.Persistence.Sqlite
{
    public class SqlitePersistenceProvider : IPersistenceProvider
    {
        // The instance is stored as JSON with its execution pointers; type names are kept where a
        // value is typed as object, such as the workflow's data.
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        private readonly string _connectionString;
        private readonly bool _canCreateDb;

        public SqlitePersistenceProvider(string connectionString, bool canCreateDb)
        {
            _connectionString = connectionString;
            _canCreateDb = canCreateDb;
        }

        public bool SupportsScheduledCommands => false;

        public void EnsureStoreExists()
        {
            if (_canCreateDb)
            {
                Execute("CREATE TABLE IF NOT EXISTS Workflow (Id TEXT PRIMARY KEY, Status INTEGER NOT NULL, NextExecution INTEGER, Instance TEXT NOT NULL);" +
                    "CREATE TABLE IF NOT EXISTS ExecutionError (WorkflowId TEXT NOT NULL, ExecutionPointerId TEXT, ErrorTime TEXT NOT NULL, Message TEXT);",
                    CancellationToken.None).GetAwaiter().GetResult();
            }
        }

        public async Task<string> CreateNewWorkflow(WorkflowInstance workflow, CancellationToken cancellationToken = default)
        {
            workflow.Id = Guid.NewGuid().ToString();
            await PersistWorkflow(workflow, cancellationToken);
            return workflow.Id;
        }

        public Task PersistWorkflow(WorkflowInstance workflow, CancellationToken cancellationToken = default)
        {
            return Execute("INSERT OR REPLACE INTO Workflow (Id, Status, NextExecution, Instance) VALUES ($id, $status, $next, $instance);", cancellationToken,
                ("$id", workflow.Id), ("$status", (int)workflow.Status), ("$next", workflow.NextExecution),
                ("$instance", JsonConvert.SerializeObject(workflow, SerializerSettings)));
        }

        public Task PersistWorkflow(WorkflowInstance workflow, List<EventSubscription> subscriptions, CancellationToken cancellationToken = default)
        {
            // A non-empty subscription list throws in this stub, whereas the package's provider
            // stores the subscriptions with the workflow.
            if (subscriptions?.Count > 0)
            {
                throw new NotSupportedException("event subscriptions are not stored");
            }
            return PersistWorkflow(workflow, cancellationToken);
        }

        public async Task<IEnumerable<string>> GetRunnableInstances(DateTime asAt, CancellationToken cancellationToken = default)
        {
            return await Execute("SELECT Id FROM Workflow WHERE Status = $status AND NextExecution <= $asAt;", cancellationToken,
                ("$status", (int)WorkflowStatus.Runnable), ("$asAt", asAt.ToUniversalTime().Ticks));
        }

        public async Task<WorkflowInstance> GetWorkflowInstance(string id, CancellationToken cancellationToken = default)
        {
            var instances = await Execute("SELECT Instance FROM Workflow WHERE Id = $id;", cancellationToken, ("$id", id));
            return JsonConvert.DeserializeObject<WorkflowInstance>(instances.Single(), SerializerSettings);
        }

        public async Task<IEnumerable<WorkflowInstance>> GetWorkflowInstances(IEnumerable<string> ids, CancellationToken cancellationToken = default)
        {
            return await Task.WhenAll(ids.Select(id => GetWorkflowInstance(id, cancellationToken)));
        }

        public Task<IEnumerable<WorkflowInstance>> GetWorkflowInstances(WorkflowStatus? status, string type, DateTime? createdFrom, DateTime? createdTo, int skip, int take)
        {
            // The filtered, paged query throws in this stub, whereas the package's provider
            // answers it from its workflow table.
            throw new NotSupportedException();
        }

        public async Task PersistErrors(IEnumerable<ExecutionError> errors, CancellationToken cancellationToken = default)
        {
            foreach (var error in errors)
            {
                await Execute("INSERT INTO ExecutionError (WorkflowId, ExecutionPointerId, ErrorTime, Message) VALUES ($workflowId, $pointerId, $time, $message);", cancellationToken,
                    ("$workflowId", error.WorkflowId), ("$pointerId", error.ExecutionPointerId), ("$time", error.ErrorTime), ("$message", error.Message));
            }
        }

        // Nothing creates events, so there are never runnable ones.
        public Task<IEnumerable<string>> GetRunnableEvents(DateTime asAt, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(Enumerable.Empty<string>());
        }

        public Task<string> CreateEvent(Event newEvent, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task<Event> GetEvent(string id, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task<IEnumerable<string>> GetEvents(string eventName, string eventKey, DateTime asOf, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task MarkEventProcessed(string id, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task MarkEventUnprocessed(string id, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task<string> CreateEventSubscription(EventSubscription subscription, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task<IEnumerable<EventSubscription>> GetSubscriptions(string eventName, string eventKey, DateTime asOf, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task TerminateSubscription(string eventSubscriptionId, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task<EventSubscription> GetSubscription(string eventSubscriptionId, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task<EventSubscription> GetFirstOpenSubscription(string eventName, string eventKey, DateTime asOf, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task<bool> SetSubscriptionToken(string eventSubscriptionId, string token, string workerId, DateTime expiry, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task ClearSubscriptionToken(string eventSubscriptionId, string token, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task ScheduleCommand(ScheduledCommand command) => throw new NotSupportedException();

        public Task ProcessCommands(DateTimeOffset asOf, Func<ScheduledCommand, Task> action, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        /// <summary>
        /// Runs the statements with the given parameters and returns the first column of the rows
        /// they give.
        /// </summary>
        private async Task<List<string>> Execute(string sql, CancellationToken cancellationToken, params (string Name, object? Value)[] parameters)
        {
            using var connection = new SqliteConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var (name, value) in parameters)
            {
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            }

            var values = new List<string>();
            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            while (await reader.ReadAsync(cancellationToken))
            {
                values.Add(reader.GetString(0));
            }
            return values;
        }
    }
}
