using System;
using System.Threading;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.ServiceModel;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.Update.XmlModels
{
    /// <summary>
    /// Base for XML-backed catalogs, with helpers to read and write them.
    /// </summary>
    public abstract class XmlSerialized
    {
        /// <summary>
        /// Serializes given object to file
        /// </summary>
        /// <param name="path">Full path to the XML file</param>
        public void SaveToFile(string path)
        {
            // File.Create replaces an existing file. Exceptions reach the caller, unlike with the
            // generic overload.
            var serializer = new XmlSerializer(this.GetType());
            using (var writer = File.Create(path))
            {
                serializer.Serialize(writer, this);
                writer.Flush();
                writer.Dispose();
            }
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(XmlSerialized));
        public const int MUTEX_TIMEOUT = 15000;

        /// <summary>
        /// Save xml file to disk
        /// </summary>
        /// <typeparam name="T">Serialization class</typeparam>
        /// <param name="path">Path to the file</param>
        /// <param name="obj">Object to serialize</param>
        public static void SaveToFile<T>(string path, T obj)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            // Named mutexes cannot contain backslashes, so they are stripped; for example,
            // C:\a\b.xml becomes "C:ab.xml". Every process saving the same path shares this mutex.
            using (var mutex = new Mutex(false, path.Replace(@"\", "")))
            {
                bool hasHandle = false;
                try
                {
                    hasHandle = mutex.WaitOne(MUTEX_TIMEOUT, false);
                    using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        xmlSerializer.Serialize(fileStream, obj);
                        fileStream.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and swallowed, so callers get no signal that the file
                    // was not written.
                    _Logger.Info(ex.Message);
                }
                finally
                {
                    // ReleaseMutex throws if this thread does not own the mutex, so the release
                    // happens only after a successful wait of up to MUTEX_TIMEOUT milliseconds.
                    if (hasHandle)
                    {
                        mutex.ReleaseMutex();
                    }
                }
            }
        }

        /// <summary>
        /// Reads and deserializes an xml file.
        /// </summary>
        /// <typeparam name="T">The type to deserialize this xml file as</typeparam>
        /// <param name="path">Xml file location</param>
        /// <returns></returns>
        public static T GetFromFile<T>(string path)
        {
            var xmlSerializer = new XmlSerializer(typeof (T));
            try
            {
                // FileShare.None makes the open fail while another handle has the file open. That
                // failure, like bad XML, yields default(T).
                using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    T obj = (T)xmlSerializer.Deserialize(fileStream);
                    fileStream.Close();
                    return obj;
                }
            }
            catch (Exception ex)
            {
                _Logger.Info(ex.Message);
                return default(T);
            }
        }

        /// <summary>
        /// Load object from specified stream
        /// </summary>
        /// <typeparam name="T">Expected object type</typeparam>
        /// <param name="path">Path to catalog</param>
        /// <returns>Object instance</returns>
        public static T LoadFromFile<T>(string path) where T : XmlSerialized
        {
            // Unlike GetFromFile, errors propagate to the caller.
            using (FileStream fileStream = File.OpenRead(path))
            {
                return FromStream<T>(fileStream);
            }
        }

        /// <summary>
        /// Load object from specified stream
        /// </summary>
        /// <typeparam name="T">Expected object type</typeparam>
        /// <param name="stream">Catalog stream</param>
        /// <returns><c>XmlSerizlized</c> instance</returns>
        public static T FromStream<T>(Stream stream) where T : XmlSerialized
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            try
            {
                // With XmlResolver set to null, external entities and DTDs are not fetched.
                // Namespaces are not processed.
                var reader = new XmlTextReader(stream) { Namespaces = false, XmlResolver = null };
                return xmlSerializer.Deserialize(reader) as T;
            }
            catch (Exception ex)
            {
                // The serializer wraps parse errors in InvalidOperationException. Rethrowing the
                // inner XmlException gives callers its line and position.
                if (ex.InnerException is XmlException)
                    throw ex.InnerException;

                throw;
            }
        }
    }
}
