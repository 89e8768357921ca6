/*
 * Provides a US-market check and a UI language selection call, plus a disposable scope that saves
 * the current thread's cultures, runs that selection, and restores both cultures on disposal.
 */
using System.Globalization;
using System.Threading;
using DYMO.Common;
using DYMO.DLS.Properties;
using DYMO.DLS;

namespace VelreVio {
    public static class LocalizationSupport {
        public static bool IsUSMarketRegion {
            get { return DYMO.DLS.L10n.MarketRegion == MarketRegion.United_States; }
        }
        public static void SelectUiLanguage() { Settings.Default.SelectLanguage(); }
    }
    public class LanguageSelector : System.IDisposable {
        private readonly CultureInfo _oldCulture;
        private readonly CultureInfo _oldUICulture;

        public LanguageSelector() {
            // These are captured before the selection call so that Dispose can restore them.
            _oldCulture = Thread.CurrentThread.CurrentCulture;
            _oldUICulture = Thread.CurrentThread.CurrentUICulture;
            LocalizationSupport.SelectUiLanguage();
        }
        /// <summary>
        /// This sets the culture of whichever thread calls it, so dispose on the thread that
        /// created the scope.
        /// </summary>
        public void Dispose() {
            Thread.CurrentThread.CurrentCulture = _oldCulture;
            Thread.CurrentThread.CurrentUICulture = _oldUICulture;
        }
    }
}
