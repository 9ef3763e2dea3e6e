/*
 * Outcome categories that LicenseManager returns, one for each failing step plus Ok.
 */
namespace iTS.PaperCut.PrintAuditing.Service.Infrastructure.Licensing
{
    public enum LicenseStatus
    {
        Ok = 0,
        NotFound = 1,
        Expired = 2,
        Invalid = 3,
        Error = 4,
    }
}
