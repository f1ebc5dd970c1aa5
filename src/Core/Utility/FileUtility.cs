using System.Collections.Generic;

namespace JalvaLix.Core.Utility
{
    public static class FileUtility
    {
        /// <summary>
        /// Returns the file extension string in lower case
        /// </summary>
        /// <example>text.txt will return "txt"</example>
        public static string GetFileExtension(string fileName)
        {
            // A name without a dot is returned whole, for example "README" gives "readme".
            // "a.tar.gz" gives "gz".
            string[] fileNameParts = fileName.Split('.');

            // get last
            string extensionInLowerCase = fileNameParts[fileNameParts.Length - 1].ToLowerInvariant();

            return (extensionInLowerCase);
        }

        /// <summary>
        /// Matching is by name only and ignores case, because the extension is lower-cased.
        /// </summary>
        public static bool IsImageFileName(string fileName)
        {
            string extension = GetFileExtension(fileName);
            var extensions = new List<string>() { "jpg", "png", "jpeg", "bmp", "gif", "bmp", "tif" };

            return extensions.Contains(extension);
        }
    }
}
