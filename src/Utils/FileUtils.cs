/*
 * Copies or moves a file into a folder, creating the folder first if it does not exist. The file
 * name is kept and the new full path is returned.
 */
namespace iTS.PaperCut.PrintAuditing.Service.Utils
{
    public class FileUtils
    {
        public static string CopyFileToFolder(string filePath, string directoryName)
        {
            var directory = new DirectoryInfo(directoryName);
            if (!directory.Exists)
            {
                directory.Create();
            }

            // For example, C:\spool\00012.SPL into store/spools gives <current
            // directory>\store\spools\00012.SPL. File.Copy without overwrite throws when that name
            // already exists in the folder.
            string newFileName = Path.Combine(directory.FullName,Path.GetFileName(filePath));
            File.Copy(filePath,newFileName);

            return newFileName;
        }

        public static string MoveFileToFolder(string filePath, string directoryName)
        {
            var directory = new DirectoryInfo(directoryName);
            if (!directory.Exists)
            {
                directory.Create();
            }

            string newFileName = Path.Combine(directory.FullName, Path.GetFileName(filePath));
            File.Move(filePath, newFileName);

            return newFileName;
        }
    }
}
