/*
 * Shape of the license file's JSON: a "License" payload and a "Signature" over it, both Base64
 * strings.
 */
using Newtonsoft.Json;

namespace iTS.PaperCut.PrintAuditing.Service.Infrastructure.Licensing
{
    public class LicenseContainer
    {
        [JsonProperty("License")]
        public string LicenseText { get; set; }

        [JsonProperty("Signature")]
        public string Signature { get; set; }
    }
}
