using System;
using System.Linq;

using System.IO;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;

using Logger = Torritix.Obviria.Logger;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Builds filtered streams over the activity log file. The filter criteria live in instance
    /// fields shared with the predicates.
    /// </summary>
    internal sealed class ActivityLog
    {
        #region Private Fields

        private static readonly Logger.ILog _Logger = Logger.LogManager.GetLogger(typeof(Torritix.Obviria.Update.Update));

        #endregion

        #region Private Data Members

        private string _ApplicationName;
        private TimeRange _TimeRange;
        private string _UpdateHistoryApplicationName;
        
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a stream of the log entries for applicationName whose UTC timestamp falls within
        /// timeRange. Throws ArgumentException for a blank path or name, or when From is after To.
        /// </summary>
        public Stream ActivityLogGetStream(
            string activityLogPathName, 
            string applicationName, 
            TimeRange timeRange, 
            Language language, 
            LogFormat logFormat = LogFormat.Plain, 
            PackageType packageType = PackageType.Any)
        {
            // Validate the inputs

            ValidateActivityLogGetStreamInputs(activityLogPathName, applicationName, timeRange);

            // The filter predicate reads these fields instead of the call's arguments, so they
            // must be assigned before the stream is built. Each call overwrites them, so the
            // instance holds only one set of criteria at a time.
            _ApplicationName = applicationName;
            _TimeRange = timeRange;

            return new ActivityLogStream(
                activityLogPathName,
                new Predicate<XElement>(FilterForGetActivityLogApi),
                language,
                logFormat,
                packageType);
        }

        /// <summary>
        /// Throws an exception if any of the inputs are invalid.
        /// </summary>
        /// <param name="activityLogPathName"></param>
        /// <param name="applicationName"></param>
        /// <param name="timeRange"></param>
        private void ValidateActivityLogGetStreamInputs(string activityLogPathName, string applicationName, TimeRange timeRange)
        {
            if (String.IsNullOrWhiteSpace(activityLogPathName))
            {
                throw new ArgumentException("activityLogPathName");
            }

            if (String.IsNullOrWhiteSpace(applicationName))
            {
                throw new ArgumentException("applicationName");
            }

            // From equal to To is accepted, but with the half-open comparison in the filter such a
            // range matches no entry.
            if (timeRange.From > timeRange.To)
            {
                throw new ArgumentException(String.Format("Time range is invalid: 'From' value ({0}) is greater than 'To' value ({1})",
                    timeRange.From,
                    timeRange.To));
            }          
        }

        /// <summary>
        /// Identifies log entries that should be in the output for the Get Activity Log API.
        /// </summary>
        /// <param name="logEntryElement">The log entry element to evaluate.</param>
        /// <returns>True if the log entry element should be included in the Get Activity Log API output, else false.</returns>
        private bool FilterForGetActivityLogApi(XElement logEntryElement)
        {
            // Entries failing structural validation are dropped silently here; the validator has
            // already logged why.
            if (!IsLogEntryValid(logEntryElement))
            {
                // Skip invalid log entries if any were in the activity log
                return false;
            }

            try
            {
                // IsLogEntryValid has already ensured 'appname' and 'timestamp' exist and are
                // non-empty, so Element(...) is not null here. The name match is ordinal and
                // case-sensitive.
                if (logEntryElement.Element("appname").Value != _ApplicationName)
                {
                    return false;
                }

                // This parse uses the same current-culture rules as the TryParse in
                // IsLogEntryValid, so it is expected to succeed. The catch below still covers a
                // failure.
                DateTime timestamp = DateTime.Parse(logEntryElement.Element("timestamp").Value);

                // Note: The timestamps in logs are in UTC time
                if (timestamp.Kind == DateTimeKind.Local)
                {
                    // DateTime.Parse gives Local kind when the text carries a "Z" or an offset, so
                    // it is converted back to UTC here. Text with no zone information keeps
                    // Unspecified kind and is compared as-is, which means it is taken as already
                    // UTC.
                    timestamp = timestamp.ToUniversalTime();
                }

                // The range is half-open: an entry exactly at From is kept, one exactly at To is
                // dropped. For example, with From 10:00 and To 11:00, 10:00:00 passes and 11:00:00
                // does not, so back-to-back ranges never return the same entry twice.
                if (timestamp < _TimeRange.From || timestamp >= _TimeRange.To)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Assume that there is something wrong with the log entry
                _Logger.Error("Error encountered with a log entry while filtering the activity log.", ex);
                LogProblemLogEntryElement(logEntryElement);

                // Return false since this log entry has incorrect values
                return false;
            }
        }
        
        //---

        /// <summary>
        /// Returns the installation history of the specified application vendor as a Stream.
        /// </summary>
        /// <param name="activityLogPathName">Specifies the pathname of the activity log file.</param>
        /// <param name="applicationName">
        /// Specifies the name of the application vendor for which the installation history should
        /// be filtered for.
        /// </param>
        /// <returns>
        /// A Stream that is set to the beginning of the application installation history results.
        /// Each installation history entry is the contents of a log entry element in the activity
        /// log file that is for a successful Install action.
        /// </returns>
        public Stream UpdateHistoryGetStream(string activityLogPathName, string applicationName)
        {
            // Validate the inputs

            ValidateUpdateHistoryGetStreamInputs(activityLogPathName, applicationName);

            // Note: The log entry filter predicate does not have access to the caller's input
            // arguments so those, whose values are needed by the predicate to determine subsequent
            // log entries that must be filtered in/out of the activity log stream, must have their
            // values explicitly assigned to the class member variables.
            _UpdateHistoryApplicationName = applicationName;

            // Update history is always read as English, plain format, with no package-type
            // restriction.
            return new ActivityLogStream(
                activityLogPathName,
                new Predicate<XElement>(FilterForGetUpdateHistoryApi),
                Language.English,
                LogFormat.Plain,
                PackageType.Any);
        }

        /// <summary>
        /// Throws an exception if any of the inputs are invalid.
        /// </summary>
        /// <param name="activityLogPathName"></param>
        /// <param name="applicationName"></param>
        private void ValidateUpdateHistoryGetStreamInputs(string activityLogPathName, string applicationName)
        {
            if (String.IsNullOrWhiteSpace(activityLogPathName))
            {
                throw new ArgumentException("activityLogPathName");
            }

            if (String.IsNullOrWhiteSpace(applicationName))
            {
                throw new ArgumentException("applicationName");
            }
        }

        /// <summary>
        /// Identifies log entries that should be in the output for the Update History API.
        /// </summary>
        /// <param name="logEntryElement">The log entry element to evaluate.</param>
        /// <returns>True if the log entry element should be included in the Update History API output, else false.</returns>
        private bool FilterForGetUpdateHistoryApi(XElement logEntryElement)
        {
            // Update history requires the same base validation as the activity log before its own
            // stricter checks.
            if (!IsLogEntryValid(logEntryElement))
            {
                // Skip invalid log entries if any were in the activity log
                return false;
            }

            try
            {
                // 1) Check for the application/product name

                if (logEntryElement?.Element("appname")?.Value != _UpdateHistoryApplicationName)
                {
                    return false;
                }

                // 2) Check for normal log entries (as opposed to diagnostic or debug log entries)

                if ((string)logEntryElement?.Element("level") != Torritix.Obviria.ServiceShell.Logger.CustomLevel.Normal.ToString())
                {
                    return false;
                }

                // 3) Check for installation success log entries

                XElement dataElement = logEntryElement?.Element("data");

                // 'data' is guaranteed to exist by IsLogEntryValid, so dataElement is not null.
                // Type and Status must be present and non-blank before the string comparisons
                // below, which would otherwise throw on null.
                if (!DoesChildElementExistAndIsNotEmpty(dataElement, "Type") ||
                    !DoesChildElementExistAndIsNotEmpty(dataElement, "Status"))
                {
                    return false;
                }

                string type = dataElement?.Element("Type")?.Value;
                string status = dataElement?.Element("Status")?.Value;

                if (!IsLogEntryForInstallSuccess(type, status))
                {
                    return false;
                }

                // A successful install entry still needs non-blank Name, UpdateType and
                // VendorVersion inside 'data' to be returned.
                if (!IsLogEntryDataForInstallSuccessValid(logEntryElement, dataElement))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Assume that there is something wrong with the log entry
                _Logger.Error("Error encountered with a log entry while filtering the activity log for update history entries.", ex);
                LogProblemLogEntryElement(logEntryElement);

                // Return false since this log entry has incorrect values
                return false;
            }
        }

        private bool IsLogEntryForInstallSuccess(string type, string status)
        {
            // Ordinal, case-sensitive match: "install" or "success" in other casing does not count
            // as an install success.
            if (type.Equals("Install") && status.Equals("Success"))
            {
                return true;
            }

            // This log entry is not the correct type
            return false;
        }
        
        #endregion

        #region Private Methods

        /// <summary>
        /// Existence is checked for every required child before emptiness, because the emptiness
        /// helpers dereference the child without a null check. 'data' and 'source' only have to
        /// exist and may be empty.
        /// </summary>
        private bool IsLogEntryValid(XElement logEntryElement)
        {
            if (logEntryElement == null)
            {
                return false;
            }

            try
            {
                // Check that required child elements exist

                if (!DoesRequiredLogEntryChildElementExist(logEntryElement, "appname") ||
                    !DoesRequiredLogEntryChildElementExist(logEntryElement, "data") ||
                    !DoesRequiredLogEntryChildElementExist(logEntryElement, "level") ||
                    !DoesRequiredLogEntryChildElementExist(logEntryElement, "message") ||
                    !DoesRequiredLogEntryChildElementExist(logEntryElement, "source") ||
                    !DoesRequiredLogEntryChildElementExist(logEntryElement, "timestamp"))
                {
                    return false;
                }

                // Check that required child elements are not empty

                if (IsRequiredLogEntryChildElementEmpty(logEntryElement, "appname") ||
                    IsRequiredLogEntryChildElementEmpty(logEntryElement, "level") ||
                    IsRequiredLogEntryChildElementEmpty(logEntryElement, "message") ||
                    IsRequiredLogEntryChildElementEmpty(logEntryElement, "timestamp"))
                {
                    return false;
                }

                // Validate the values of child elements

                string level = logEntryElement.Element("level").Value;

                // Only the Normal, Diagnostic and Debug level names are accepted. Any other value
                // is logged together with the entry and rejected.
                if (!level.Equals(Torritix.Obviria.ServiceShell.Logger.CustomLevel.Normal.Name) &&
                    !level.Equals(Torritix.Obviria.ServiceShell.Logger.CustomLevel.Diagnostic.Name) &&
                    !level.Equals(Torritix.Obviria.ServiceShell.Logger.CustomLevel.Debug.Name))
                {
                    _Logger.Warn("Invalid 'level' value of '" + level + "' was found within a log entry in the activity log");
                    LogProblemLogEntryElement(logEntryElement);
                    return false;
                }

                DateTime timestamp;

                // A timestamp that cannot be parsed rejects the entry here, so the filters never
                // reach DateTime.Parse with unparseable text.
                if (!DateTime.TryParse(logEntryElement.Element("timestamp").Value, out timestamp))
                {
                    _Logger.Warn("Invalid 'timestamp' value of '" 
                        + logEntryElement.Element("timestamp").Value 
                        + "' was found within a log entry in the activity log");
                    LogProblemLogEntryElement(logEntryElement);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Assume that there is something wrong with the log entry
                _Logger.Error("Error encountered while validating a log entry from the activity log.", ex);
                LogProblemLogEntryElement(logEntryElement);

                // Return false since this log entry has incorrect values
                return false;
            }
        }

        private bool IsLogEntryDataForInstallSuccessValid(XElement logEntryElement, XElement dataElement)
        {
            if (dataElement == null)
            {
                return false;
            }

            try
            {
                // Check that required child elements exist

                if (!DoesRequiredDataChildElementExist(logEntryElement, dataElement, "Name") ||
                    !DoesRequiredDataChildElementExist(logEntryElement, dataElement, "UpdateType") ||
                    !DoesRequiredDataChildElementExist(logEntryElement, dataElement, "VendorVersion"))
                {
                    return false;
                }

                // Check that required child elements are not empty

                if (IsRequiredDataChildElementEmpty(logEntryElement, dataElement, "Name") ||
                    IsRequiredDataChildElementEmpty(logEntryElement, dataElement, "UpdateType") ||
                    IsRequiredDataChildElementEmpty(logEntryElement, dataElement, "VendorVersion"))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Assume that there is something wrong with the log entry
                _Logger.Error("Error encountered while validating a 'data' element of a log entry from the activity log.", ex);
                // Only the 'data' element is logged here, not the enclosing log entry.
                LogProblemLogEntryElement(dataElement);

                // Return false since this log entry has incorrect values
                return false;
            }
        }

        private bool DoesChildElementExistAndIsNotEmpty(XElement parentElement, string childElementName)
        {
            if (parentElement.Element(childElementName) == null)
            {
                return false;
            }

            // IsEmpty is true only for a self-closing element such as <Type/>. The whitespace test
            // also rejects <Type> </Type> and <Type></Type>.
            if ((parentElement.Element(childElementName).IsEmpty) ||
                (System.String.IsNullOrWhiteSpace(parentElement.Element(childElementName).Value)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false and logs the whole entry when the child is missing. Each failing check
        /// logs the entry again, so one bad entry can produce several log records.
        /// </summary>
        private bool DoesRequiredLogEntryChildElementExist(XElement logEntryElement, string childElementName)
        {
            if (logEntryElement.Element(childElementName) == null)
            {
                _Logger.Warn("Required '" + childElementName + "' element is missing from within a log entry in the activity log");
                LogProblemLogEntryElement(logEntryElement);
                return false;
            }

            return true;
        }

        private bool IsRequiredLogEntryChildElementEmpty(XElement parentElement, string childElementName)
        {
            // Precondition: the child must exist, so this is called only after the existence
            // checks. A missing child would throw NullReferenceException and be caught by the
            // caller as a bad entry.
            if ((parentElement.Element(childElementName).IsEmpty) || 
                (System.String.IsNullOrWhiteSpace(parentElement.Element(childElementName).Value)))
            {
                _Logger.Warn("Required '" + childElementName + "' element within a log entry in the activity log is empty");
                LogProblemLogEntryElement(parentElement);
                return true;
            }

            return false;
        }

        private bool DoesRequiredDataChildElementExist(XElement logEntryElement, XElement dataElement, string childElementName)
        {
            if (dataElement.Element(childElementName) == null)
            {
                _Logger.Warn("Required '" + childElementName + "' element of a 'data' element is missing from within a log entry in the activity log");
                LogProblemLogEntryElement(logEntryElement);
                return false;
            }

            return true;
        }

        private bool IsRequiredDataChildElementEmpty(
            XElement logEntryElement, XElement dataElement, string childElementName)
        {
            if ((dataElement.Element(childElementName).IsEmpty) ||
                (System.String.IsNullOrWhiteSpace(dataElement.Element(childElementName).Value)))
            {
                _Logger.Warn("Required '" + childElementName + "' element of a 'data' element within a log entry in the activity log is empty");
                LogProblemLogEntryElement(logEntryElement);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Null is ignored. Exceptions from the logger are swallowed because this runs inside catch
        /// blocks and validation paths, where an escaping exception would abort the filter instead
        /// of just rejecting the entry.
        /// </summary>
        private void LogProblemLogEntryElement(XElement logEntryElement)
        {
            if (logEntryElement == null)
            {
                return;
            }

            try
            {
                // Note: 'logEntryElement' is printed with a newline character afterwards to make it
                // easier to identify the log entry with the problem in the log file.

                _Logger.Info(String.Format("The log entry with the problem is:\n{0}", logEntryElement.ToString()));
            }
            catch
            {
                // Documentation states that if an exception is thrown trying to log statements with
                // the log manager (LogManager class), the exception can be safely ignored.
            }
        }
        #endregion
    }
}
