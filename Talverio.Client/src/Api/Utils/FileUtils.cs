using System.IO;

namespace Talverio.Api.Utils
{
    public class FileUtils
    {
        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// The bare file name, without its folder.
        /// </summary>
        public static string Filename(string path)
        {
            return Path.GetFileName(path);
        }

        /// <summary>
        /// Content type from the file's extension; application/octet-stream when it is unknown.
        /// </summary>
        public static string MimeType(string filename)
        {
            return System.Web.MimeMapping.GetMimeMapping(filename);
        }

        /// <summary>
        /// The file's UTC creation time in milliseconds since the Unix epoch.
        /// </summary>
        public static long CreationTimeInMilliseconds(string path)
        {
            return DateTimeUtils.DateTimeToMilliseconds(File.GetCreationTimeUtc(path));
        }
    }
}
