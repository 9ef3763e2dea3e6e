// Stand-in for System.Management's WMI access to the Windows print spooler, which this machine lacks.
// The queue is kept as files in the spooler folder (off Windows, a folder of that very name inside the
// working directory): one NNNNN.shd file a job, with Name=Value lines of Win32_PrintJob properties,
// beside its NNNNN.spl spool file.
using System.Text.RegularExpressions;

namespace System.Management
{
    // The files hold no handles, so Dispose has nothing to release here.
    public class ManagementObjectSearcher : IDisposable
    {
        private const string SpoolerFolder = @"C:\Windows\System32\spool\PRINTERS";
        // SELECT * FROM Win32_PrintJob WHERE <property> = <number or quoted string with \\ and \' escapes>
        private static readonly Regex QueryPattern = new Regex(@"^SELECT \* FROM Win32_PrintJob WHERE (\w+) = (?:(\d+)|'((?:[^'\\]|\\.)*)')$");

        private readonly string _query;

        public ManagementObjectSearcher(string scope, string query)
        {
            _query = query;
        }

        public ManagementObjectCollection Get()
        {
            var match = QueryPattern.Match(_query);
            if (!match.Success)
            {
                throw new NotSupportedException($"unsupported query [{_query}]");
            }
            var value = match.Groups[2].Success ? match.Groups[2].Value : Regex.Replace(match.Groups[3].Value, @"\\(.)", "$1");

            Directory.CreateDirectory(SpoolerFolder);
            var jobs = Directory.GetFiles(SpoolerFolder, "*.shd")
                .Select(path => new ManagementObject(path))
                .Where(job => Equals(job[match.Groups[1].Value], value));
            return new ManagementObjectCollection(jobs.ToList<ManagementBaseObject>());
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable
    {
        private readonly List<ManagementBaseObject> _objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            _objects = objects;
        }

        public int Count => _objects.Count;

        public IEnumerator<ManagementBaseObject> GetEnumerator() => _objects.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class ManagementBaseObject : IDisposable
    {
        private readonly Dictionary<string, string> _properties;

        internal ManagementBaseObject(Dictionary<string, string> properties)
        {
            _properties = properties;
        }

        public object? this[string propertyName] => _properties.GetValueOrDefault(propertyName);

        public void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private readonly string _jobFilePath;

        internal ManagementObject(string jobFilePath)
            : base(File.ReadAllLines(jobFilePath)
                .Select(line => line.Split('=', 2))
                .Where(parts => parts.Length == 2)
                .ToDictionary(parts => parts[0], parts => parts[1]))
        {
            _jobFilePath = jobFilePath;
        }

        public void Delete()
        {
            File.Delete(_jobFilePath);
        }
    }
}
