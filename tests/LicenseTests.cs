/*
 * Checks licensing in three ways. Without a licence file, the full host stops itself before any
 * queued job is taken. A licence whose signature does not verify reads as invalid. The RSA
 * verifier accepts only the exact text that was signed. Each test starts from the same reset
 * directory as the audit tests.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using iTS.PaperCut.PrintAuditing.Service.Infrastructure.Licensing;

namespace iTS.PaperCut.PrintAuditing.Service.Tests
{
    public class LicenseTests
    {
        public LicenseTests()
        {
            AuditJobTests.ResetWorkingDirectory();
        }

        [Fact]
        public async Task WithoutLicenseFileTheHostStopsBeforeAnyJobIsTaken()
        {
            AuditJobTests.QueueJob(1, "Printed", "owner", "unlicensed.ps");

            Assert.Equal(LicenseStatus.NotFound, new LicenseManager().LoadLicense().Status);
            using (var host = Program.CreateHostBuilder(Array.Empty<string>()).Build())
            {
                await host.StartAsync();
                await Task.Delay(TimeSpan.FromSeconds(3));
                // Three seconds after start, the application is already stopping, although no test
                // code asked for it.
                Assert.True(host.Services.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping.IsCancellationRequested);
                await host.StopAsync();
            }

            Assert.True(File.Exists(Path.Combine(AuditJobTests.SpoolerFolder, "00001.shd")));
            // The job's .shd file is still queued and no store folder was made, so no job was
            // taken.
            Assert.False(Directory.Exists("store"));
        }

        [Fact]
        public void LicenseFileWithWrongSignatureIsInvalid()
        {
            var licenseText = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"CustomerName\":\"test\"}"));
            File.WriteAllText("test.license", $"{{\"License\":\"{licenseText}\",\"Signature\":\"{Convert.ToBase64String(new byte[128])}\"}}");
            try
            {
                Assert.Equal(LicenseStatus.Invalid, new LicenseManager().LoadLicense().Status);
            }
            finally
            {
                // The file is removed even on failure, so the NotFound check in the other test
                // still holds.
                File.Delete("test.license");
            }
        }

        [Fact]
        public void VerifierAcceptsOnlyTheSignedText()
        {
            using var rsa = RSA.Create(2048);
            var signature = Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes("licence text"), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
            // Only the public key is exported for the verifier.
            var verifier = new RsaLicenseVerifier(rsa.ToXmlString(false));

            Assert.True(verifier.VerifyLicense("licence text", signature));
            Assert.False(verifier.VerifyLicense("licence text.", signature));
            // Blank text or an empty signature throws instead of returning false.
            Assert.Throws<ArgumentException>(() => verifier.VerifyLicense(" ", signature));
            Assert.Throws<ArgumentException>(() => verifier.VerifyLicense("licence text", ""));
        }
    }
}
