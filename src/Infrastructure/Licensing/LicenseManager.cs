/*
 * Runs the licensing checks in order and turns every outcome into a LicenseResult instead of
 * throwing. It loads the container, decodes the Base64 payload and checks the RSA signature
 * against the embedded public key. It then parses the payload, compares its server id with the
 * registry machine id and compares the expiry date with now. The first check that fails decides
 * the status.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace iTS.PaperCut.PrintAuditing.Service.Infrastructure.Licensing
{
    public class LicenseManager
    {
        private readonly LicenseFileLoader _loader = new LicenseFileLoader();
        private RegistryServerIdentifierProvider _serverIdProvider = new RegistryServerIdentifierProvider();
        public LicenseResult LoadLicense()
        {
            LicenseContainer container;
            try
            {
                container = _loader.LoadLicense();
            }
            catch (Exception ex)
            {
                // Any loading failure, including a missing file or malformed JSON, is reported as
                // NotFound with the exception message.
                return new LicenseResult(LicenseStatus.NotFound, null, ex.Message);
            }

            var publicKey = PaResources.LicensePublicKey;

            var verifier = new RsaLicenseVerifier(publicKey);

            // The signature is checked over the decoded UTF-8 text, so the payload must be
            // verified before it is deserialized.
            var licenseTekst = Encoding.UTF8.GetString(Convert.FromBase64String(container.LicenseText));
            var isValid = verifier.VerifyLicense(licenseTekst, container.Signature);

            if (!isValid)
            {
                return new LicenseResult(LicenseStatus.Invalid, null, "Invalid signature of a license file");
            }
            try
            {
                var information = JsonConvert.DeserializeObject<LicenseInformation>(licenseTekst);
                var serverId = _serverIdProvider.GetServerId();
                // The comparison ignores case, so a server id of "ABC" matches "abc". A failure
                // inside this try block, such as unparsable JSON, becomes the Error status.
                if (!serverId.Equals(information.ServerIdentifier, StringComparison.InvariantCultureIgnoreCase))
                {
                    return new LicenseResult(LicenseStatus.Invalid, null, $"License is invalid - license for server [{information.ServerIdentifier}] while this server's id [{serverId}]");
                }
                //expiration date
                if (information.SupportExpiry <= DateTime.Now)
                {
                    // Unlike Invalid and Error, an Expired result still carries the parsed license
                    // so callers can inspect it. An expiry equal to the current time already
                    // counts as expired.
                    return new LicenseResult(LicenseStatus.Expired, information, $"license expired [{information.SupportExpiry}]");
                }
                return new LicenseResult(LicenseStatus.Ok, information);
            }
            catch (Exception ex)
            {
                // Catches parse failures and any other exception thrown after the signature check,
                // such as a failed registry read.
                return new LicenseResult(LicenseStatus.Error, null, ex.Message);
            }
        }
    }
}
