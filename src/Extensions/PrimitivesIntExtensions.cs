/*
 * Converts a count of megabytes to bytes and turns a negative count into 0; for example 5.Mb()
 * gives 5 * 1024 * 1024 = 5242880.
 */
namespace iTS.PaperCut.PrintAuditing.Service.Extensions
{
    public static class PrimitivesIntExtensions
    {
        public static int Mb(this int count)
        {
            if (count < 0)
            {
                return 0;
            }

            return count * 1024 * 1024;
        }
    }
}
