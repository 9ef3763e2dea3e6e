using System;
using System.Security.Cryptography;
using System.Text;

namespace iTS.PaperCut.PrintAuditing.Service.Infrastructure.Licensing
{
    public class RsaLicenseVerifier
    {
        private readonly string _publicKey;

        public RsaLicenseVerifier(string publicKey)
        {
            _publicKey = publicKey;
        }

        /// <summary>
        /// Blank text or signature throws ArgumentException rather than returning false.
        /// </summary>
        public bool VerifyLicense(string licenseText, string licenseSignature)
        {
            if (string.IsNullOrWhiteSpace(licenseText))
            {
                throw new ArgumentException("license cannot be empty", nameof(licenseText));
            }
            if (string.IsNullOrWhiteSpace(licenseSignature))
            {
                throw new ArgumentException("license signature cannot be empty", nameof(licenseSignature));
            }

            // The public key is expected as RSA XML key format.
            var rsa = new RSACryptoServiceProvider();

            //Import key
            rsa.FromXmlString(_publicKey);

            //Create a new instance of RSAPKCS1SignatureDeformatter and pass it your RSACryptoServiceProvider
            //At this time we also pass it the Hash Identifier 'SHA1' and then use the VerifySignature
            //to verify the signature with the plain hash.

            var rsaDeformatter = new RSAPKCS1SignatureDeformatter(rsa);
            // The hash algorithm set here must match the one hashed below and the one used to
            // sign, or every signature fails.
            rsaDeformatter.SetHashAlgorithm("SHA1");

            var sha1 = new SHA1Managed();
            return rsaDeformatter.VerifySignature(
                sha1.ComputeHash(Encoding.UTF8.GetBytes(licenseText)),
                Convert.FromBase64String(licenseSignature));

        }
    }
}
