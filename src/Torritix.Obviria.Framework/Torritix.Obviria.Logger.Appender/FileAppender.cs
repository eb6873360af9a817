using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Torritix.Obviria.Logger.Appender
{
    /// <summary>
    /// Appends the events to a file. The file is opened for each write and closed after it, under the locking
    /// model's lock, so other writers (other AppDomains, other processes) can share it. With a layout that has a
    /// header and footer (XML), a new file starts with the header and the footer is kept at its end.
    /// </summary>
    public class FileAppender : LogAppender
    {
        #region Locking models

        /// <summary>
        /// How writers of the same file keep out of each other's way.
        /// </summary>
        public abstract class LockingModelBase
        {
            internal abstract void Run(string path, Action write);

            internal static string GetLockName(string path)
            {
                using (var sha = SHA1.Create())
                {
                    var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Path.GetFullPath(path).ToUpperInvariant()));
                    return "TorritixLog_" + BitConverter.ToString(hash).Replace("-", string.Empty);
                }
            }

            internal static void RunUnderMutex(string path, Action write)
            {
                using (var mutex = new Mutex(false, GetLockName(path)))
                {
                    var owned = false;
                    try
                    {
                        try
                        {
                            owned = mutex.WaitOne(TimeSpan.FromSeconds(10));
                        }
                        catch (AbandonedMutexException)
                        {
                            owned = true;
                        }

                        write();
                    }
                    finally
                    {
                        if (owned)
                        {
                            mutex.ReleaseMutex();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds the file only while writing; writers of the same process (all its AppDomains) take turns.
        /// </summary>
        public class MinimalLock : LockingModelBase
        {
            internal override void Run(string path, Action write)
            {
                RunUnderMutex(path, write);
            }
        }

        /// <summary>
        /// Holds the file only while writing; writers of all processes take turns (a system-wide mutex).
        /// </summary>
        public class InterProcessLock : LockingModelBase
        {
            internal override void Run(string path, Action write)
            {
                RunUnderMutex(path, write);
            }
        }

        #endregion

        /// <summary>
        /// Path of the file.
        /// </summary>
        public string File { get; set; }

        public LockingModelBase LockingModel { get; set; } = new MinimalLock();

        /// <summary>
        /// Encoding of the file (default UTF-8).
        /// </summary>
        public Encoding Encoding { get; set; } = Encoding.UTF8;

        protected override void Append(LoggingEvent loggingEvent)
        {
            if (string.IsNullOrEmpty(File))
            {
                throw new InvalidOperationException("No file is set");
            }

            var entry = RenderEvent(loggingEvent) + Environment.NewLine;

            (LockingModel ?? new MinimalLock()).Run(File, () => WriteEntry(entry));
        }

        /// <summary>
        /// Called under the lock before the entry is written (the rolling appender rolls the file here).
        /// </summary>
        /// <param name="path">The file</param>
        /// <param name="bytesToWrite">Number of bytes the entry adds</param>
        protected virtual void BeforeWrite(string path, long bytesToWrite)
        {
        }

        private void WriteEntry(string entry)
        {
            var path = File;
            var encoding = Encoding ?? Encoding.UTF8;
            var directory = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            var footer = Layout?.Footer;
            var footerBytes = footer == null ? new byte[0] : encoding.GetBytes(footer);
            var entryBytes = encoding.GetBytes(entry);

            BeforeWrite(path, entryBytes.Length + footerBytes.Length);

            using (var stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete))
            {
                if (stream.Length == 0)
                {
                    var preamble = encoding.GetPreamble();
                    stream.Write(preamble, 0, preamble.Length);

                    var header = Layout?.GetHeader(encoding);
                    if (header != null)
                    {
                        var headerBytes = encoding.GetBytes(header);
                        stream.Write(headerBytes, 0, headerBytes.Length);
                    }
                }
                else if (footerBytes.Length > 0 && EndsWith(stream, footerBytes))
                {
                    // the entry goes before the footer
                    stream.SetLength(stream.Length - footerBytes.Length);
                }

                stream.Seek(0, SeekOrigin.End);
                stream.Write(entryBytes, 0, entryBytes.Length);
                stream.Write(footerBytes, 0, footerBytes.Length);
            }
        }

        private static bool EndsWith(FileStream stream, byte[] tail)
        {
            if (stream.Length < tail.Length)
            {
                return false;
            }

            var buffer = new byte[tail.Length];
            stream.Seek(-tail.Length, SeekOrigin.End);
            var read = 0;
            while (read < buffer.Length)
            {
                var count = stream.Read(buffer, read, buffer.Length - read);
                if (count == 0)
                {
                    return false;
                }

                read += count;
            }

            for (var i = 0; i < tail.Length; i++)
            {
                if (buffer[i] != tail[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
