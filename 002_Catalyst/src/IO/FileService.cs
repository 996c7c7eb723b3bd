using System.IO;

namespace Catalyst.IO
{
    public class FileService
    {
        #region Fields (1) 

        /// <summary>
        /// Only WriteTextFile takes this lock, and it serializes writers within this process only.
        /// </summary>
        private static readonly object _lock = new object();

        #endregion Fields 

        #region Methods (2) 

        // Public Methods (2) 

        /// <summary>
        /// Writes a file to the specified file path under the specified file name.
        /// </summary>
        /// <param name="FilePath">Absolute directory where the file will be stored.</param>
        /// <param name="FileName">Name under which to store the file.</param>
        /// <param name="Data">Bytes to be written.</param>
        public static void WriteFile(string FilePath, string FileName, byte[] Data)
        {
            // Create the directory if it doesn't exit.
            if (!Directory.Exists(FilePath))
            {
                // CreateDirectory also creates any missing parent directories.
                Directory.CreateDirectory(FilePath);
            }

            // Write all the bytes. If a file already exists under that path and filename, it will be overwritten.
            File.WriteAllBytes(Path.Combine(FilePath, FileName), Data);
        }

        /// <summary>
        /// Writes a file to the specified file path under the specified file name.
        /// </summary>
        /// <param name="FilePath">Absolute directory where the file will be stored.</param>
        /// <param name="FileName">Name under which to store the file.</param>
        /// <param name="Text">Text to be written.</param>
        public static void WriteTextFile(string FilePath, string FileName, string Text)
        {
            lock (_lock)
            {
                // Create the directory if it doesn't exit.
                if (!Directory.Exists(FilePath))
                {
                    Directory.CreateDirectory(FilePath);
                }

                // CreateText overwrites an existing file and writes UTF-8 without a byte order
                // mark.
                StreamWriter writer = File.CreateText(Path.Combine(FilePath, FileName));
                writer.Write(Text);
                writer.Close();
            }
        }

        #endregion Methods 
    }
}
