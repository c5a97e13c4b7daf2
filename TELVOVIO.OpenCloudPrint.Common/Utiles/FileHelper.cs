using System.IO;
using System.Text;

namespace TELVOVIO.OpenCloudPrint.Common.Utiles
{
    /// <summary>
    /// Small file reads and writes of the local resource files.
    /// </summary>
    public class FileHelper
    {
        /// <summary>
        /// The whole text of the file, or empty when it does not exist.
        /// </summary>
        public static string GetContentByPath(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : string.Empty;
        }

        public static FileInfo GetFileInfo(string path)
        {
            return new FileInfo(path);
        }

        /// <summary>
        /// Replaces the file's text, creating the file when needed.
        /// </summary>
        public static void ReWriteFileContent(string path, string content)
        {
            File.WriteAllText(path, content, new UTF8Encoding(false));
        }

        /// <summary>
        /// Writes the stream to the file from its start.
        /// </summary>
        public static void SaveFile(string path, Stream stream)
        {
            using (var file = File.Create(path))
            {
                if (stream.CanSeek) stream.Position = 0;
                stream.CopyTo(file);
            }
        }
    }
}
