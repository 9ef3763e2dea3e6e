/*
 * Holds the details of one print job: its numeric id, owner, document name, printer name and the
 * path of its spool file, all set through the constructor.
 */
namespace iTS.PaperCut.PrintAuditing.Service.Domain
{
    public class PrintJob
    {
        public int JobId { get; set; }
        public string Owner { get; set; }
        public string DocumentName { get; set; }
        public string PrinterName { get; set; }

        public string SpoolFilePath { get; set; }
        public PrintJob(int jobId, string owner, string documentName, string printerName, string spoolFilePath)
        {
            JobId = jobId;
            Owner = owner;
            DocumentName = documentName;
            PrinterName = printerName;
            SpoolFilePath = spoolFilePath;
        }
    }
}
