using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Logger.Appender;
using Torritix.Obviria.Logger.Filter;
using Torritix.Obviria.Logger.Layout;
using Torritix.Obviria.ServiceShell.Logger;
using Xunit;

namespace Torritix.Tests.Shell
{
    /// <summary>
    /// The activity log file as the service's appender writes it (see ConfigureLogManager.LogFileSetup) and
    /// ActivityLogStream reads it: one UTF-16 XML document, root LogEntries, one LogEntry per activity entry,
    /// kept well-formed across appends and rolls; ordinary log levels stay out of it.
    /// </summary>
    public class ActivityLogFileTests
    {
        [Fact]
        public void ActivityEntriesFormOneWellFormedDocumentPerFileAcrossRolls()
        {
            var folder = ShellTestFiles.NewFolder();
            var path = Path.Combine(folder, "Activity.log");
            var appender = new RollingFileAppender
            {
                File = path,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaxFileCount = 2,
                MaxFileSize = 4 * 1024,
                LockingModel = new FileAppender.MinimalLock(),
                Encoding = Encoding.Unicode,
                Layout = new XmlLayout(e => new XElement("LogEntry",
                                                         new XElement("appname", e.Properties["ApplicationName"] ?? string.Empty),
                                                         new XElement("level", e.Level),
                                                         new XElement("timestamp", e.Timestamp),
                                                         new XElement("message", e.Message),
                                                         new XElement("data", ((ILogPropertyDictionary)e.Properties["Data"])?.Select(item => new XElement(item.Key, item.Value)))))
                {
                    Root = new XElement("LogEntries", new XAttribute("version", "1.0")),
                },
                FilterList = { new LevelRangeFilter { LogLevelMin = CustomLevel.Debug, LogLevelMax = CustomLevel.Normal } },
            };
            var repository = Guid.NewGuid().ToString();
            LogManager.ConfigureNamedLogger(repository, "Activity", appender);
            var log = LogManager.GetNamedLogger(repository, "Activity");

            log.Info("not an activity");
            for (var i = 0; i < 40; i++)
            {
                log.ActivityNormal("App", "entry " + i, new LogPropertyDictionary { { "Type", LogActivityType.Install }, { "Status", "Success" } });
            }

            var files = new[] { path, path + ".1", path + ".2" };
            Assert.All(files, file => Assert.True(File.Exists(file), file));
            Assert.False(File.Exists(path + ".3"));

            var entries = Enumerable.Reverse(files).SelectMany(file =>
            {
                var bytes = File.ReadAllBytes(file);
                Assert.Equal((byte)0xFF, bytes[0]);
                Assert.Equal((byte)0xFE, bytes[1]);
                Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-16\"?>", Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2));
                var document = XDocument.Load(file);
                Assert.Equal("LogEntries", document.Root.Name.LocalName);
                Assert.Equal("1.0", (string)document.Root.Attribute("version"));
                return document.Root.Elements("LogEntry");
            }).ToList();

            Assert.Equal("entry 39", (string)entries.Last().Element("message"));
            Assert.All(entries, entry =>
            {
                Assert.Equal("Normal", (string)entry.Element("level"));
                Assert.Equal("App", (string)entry.Element("appname"));
                Assert.Equal("Install", (string)entry.Element("data").Element("Type"));
                Assert.Equal(DateTimeKind.Utc, DateTime.Parse((string)entry.Element("timestamp"), null, System.Globalization.DateTimeStyles.RoundtripKind).Kind);
            });
            Assert.DoesNotContain(entries, entry => ((string)entry.Element("message")).Contains("not an activity"));
        }
    }
}
