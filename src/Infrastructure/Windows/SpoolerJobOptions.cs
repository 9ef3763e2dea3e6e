/*
 * Holds the spooler status text, "Printed" unless configured, that selects jobs to audit.
 */
namespace iTS.PaperCut.PrintAuditing.Service.Infrastructure.Windows
{
    public class SpoolerJobOptions
    {
        public string PrintedStatusName { get; set; } = "Printed";
    }
}
