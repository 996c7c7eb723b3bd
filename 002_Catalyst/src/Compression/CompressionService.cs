using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Catalyst.Compression
{
    /// <summary>
    /// In-house File and directory compression/decompression service.
    /// </summary>
    public static class CompressionService
    {
        /// <summary>
        /// Compresses the specified file or directory with the GZip algorigtm into the specified filepath. Index file is also written to disk. 
        /// </summary>
        /// <param name="SourcePath">File or directory to be compressed.</param>
        /// <param name="DestinationFilePath">Absolute path to the file which will contain the compressed stream.</param>
        /// <returns></returns>
        public static CompressionInfo Compress(string SourcePath, string DestinationFilePath)
        {
            // The source is scanned first. A missing source throws FileNotFoundException before
            // the destination file is created.
            CompressionInfo info = getCompressionInfo(SourcePath);

            //create the filters to compress the files will be giving to us
            //get the file for output
            FileStream FSOut = new FileStream(DestinationFilePath,FileMode.Create, FileAccess.Write, FileShare.None);

            //connect this file to a file stream.
            GZipStream stream = new GZipStream(FSOut, CompressionMode.Compress, true);

            // The whole archive is built in memory before compression, and each file is also
            // buffered whole. Memory grows with the total size of the source.
            MemoryStream ms = new MemoryStream();

            byte[] header = null;
            byte[] buffer = null;
            int index = 0;

            FileStream inFile = null;

            try
            {
                foreach (UncompressedFileInfo file in info.Files)
                {
                    //  [index, relativepath, lastmodified(utc), size] on a line of its own
                    header = Encoding.Default.GetBytes(
                        String.Format(
                            "{0},{1},{2},{3}\n",
                            index,
                            file.RelativePath,
                            file.DateLastModified.ToFileTimeUtc(),
                            file.Size
                        )
                    );

                    // File
                    inFile = new FileStream(file.AbsolutePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    buffer = new byte[inFile.Length];

                    // Read in the entire file all at once.
                    inFile.Read(buffer, 0, buffer.Length);
                    inFile.Close();

                    // Write to the memory stream
                    ms.Write(header, 0, header.Length);
                    ms.Write(buffer, 0, buffer.Length);
                    ms.WriteByte(10);

                    index++;
                }

                //Compress the byte array
                buffer = new byte[ms.Length];
                //write the uncompressed array
                ms.Position = 0;
                ms.Read(buffer, 0, buffer.Length);
                ms.Close();
                stream.Write(buffer, 0, buffer.Length);
                stream.Close();

                // Read only after the GZip stream is closed, because closing writes the compressed
                // tail into FSOut.
                info.SizeCompressed = FSOut.Length;
                info.CompressionPercent = getCompressionPercentage(info.SizeUncompressed, info.SizeCompressed);
            }
            finally
            {
                // Streams already closed in the try are closed again here, which has no effect.
                if (FSOut != null)
                {
                    FSOut.Close();
                }

                if (stream != null)
                {
                    stream.Close();
                }

                if (ms != null)
                {
                    ms.Close();
                }

                if (inFile != null)
                {
                    inFile.Close();
                }
            }

            return info;
        }

        #region " Helpers "

        private static CompressionInfo getCompressionInfo(string sourcePath)
        {
            CompressionInfo info = new CompressionInfo();

            if (File.Exists(sourcePath))
            {
                FileInfo file = new FileInfo(sourcePath);
                info.Files.Add(getUncompressedFileInfo(file.DirectoryName, file));
            }
            else if (Directory.Exists(sourcePath))
            {
                DirectoryInfo dir = new DirectoryInfo(sourcePath);
                foreach (FileInfo file in dir.GetFiles("*.*",SearchOption.AllDirectories))
                {
                    info.Files.Add(getUncompressedFileInfo(dir.FullName, file));
                }
            }
            else
            {
                throw new FileNotFoundException("File or directory could not be found.",sourcePath);
            }

            return info;
        }

        private static UncompressedFileInfo getUncompressedFileInfo(string rootDirectory, FileInfo fileInfo)
        {
            UncompressedFileInfo info = new UncompressedFileInfo();
            info.AbsolutePath = fileInfo.FullName;
            // The root is removed and backslashes become slashes. For root C:\data,
            // C:\data\sub\a.txt gives "/sub/a.txt". A single file uses its own directory as root,
            // giving "/a.txt".
            info.RelativePath = info.AbsolutePath.Replace(rootDirectory, "").Replace("\\", "/");
            // This is local time. The header stores it through ToFileTimeUtc.
            info.DateLastModified = fileInfo.LastWriteTime;
            info.Size = fileInfo.Length;
            return info;
        }

        private static double getCompressionPercentage(long uncompressedSize, long compressedSize)
        {
            // 1000 bytes compressed to 250 gives 75. Output larger than input gives a negative
            // value, and 0 uncompressed bytes gives NaN.
            double decimalPercent = ((double)uncompressedSize - compressedSize) / uncompressedSize;
            return decimalPercent * 100;
        }
        #endregion
    }
}
