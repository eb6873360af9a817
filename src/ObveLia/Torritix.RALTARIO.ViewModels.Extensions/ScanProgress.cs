/*
 * Holds progress figures for an inventory collection: total and completed component counts, plus
 * language and timestamp strings. The values are either passed in directly or parsed from a
 * one-element XML progress string. Parsing only happens when the string starts with "<?" and ends
 * with "/>". Any other string leaves the strings null and the counts at zero without raising an
 * error.
 */
using Torritix.Obviria.Logger;
using System;
using System.Xml;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class ScanProgress
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(ScanProgress));

        /// <summary>
        /// Any parse error is logged and rethrown to the caller. A null string also throws, because
        /// StartsWith is called on it.
        /// </summary>
        public ScanProgress(string icProgressXml)
        {
            LoadFromICProgressXML(icProgressXml);
        }

        public ScanProgress(int total, int completed, string lang, string timeStamp)
        {
            TotalInvComponents = total;
            CompletedInvComponents = completed;
            Lang = lang;
            Timestamp = timeStamp;
        }

        public string Timestamp
        {
            get => _timestamp;
            set => _timestamp = value;
        }

        public string Lang
        {
            get => _lang;
            set => _lang = value;
        }

        public int TotalInvComponents
        {
            get => _totalInvComponents;
            set => _totalInvComponents = value;
        }

        public int CompletedInvComponents
        {
            get => _completedInvComponents;
            set => _completedInvComponents = value;
        }

        private void LoadFromICProgressXML(string icprogress)
        {
            try
            {
                // Requires an XML declaration at the start and a self-closing element at the end.
                // For example, "<InvColProgress total.../>" without "<?xml" is silently ignored.
                if ((icprogress.StartsWith("<?") && icprogress.EndsWith("/>")))
                {
                    // parse xml like below and find InvColProgress node
                    // <?xml version="1.0"?>
                    // <InvColProgress lang="en-us" timestamp = "Fri, 04 Sep 2020 18:17:46 -0400" totalInvComponents="3" completedInvComponents="3"/>
                    var xmlDoc = new XmlDocument();
                    // With no resolver, external entities and DTDs are not fetched while loading.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(icprogress);
                    var nodeName = "InvColProgress";
                    // Reads the first InvColProgress element only. If there is none, the indexer
                    // yields null and the Attributes access throws, which is logged and rethrown.
                    foreach (XmlAttribute attr in xmlDoc.GetElementsByTagName(nodeName)[0].Attributes)
                    {
                        // Attribute names are matched without regard to case, and attributes that
                        // are not listed are ignored.
                        switch (attr.Name.ToString().ToLowerInvariant())
                        {
                            case "lang":
                                Lang = attr.Value;
                                break;
                            case "timestamp":
                                Timestamp = attr.Value;
                                break;
                            case "totalinvcomponents":
                                // A value that does not parse becomes 0; for example,
                                // totalInvComponents="abc" sets TotalInvComponents to 0.
                                int.TryParse(attr.Value, out int resultTotalInvComponents);
                                TotalInvComponents = resultTotalInvComponents;
                                break;
                            case "completedinvcomponents":
                                int.TryParse(attr.Value, out int resultCompletedInvComponents);
                                CompletedInvComponents = resultCompletedInvComponents;
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        private string _timestamp;
        private string _lang;
        private int _totalInvComponents;
        private int _completedInvComponents;
    }
}
