using System.Collections.Generic;

namespace Catalyst.Compression
{
    /// <summary>
    /// The files a compression read and the sizes before and after.
    /// </summary>
    public class CompressionInfo
    {
        private List<UncompressedFileInfo> files = new List<UncompressedFileInfo>();
        private long sizeCompressed;
        private double compressionPercent;

        public List<UncompressedFileInfo> Files
        {
            get { return this.files; }
        }

        /// <summary>
        /// Sum of the files' sizes.
        /// </summary>
        public long SizeUncompressed
        {
            get
            {
                long size = 0;
                foreach (UncompressedFileInfo file in this.files)
                    size += file.Size;
                return size;
            }
        }

        public long SizeCompressed
        {
            get { return this.sizeCompressed; }
            set { this.sizeCompressed = value; }
        }

        /// <summary>
        /// Share of the uncompressed size saved, in percent.
        /// </summary>
        public double CompressionPercent
        {
            get { return this.compressionPercent; }
            set { this.compressionPercent = value; }
        }
    }
}
