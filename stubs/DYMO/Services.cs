// Stand-ins for the label software's services: market region and UI language come from the
// environment variables DYMO_MARKET_REGION (United_States, France) and DYMO_UI_LANGUAGE (a culture
// name such as fr-FR); the address fixer replaces the postal address service and works offline on
// the text (French rules: a line starting with a five-digit postcode, upper case, punctuation left
// out when asked); usage tracking and help record what they are given in
// <LocalApplicationData>/DYMO/DataTracking.log and Help.log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using AddressFixerLib;

namespace DYMO.DLS
{
    public enum MarketRegion
    {
        Worldwide,
        United_States,
        France,
    }

    public static class L10n
    {
        public static MarketRegion MarketRegion
        {
            get
            {
                string value = Environment.GetEnvironmentVariable("DYMO_MARKET_REGION");
                MarketRegion region;
                return !string.IsNullOrEmpty(value) && Enum.TryParse(value, true, out region) ? region : MarketRegion.United_States;
            }
        }

        /// <summary>Whether templates of that region are offered in the current one.</summary>
        public static bool IsIncluded(MarketRegion region)
        {
            return region == MarketRegion.Worldwide || region == MarketRegion;
        }
    }

    internal static class LocalLog
    {
        internal static void Append(string fileName, string line)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DYMO");
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, fileName), DateTime.Now.ToString("s") + "\t" + line + Environment.NewLine);
        }
    }

    /// <summary>Stand-in for the help viewer: records the topic asked for.</summary>
    public static class DlsHelp
    {
        public static void Show(int helpContextId)
        {
            LocalLog.Append("Help.log", "topic " + helpContextId);
        }
    }

    public class AddressFixerSettings
    {
        private static readonly AddressFixerSettings _default = new AddressFixerSettings();

        public static AddressFixerSettings Default { get { return _default; } }

        /// <summary>Upper-case the address, as the postal standard asks.</summary>
        public bool Standardization { get; } = true;
        public bool LeaveOutPunctuation { get; } = true;
        /// <summary>Words, separated by ';', that keep the case written here.</summary>
        public string MixCaseDict { get; } = string.Empty;
    }
}

namespace DYMO.DLS.Properties
{
    public class Settings
    {
        private static readonly Settings _default = new Settings();

        public static Settings Default { get { return _default; } }

        /// <summary>Sets the thread's UI culture to the language the settings name.</summary>
        public void SelectLanguage()
        {
            string language = Environment.GetEnvironmentVariable("DYMO_UI_LANGUAGE");
            if (!string.IsNullOrEmpty(language))
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
            }
        }
    }
}

namespace DYMO.DLS.DataTracking
{
    public class DataTrackingSettings
    {
        private static readonly DataTrackingSettings _default = new DataTrackingSettings();

        public static DataTrackingSettings Default { get { return _default; } }

        /// <summary>On unless DYMO_DATA_TRACKING is "off".</summary>
        public bool IsDataTrackingEnabled
        {
            get { return !string.Equals(Environment.GetEnvironmentVariable("DYMO_DATA_TRACKING"), "off", StringComparison.OrdinalIgnoreCase); }
        }
    }

    /// <summary>Stand-in for usage tracking: records each printing to a local file.</summary>
    public class DataTrackingSession : IDisposable
    {
        private readonly string _name;

        public DataTrackingSession(string name)
        {
            _name = name;
            DYMO.DLS.LocalLog.Append("DataTracking.log", _name + "\tstart");
        }

        public void TrackPrinting(string driverName, bool isLocal, string labelId, int labelCount)
        {
            DYMO.DLS.LocalLog.Append("DataTracking.log", string.Join("\t", _name, "print", driverName, isLocal ? "local" : "network", labelId, labelCount.ToString()));
        }

        public void Dispose()
        {
            DYMO.DLS.LocalLog.Append("DataTracking.log", _name + "\tend");
        }
    }
}

namespace DYMO.AddressFixer
{
    internal class FixedAddress : IFixedAddress
    {
        private readonly string _exactAddress;

        internal FixedAddress(FixResultEnum result, string exactAddress)
        {
            Result = result;
            _exactAddress = exactAddress;
        }

        public FixResultEnum Result { get; private set; }
        public bool IsExactMatchAddressValid { get { return _exactAddress != null; } }
        public string GetExactAddress() { return _exactAddress; }
    }

    /// <summary>
    /// Offline replacement for the postal address service. An address whose line starts with a
    /// five-digit postcode followed by a town is an exact match, its standardised form the exact
    /// address; any other address has an invalid zip.
    /// </summary>
    public class AddressFixer
    {
        private static readonly Regex PostcodeLine = new Regex(@"^\s*(\d{5})\s+\S");
        private readonly bool _standardization;
        private readonly bool _leaveOutPunctuation;
        private readonly string[] _mixCaseWords;

        public AddressFixer(bool standardization, bool leaveOutPunctuation, string mixCaseDict)
        {
            _standardization = standardization;
            _leaveOutPunctuation = leaveOutPunctuation;
            _mixCaseWords = (mixCaseDict ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public IFixedAddress FixAddress(string address)
        {
            bool hasPostcode = DYMO.Common.Tools.SeparateStringToLines(address).Any(line => PostcodeLine.IsMatch(line));
            return hasPostcode
                ? new FixedAddress(FixResultEnum.FixResult_ExactMatch, StandardizeAddress(address))
                : new FixedAddress(FixResultEnum.FixResult_InvalidZip, null);
        }

        /// <summary>Upper-cases each line, folds its spaces, leaves out punctuation when asked and drops blank lines.</summary>
        public string StandardizeAddress(string address)
        {
            List<string> lines = new List<string>();
            foreach (string line in DYMO.Common.Tools.SeparateStringToLines(address))
            {
                string text = line;
                if (_leaveOutPunctuation)
                {
                    text = Regex.Replace(text, @"[.,;:!?""]", " ");
                }
                text = Regex.Replace(text, @"\s+", " ").Trim();
                if (_standardization)
                {
                    text = string.Join(" ", text.Split(' ').Select(w => _mixCaseWords.FirstOrDefault(m => string.Equals(m, w, StringComparison.OrdinalIgnoreCase)) ?? w.ToUpperInvariant()));
                }
                if (text.Length > 0)
                {
                    lines.Add(text);
                }
            }
            return string.Join("\r\n", lines);
        }

        public string FixAddressQuick(string address)
        {
            return StandardizeAddress(address);
        }

        /// <summary>One fixed address per input: the exact address where there is one, else the quick fix.</summary>
        public IEnumerable<string> FixAddresses(Form parent, IEnumerable<string> addresses, Action showHelp)
        {
            List<string> result = new List<string>();
            foreach (string address in addresses)
            {
                IFixedAddress fixedAddress = FixAddress(address);
                result.Add(fixedAddress.IsExactMatchAddressValid ? fixedAddress.GetExactAddress() : FixAddressQuick(address));
            }
            return result;
        }
    }
}
