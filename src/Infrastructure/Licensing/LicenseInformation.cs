/*
 * License terms taken from the signed license payload; LicenseManager compares ServerIdentifier
 * with this machine's id and SupportExpiry with the current local time.
 */
using System;

namespace iTS.PaperCut.PrintAuditing.Service.Infrastructure.Licensing
{
    public class LicenseInformation
    {
        public DateTime IssuedDate { get; set; }
        public DateTime SupportExpiry { get; set; }
        public string CustomerName { get; set; }
        public Guid LicenseId { get; set; }
        public string ServerIdentifier { get; set; }
        public string[] Features { get; set; }
    }
}
