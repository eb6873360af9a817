/*
 * Builds the command-line argument string for a scan tool. Each property getter returns a
 * ready-to-append fragment with a leading space, such as -outc with a quoted path, or an empty
 * string when its value is unset. ToString concatenates the fragments of every public property
 * except Timeout, found by reflection. The encoding, thread count and thread priority setters keep
 * the previous value when the input is out of range.
 */
using System.Text;
using System;
using System.Reflection;
using System.Globalization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// Wrap scan arguments in a class so we can verify them
    /// with lots of consistency.
    /// </summary>
    public class ScanArguments
    {
        private string _inventoryFile = string.Empty;
        private string _errorFile = string.Empty;
        private string _lang = "en";
        private string _encoding = "UTF-16";
        private string _type = string.Empty;
        private string _threadCount = string.Empty;
        private string _threadPriority = string.Empty;
        private string _configFile = string.Empty;
        private string _extractConfig = "no";
        /// <summary>
        /// A fixed en-US culture keeps the formatting and the case changes in the setters
        /// independent of the user's locale.
        /// </summary>
        private CultureInfo _cultureInfo = new CultureInfo("en-US");
        /// <summary>
        /// Default 120000; ToString skips this value, so it never appears in the argument string.
        /// </summary>
        private int _timeout = 120000;
        
        public ScanArguments() { }

        public ScanArguments(string inventoryFile, string errorFile, Encoding encoding)
        {
            InventoryFile = inventoryFile;
            ErrorFile = errorFile;
            // WebName is "utf-8" or "utf-16" for the common encodings, which the Encoding setter
            // accepts. Any other encoding leaves the UTF-16 default, and a null encoding throws
            // here.
            Encoding = encoding.WebName;
        }

        public string InventoryFile
        {
            get
            {
                // A file name inv.xml becomes -outc="inv.xml" with a leading space, and the quotes
                // keep paths containing spaces as one argument.
                return string.IsNullOrEmpty(_inventoryFile)
                           ? string.Empty
                           : string.Format(_cultureInfo, " -outc=\"{0}\"", _inventoryFile);
            }
            set
            {
                _inventoryFile = value;
            }
        }

        public string ErrorFile
        {
            get
            {
                return string.IsNullOrEmpty(_errorFile)
                           ? string.Empty
                           : string.Format(_cultureInfo, " -logc=\"{0}\"", _errorFile);
            }
            set
            {
                _errorFile = value;
            }
        }

        public string LanguageCode
        {
            get
            {
                // Has no emptiness check, so this fragment is always emitted; the default gives "
                // -lang=en".
                return string.Format(_cultureInfo, " -lang={0}", _lang);
            }
            set
            {
                _lang = value;
            }
        }

        public string Encoding
        {
            get
            {
                return String.Format(_cultureInfo, " -enc={0}", _encoding);
            }
            set
            {
                // Compares case-insensitively and stores the uppercase form, so "utf-8" becomes
                // "UTF-8". Any other value is ignored, and null throws at ToLower.
                if (value.ToLower(_cultureInfo) == "utf-8" || value.ToLower(_cultureInfo) == "utf-16")
                {
                    _encoding = value.ToUpper(_cultureInfo);
                }
            }
        }

        public string TypeName
        {
            get
            {
                return string.IsNullOrEmpty(_type)
                           ? string.Empty
                           : string.Format(_cultureInfo, " -type={0}", _type);
            }
            set
            {
                _type = value;
            }
        }

        public string ConfigurationFile
        {
            get
            {
                return string.IsNullOrEmpty(_configFile)
                           ? string.Empty
                           : string.Format(_cultureInfo, " -cfg=\"{0}\"", _configFile);
            }
            set
            {
                _configFile = value;
            }
        }

        public string ExtractConfig
        {
            get
            {
                // Always empty whatever _extractConfig holds, so no extraction switch reaches the
                // command line.
                return string.Empty;
            }
        }

        public string ThreadCount
        {
            get
            {
                return string.IsNullOrEmpty(_threadCount)
                           ? string.Empty
                           : string.Format(_cultureInfo, " -tc={0}", _threadCount);
            }
            set
            {
                int v;
                // Only whole numbers from 1 to 10 are kept: "0", "11" or "abc" leave the previous
                // value, and the default stays empty with no switch. The original string is
                // stored, not the parsed number.
                if (int.TryParse(value, out v))
                {
                    if (v >= 1 && v <= 10)
                    {
                        _threadCount = value;
                    }
                }
            }
        }

        public string ThreadPriority
        {
            get
            {
                return string.IsNullOrEmpty(_threadPriority)
                           ? string.Empty
                           : string.Format(_cultureInfo, " -tp={0}", _threadPriority);
            }
            set
            {
                int p;
                // Same rule as ThreadCount, but the accepted range is 1 to 3.
                if (int.TryParse(value, out p))
                {
                    if (p >= 1 && p <= 3)
                    {
                        _threadPriority = value;
                    }
                }
            }
        }

        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // Reflection does not guarantee declaration order, so callers should not rely on the
            // order of the fragments, which already carry their own separating spaces.
            foreach (PropertyInfo info in GetType().GetProperties())
            {
                if (info.Name != "Timeout")
                {
                    sb.Append(info.GetValue(this, null).ToString());
                }
            }
            // Adds one trailing space, so with only defaults set the result holds the lang and enc
            // fragments followed by a space.
            sb.Append(" ");
            return sb.ToString();
        }
    }
}
