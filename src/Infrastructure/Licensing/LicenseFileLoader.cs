/*
 * Finds a license file by name pattern and deserializes its JSON into a LicenseContainer.
 * LicenseManager calls LoadLicense and reports any exception from it as NotFound.
 */
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace iTS.PaperCut.PrintAuditing.Service.Infrastructure.Licensing
{
    internal sealed class LicenseFileLoader
    {
        private readonly string _fileNamePattern;

        public LicenseFileLoader(string fileNamePattern = "*.license")
        {
            _fileNamePattern = fileNamePattern;
        }

        public LicenseContainer LoadLicense()
        {
            // Directory.GetCurrentDirectory is the process working directory, which need not be
            // the folder that holds the executable.
            var licenseDir = new DirectoryInfo(Directory.GetCurrentDirectory()); //getting directory where license file exists

            // Only the top directory is searched, and only the first match is used when several
            // files fit the pattern.
            var file = licenseDir.GetFiles(_fileNamePattern, SearchOption.TopDirectoryOnly)
                .FirstOrDefault();
            if (file == null)
            {
                throw new FileNotFoundException($"no license file [{_fileNamePattern}] in directory [{licenseDir.FullName}]");

            }
            var text = LoadText(file.FullName);
            return JsonConvert.DeserializeObject<LicenseContainer>(text);


        }

        private string LoadText(string fileName)
        {
            // UTF-8 is assumed, but byte-order-mark detection is on; disposing the reader also
            // closes the underlying FileStream.
            using (var reader = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read), Encoding.UTF8, true))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
