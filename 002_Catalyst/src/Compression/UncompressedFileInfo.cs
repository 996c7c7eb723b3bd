using System;
using System.Linq;

namespace Catalyst.Compression
{
    /// <summary>
    /// Filled by CompressionService when the source is scanned. RelativePath starts with "/" and
    /// uses forward slashes, DateLastModified is local time, and Size is in bytes as found during
    /// that scan.
    /// </summary>
    public class UncompressedFileInfo
    {
        private string absolutePath;
        private string relativePath;
        private DateTime dateLastModified;
        private long size;

        /// <summary>
        /// Complete file path including the file name.
        /// </summary>
        public string AbsolutePath
        {
            get { return this.absolutePath; }
            set { this.absolutePath = value; }
        }

        /// <summary>
        /// Relative path from the root directory to the file
        /// </summary>
        public string RelativePath
        {
            get { return this.relativePath; }
            set { this.relativePath = value; }
        }

        /// <summary>
        /// DateTime type containing the date the file was last modified.
        /// </summary>
        public DateTime DateLastModified
        {
            get { return this.dateLastModified; }
            set { this.dateLastModified = value; }
        }

        /// <summary>
        /// Size of the uncompressed file
        /// </summary>
        public long Size
        {
            get { return this.size; }
            set { this.size = value; }
        }
    }
}
