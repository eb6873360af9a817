/*
 * Stores a custom notification built from heading, body and timestamp command values as an XML
 * file, then schedules a one-time event at its timestamp. SaveCustomNotification writes the file
 * and reads it back through GetCustomNotificationDetails, so scheduling happens only when the
 * stored file has all three fields non-blank. GetCustomNotificationTimeStamp can also be called on
 * its own to schedule from an existing file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Scheduler;
using Torritix.Obviria.Update.XmlModels;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Update Custom Notification file in the Bradbury XML storage
    /// </summary>
    public class UpdateCustomNotification
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(UpdateCustomNotification));

        /// <summary>
        /// Keys looked up in the command dictionary; all three must be present.
        /// </summary>
        private const string Heading = "-heading";
        private const string Body = "-body";
        private const string Timestamp = "-timestamp";

        public static void SaveCustomNotification(Dictionary<string, string> commandsList)
        {
            // The dictionary indexer throws KeyNotFoundException if any of the three keys is
            // missing, before any directory or file is touched.
            CustomNotificationXML customNotification = new CustomNotificationXML
            {
                heading = commandsList[Heading],
                body = commandsList[Body],
                timestamp = commandsList[Timestamp]
            };
            try
            {
                if (!Directory.Exists(FilePathUtility.NotificationDirectoryPath))
                {
                    Directory.CreateDirectory(FilePathUtility.NotificationDirectoryPath);
                }
            }
            catch (Exception ex)
            {
                // A failure to create the directory is only logged, and the save below still runs.
                _Logger.Info(ex.ToString(), ex);
            }
            Torritix.Obviria.Update.XmlModels.XmlSerialized.SaveToFile(FilePathUtility.NotificationFilePath, customNotification);
            GetCustomNotificationTimeStamp();
        }

        public static void GetCustomNotificationTimeStamp()
        {
            CustomNotificationXML customNotification = GetCustomNotificationDetails();
            if (customNotification != null)
            {
                // Parsing with en-US reads the month before the day, whatever the machine's
                // culture; an unparsable timestamp throws FormatException, which nothing here
                // catches.
                CultureInfo culture = new CultureInfo("en-US");
                ScheduleCustomNotification(DateTime.Parse(customNotification.timestamp, culture));
            }
        }

        public static void ScheduleCustomNotification(DateTime CustomNotificationTimeStamp)
        {
            // The scheduler is disposed once the event is registered.
            using (var scheduler = Scheduler.Scheduler.CreateScheduler((string)ServiceCfg.UpdateScheduler.ServiceSchedulerStorageFullPath))
            {
                scheduler.RegisterOneTimeEvent(ClientApplicationInfo.GetAppInfo().Name, (int)ServiceEvent.CustomNotificationAvailable, CustomNotificationTimeStamp);
            }
        }

        public static CustomNotificationXML GetCustomNotificationDetails()
        {
            // Returns null when the file is missing, when reading or deserializing it throws, or
            // when the heading, body or timestamp is blank.
            if (FilePathUtility.CheckFileExists(FilePathUtility.NotificationFilePath, exc => _Logger.Debug(exc.Message, exc), true))
            {
                try
                {
                    CustomNotificationXML customNotification = XmlSerialized.GetFromFile<CustomNotificationXML>(FilePathUtility.NotificationFilePath);
                    if (!string.IsNullOrWhiteSpace(customNotification.heading) && !string.IsNullOrWhiteSpace(customNotification.body) && !string.IsNullOrWhiteSpace(customNotification.timestamp))
                    {
                        return customNotification;
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Debug(ex.ToString(), ex);
                }
            }
            return null;
        }
    }
}
