namespace IXSALIA.Journal.PM25.Utils.File
{
    public static class FileUtils
    {
        /// <summary>
        /// True when the path is well-formed and names an existing file.
        /// </summary>
        public static bool IsFilePathValid(string filePath)
        {
            return System.IO.File.Exists(filePath);
        }
    }
}
