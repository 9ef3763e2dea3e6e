/*
 * Immutable outcome of a license check: a status, the parsed license if one is available, and a
 * list of error messages that is never null.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace iTS.PaperCut.PrintAuditing.Service.Infrastructure.Licensing
{
    public class LicenseResult
    {
        public LicenseStatus Status { get; }
        public LicenseInformation License { get; }
        public IEnumerable<string> Errors { get; }

        public LicenseResult(LicenseStatus status, LicenseInformation license, string[] errors = null)
        {
            Status = status;
            License = license;
            // A call with no errors, as in the Ok case, leaves Errors as an empty array rather
            // than null.
            Errors = errors ?? Array.Empty<string>();
        }

        /// <summary>
        /// Wraps a single message into a one-element array, so "expired" becomes Errors =
        /// ["expired"].
        /// </summary>
        public LicenseResult(LicenseStatus status, LicenseInformation license, string error)
            : this(status, license, new[] { error })
        { }
    }
}
