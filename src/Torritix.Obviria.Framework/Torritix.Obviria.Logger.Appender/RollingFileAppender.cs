using System.IO;

namespace Torritix.Obviria.Logger.Appender
{
    /// <summary>
    /// A file appender that rolls the file when it would grow past MaxFileSize: File.(n-1) becomes File.n,
    /// …, File becomes File.1; at most MaxFileCount rolled files are kept.
    /// </summary>
    public class RollingFileAppender : FileAppender
    {
        /// <summary>
        /// When the file is rolled.
        /// </summary>
        public enum RollingMode
        {
            /// <summary>
            /// When it would grow past MaxFileSize.
            /// </summary>
            Size,
        }

        public RollingMode RollingStyle { get; set; } = RollingMode.Size;

        /// <summary>
        /// Largest size of the file in bytes (0: no limit).
        /// </summary>
        public long MaxFileSize { get; set; } = 10 * 1024 * 1024;

        /// <summary>
        /// Number of rolled files kept beside the file.
        /// </summary>
        public int MaxFileCount { get; set; } = 10;

        protected override void BeforeWrite(string path, long bytesToWrite)
        {
            var file = new FileInfo(path);
            if (MaxFileSize <= 0 || !file.Exists || file.Length == 0 || file.Length + bytesToWrite <= MaxFileSize)
            {
                return;
            }

            if (MaxFileCount <= 0)
            {
                System.IO.File.Delete(path);
                return;
            }

            var oldest = path + "." + MaxFileCount;
            if (System.IO.File.Exists(oldest))
            {
                System.IO.File.Delete(oldest);
            }

            for (var index = MaxFileCount - 1; index >= 1; index--)
            {
                var rolled = path + "." + index;
                if (System.IO.File.Exists(rolled))
                {
                    System.IO.File.Move(rolled, path + "." + (index + 1));
                }
            }

            System.IO.File.Move(path, path + ".1");
        }
    }
}
