using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using DYMO.Common;
using DYMO.AddressFixer;
using DYMO.DLS.SDK;
using DYMO.DLS.DataTracking;
using DYMO.DLS.Firstrun;
using DYMO.DLS.Runtime;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using DYMO.DLS;
using DYMO.DLS.Properties;
using System.IO;
using DYMO.DLS.Common;

namespace VelreVio
{
    #region IVelreVio COM Interface

    /// <summary>
    /// DYMO Add-in UI interface declaration
    /// </summary>
    [ComVisible(true)]
    [Guid("29EC9B04-7B6E-4b04-9E7D-C56C4BC32C5E")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IVelreVio
    {
        /// <summary>
        /// Clear all address entries.
        /// </summary>
        [DispId(1)]
        void ClearAllAddressEntries();

        /// <summary>
        /// Add one address entry to the address list.
        /// </summary>
        /// <param name="aAddress"> the address string.</param>
        [DispId(2)]
        void AddAddressEntry(string aAddress);

        // Number of address entries.
        [DispId(3)]
        long GetAddressEntryCount();

        // Address entry by index.
        [DispId(4)]
        string GetAddressEntry(int index);

        [DispId(5)]
        bool AddressFixAddressList();

        #region Event Handling

        [DispId(7)]
        event GetAvailableFieldsEventHandler OnGetAvailableFields;

        [DispId(8)]
        event GetDefaultDataFormatsEventHandler OnGetDefaultDataFormats;

        [DispId(9)]
        event ConfigChangedEventHandler OnConfigurationChanged;

        [DispId(10)]
        event ConfigDataFormatChangedEventHandler OnConfigurationDataFormatChanged;

        [DispId(20)]
        event AddinUIHelpEventHandler OnAddinUIHelp;

        [DispId(21)]
        event AddinUIShownEventHandler OnAddinUIShown;

        [DispId(22)]
        event AddinUIClosedEventHandler OnAddinUIClosed;

        [DispId(23)]
        event AddinConfigUIShownEventHandler OnAddinConfigUIShown;

        [DispId(24)]
        event AddinConfigUIClosedEventHandler OnAddinConfigUIClosed;

        #endregion Event Handling
    }

    #endregion IVelreVio COM Interface

    #region IIxbeTixUI COM Interface

    /// <summary>
    /// DYMO ACT Dialog UI Interface Declaration.
    /// </summary>
    [ComVisible(true)]
    [Guid("599E0010-6652-4f41-8418-0A10FB5604BC")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IIxbeTixUI : IVelreVio
    {
        /// <summary>  
        /// Initialize the DYMO Add-in UI Object.
        /// </summary>
        /// <param name="addinName"> Addin Registry Key Name.</param>
        /// <param name="addinDisplayName"> Add-in Display name.</param>
        /// <param name="initParams"> Add-in shared initializing parameters.</param>
        /// <returns> initializing result.</returns>
        [DispId(101)]
        bool Initialize(string addinName, string addinDisplayName, VelreVioInitParams initParams);

        /// <summary>  
        /// Initialize the DYMO ACT Sidekick Dialog Object.
        /// </summary>
        /// <param name="addinName"> Addin Registry Key Name.</param>
        /// <param name="addinDisplayName"> Add-in Display name.</param>
        /// <param name="initParams"> ACT Sidekick dialog shared initializing parameters.</param>
        /// <returns> initializing result.</returns>
        [DispId(102)]
        bool ActAddinInitialize(string addinName, string addinDisplayName, VelreVioInitParams initParams);

        [DispId(103)]
        void Uninitialize();

        #region Configuration Properties/Function etc

        [DispId(104)]
        int DymoPrinterCount { get; }

        [DispId(105)]
        bool ConfigureAddin(bool bCenterOnParent, int parentWndPosX, int parentWndPosY, int parentWndWidth, int parentWndHeight);

        [DispId(106)]
        bool IsConfigured { get; }

        [DispId(107)]
        IVelreVioConfiguration Configuration { get; }

        #endregion Configuration Properties/Function etc

        #region ACT! Sidekick Dialog Interfaces

        /// <summary>  
        /// Call to open the DYMO ACT Sidekick Dialog.
        /// </summary>
        /// <param name="bCenterOnParent"> Dialog start position.</param>
        /// <param name="parentWndPosX"> Parent Window's X position.</param>
        /// <param name="parentWndPosY"> Parent Window's Y position.</param>
        /// <param name="parentWndWidth"> Parent Window's width.</param>
        /// <param name="parentWndHeight"> Parent Window's height.</param>
        /// <param name="bUseHistoryText"> Add-in actrecord history text use sign.</param>
        /// <param name="historyText"> Add-in actrecord history text.</param>
        /// <returns> Show dialog result.</returns>
        [DispId(108)]
        bool ActAddinShowModal(bool bCenterOnParent, int parentWndPosX, int parentWndPosY, int parentWndWidth, int parentWndHeight, out bool bUseHistoryText, out string historyText);

        #endregion ACT! Sidekick Dialog Interfaces

        #region Print Formatted Address
        /// <summary>
        /// Print formatted address, the addinDlg must be configured.
        /// </summary>
        /// <param name="copies">Print copies.</param>
        /// <returns> Success or not.</returns>
        [DispId(109)]
        bool PrintAddressList(int copies);
        #endregion Print Formatted Address
    }

    #endregion IIxbeTixUI COM Interface

    /// <summary>
    /// Implementation of IVelreVio & IIxbeTixUI
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("29EC9B04-7B6E-4b04-9E7D-C56C4BC32C5E")] //{29EC9B04-7B6E-4b04-9E7D-C56C4BC32C5E}
    [ComSourceInterfaces(typeof(IVelreVioEvents))]
    [ComDefaultInterface(typeof(IVelreVio))]
    public class VelreVio : IIxbeTixUI
    {
        #region Consts

        // Log file folder name.
        private const string DYMO_ADDIN_LOGFILE_PATH = @"DYMO\Addins";
        // Log file name.
        private const string DYMO_ADDIN_LOGFILE_POSTFIX = "DYMOAddins.log";
        // Max log file size.
        private const int DYMO_MAX_LOGFILE_SIZE = 1048576;

        private const int _ctACTAddinTag = 240; //ACT! Sidekick Addin tag: 240

        #endregion Consts

        #region Internal Class

        /// <summary>
        /// The label and the field name map.
        /// </summary>
        private class DataSourceRec
        {
            private IDLSLabelObject _labelObject;
            private DLSTextDataList _dataList;

            public DataSourceRec(IDLSLabelObject labelObject)
            {
                _labelObject = labelObject;
                _dataList = new DLSTextDataList();
            }

            public IDLSLabelObject LabelObject
            {
                get { return _labelObject; }
            }

            public IDLSTextDataList DataList
            {
                get { return _dataList; }
            }
        }

        #endregion Internal Class

        private string _addinName;
        private string _addinDisplayName;

        private bool _useDataFormats = false;
        private bool _showPasteBtn = false;
        private bool _useActCtrls = false;
        private bool _allowQuickPrintConfig = false;

        private VelreVioConfiguration _addinConfig;    //addin configuration
        private DLSTextDataList _dataList;  //address list data
        private AddinUIDlg _addinDlg = null;  // addin UI dialog
        private DLSPrinterList _printers = null;  // printers list of the host system

        // Track usage
        private bool _trackUsage;
        private DataTrackingSession _uiPrintDataTrackingSession;
        private DataTrackingSession _quickPrintDataTrackingSession;

        private DLSLabelList _labelTemplates = null;

        private bool _isRightToLeft = false; // right to left language

        private string _assemblyManifest; // manifest file name for this assembly.

        private bool _initResult = false; //flag for init result

        private bool _isConfigured = false;

        private ConfigDlg _configDlg = null;  // configuration dialog

        private AddressFixer _addressFixer = null;  // address fixer

        #region Constructors/Destructors

        /// <summary>
        /// Constructor
        /// </summary>
        public VelreVio()
        {
            var thisAssembly = Assembly.GetExecutingAssembly();
            _assemblyManifest = thisAssembly.Location + ".manifest";
            SetupLogging();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~VelreVio()
        {
            // The finaliser calls this because the COM host does not always call Uninitialize.
            // Running it twice is harmless, since each session is set to null once it is disposed.
            Uninitialize();
        }

        #endregion Constructors/Destructors

        #region Logging

        /// <summary>
        /// Enables trace logging
        /// </summary>
        public static void SetupLogging()
        {
            string hostProcess = System.Diagnostics.Process.GetCurrentProcess().ProcessName;

            // Delete old logging file
            string traceLogPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DYMO_ADDIN_LOGFILE_PATH);
            // Each host process gets its own log file, named with the process name as a prefix.
            traceLogPath = System.IO.Path.Combine(traceLogPath, string.Format("{0}_{1}", hostProcess, DYMO_ADDIN_LOGFILE_POSTFIX));

            if (File.Exists(traceLogPath))
            {
                FileInfo fi = new FileInfo(traceLogPath);
                // The log is deleted only when it exceeds 1 MiB (1048576 bytes) and is not
                // read-only. A failed delete is ignored, and the listener then keeps appending to
                // the old file.
                if (fi.Length > DYMO_MAX_LOGFILE_SIZE && fi.IsReadOnly == false)
                {
                    try
                    {
                        fi.Delete();
                    }
                    catch { }
                }
            }

            Trace.AutoFlush = true;
            // The listener is added once, however many instances are constructed.
            if (Trace.Listeners[System.IO.Path.GetFileName(traceLogPath)] == null)
            {
                Trace.Listeners.Add(new TextWriterTraceListener(traceLogPath)
                {
                    Name = System.IO.Path.GetFileName(traceLogPath),
                    TraceOutputOptions = TraceOptions.ThreadId | TraceOptions.DateTime
                });
            }

            Trace.TraceInformation("DYMO Addin Log Initialized - {0}", Assembly.GetExecutingAssembly().GetName().Version);
        }

        #endregion Logging

        #region Utilities

        /// <summary>
        /// Show no printer error message.
        /// </summary>
        private void ShowNoPrinterError()
        {
            MessageBox.Show(StringResources.PrinterRequired, _addinDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        #endregion Utilities

        #region IVelreVio COM Interface

        /// <summary>
        /// Initialize the DYMO Add-in UI Object.
        /// </summary>
        /// <param name="addinName"> Addin Registry Key Name.</param>
        /// <param name="addinDisplayName"> Add-in Display name.</param>
        /// <param name="initParams"> Add-in shared initializing parameters.</param>
        /// <returns> initializing result.</returns>
        public bool Initialize(string addinName, string addinDisplayName, VelreVioInitParams initParams)
        {
            Trace.TraceInformation(string.Format("Initializing VelreVio for {0}", addinName));
            // The activation context from the assembly manifest, when present, stays active for
            // the whole call and is released in finally. Every COM entry point below repeats this
            // pattern.
            ActivationContextHelper activeHelper = null;
            if (System.IO.File.Exists(_assemblyManifest))
            {
                activeHelper = new ActivationContextHelper(_assemblyManifest);
            }
            try
            {
                // Visual styles and language selection happen before any dialog object is created,
                // so the dialogs pick them up.
                System.Windows.Forms.Application.EnableVisualStyles();

                DYMO.DLS.Properties.Settings.Default.SelectLanguage();
                Dls8UpgradeManager.Upgrade();
                DLSFirstrun.InitMRUFiles(false);

                _addinName = addinName;
                _addinDisplayName = addinDisplayName;
                _useDataFormats = initParams.useDataFormats;
                _showPasteBtn = initParams.showPasteBtn;
                _allowQuickPrintConfig = initParams.allowQuickPrintConfig;
                // It is reset here so that only ActAddinInitialize turns the ACT controls on.
                _useActCtrls = false;
                _isRightToLeft = System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
                _addinConfig = new VelreVioConfiguration(addinName);
                // IsConfigured reflects whether a saved configuration could be read.
                _isConfigured = _addinConfig.ReadConfig();
                _dataList = new DLSTextDataList();
                _addinDlg = new AddinUIDlg(addinDisplayName);
                _printers = new DLSPrinterList();
                _trackUsage = DataTrackingSettings.Default.IsDataTrackingEnabled;
                // test printers is available
                if (DLSPrinterList.Printers.Count() == 0)
                {
                    if (initParams.showNoPrinterError)
                    {
                        ShowNoPrinterError();
                    }
                    _initResult = false;
                }
                else
                {
                    _initResult = true;
                }
                Trace.TraceInformation(string.Format("Initialization Complete VelreVio for {0}", addinName));
                return _initResult;
            }
            finally
            {
                if (activeHelper != null)
                {
                    activeHelper.Dispose();
                }
            }
        }

        /// <summary>
        /// Initialize the DYMO ACT Sidekick Dialog Object.
        /// </summary>
        /// <param name="addinName"> Addin Registry Key Name.</param>
        /// <param name="addinDisplayName"> Add-in Display name.</param>
        /// <param name="initParams"> ACT Sidekick dialog shared initializing parameters.</param>
        /// <returns> initializing result.</returns>
        public bool ActAddinInitialize(string addinName, string addinDisplayName, VelreVioInitParams initParams)
        {
            if (Initialize(addinName, addinDisplayName, initParams))
            {
                // Set only after a successful Initialize. On failure it stays false.
                _useActCtrls = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Release resources. Should be called from COM caller (ACT) when released but since it is not always called use destructor also.
        /// </summary>
        public void Uninitialize()
        {
            ActivationContextHelper activeHelper = null;
            if (System.IO.File.Exists(_assemblyManifest))
            {
                activeHelper = new ActivationContextHelper(_assemblyManifest);
            }

            try
            {
                if (_uiPrintDataTrackingSession != null)
                {
                    _uiPrintDataTrackingSession.Dispose();
                    _uiPrintDataTrackingSession = null;
                }

                if (_quickPrintDataTrackingSession != null)
                {
                    _quickPrintDataTrackingSession.Dispose();
                    _quickPrintDataTrackingSession = null;
                }
            }
            catch (System.Exception aex)
            {
                Trace.TraceError(aex.Message);
            }
            finally
            {
                if (activeHelper != null)
                {
                    activeHelper.Dispose();
                }
            }
        }

        /// <summary>
        /// The number of installed DYMO label printers.
        /// Note: this functionality is added by ACT!, please check DLSPrinterList.Printers.Count() for more information.
        /// </summary>
        public int DymoPrinterCount
        {
            get
            {
                ActivationContextHelper activeHelper = null;
                if (System.IO.File.Exists(_assemblyManifest))
                {
                    activeHelper = new ActivationContextHelper(_assemblyManifest);
                }

                try
                {
                    return DLSPrinterList.Printers.Count();
                }
                finally
                {
                    if (activeHelper != null)
                    {
                        activeHelper.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Whether configuration has been done or not.
        /// </summary>
        public bool IsConfigured
        {
            get
            {
                return _isConfigured;
            }
        }

        /// <summary>
        /// Get Add-in Config.
        /// </summary>
        /// <returns></returns>
        private VelreVioConfiguration GetAddinUIConfig()
        {
            ActivationContextHelper activeHelper = null;
            if (System.IO.File.Exists(_assemblyManifest))
            {
                activeHelper = new ActivationContextHelper(_assemblyManifest);
            }

            try
            {
                // Default data formats are requested from the host only once, while the list is
                // empty, and the first format is then selected when none is set.
                if (_useDataFormats == true && _addinConfig.DataFormatList.Count == 0)
                {
                    //Make sure event handler has not null
                    if (OnGetDefaultDataFormats != null)
                    {
                        OnGetDefaultDataFormats(_addinConfig);
                    }

                    //Make sure there is data format list
                    if (_addinConfig.DataFormat == null && _addinConfig.DataFormatList.Count > 0)
                    {
                        _addinConfig.DataFormat = _addinConfig.DataFormatList.GetDataFormat(0);
                    }
                }
                return _addinConfig;
            }
            finally
            {
                if (activeHelper != null)
                {
                    activeHelper.Dispose();
                }
            }            
        }

        /// <summary>
        /// Access to Addin User Configuration.
        /// </summary>
        public IVelreVioConfiguration Configuration
        {
            get
            {
                return GetAddinUIConfig();
            }
        }

        /// <summary>
        /// Called to add an event handler for OnGetAvailableFieldsEvent to the DYMO Add-in.
        /// </summary>
        public event GetAvailableFieldsEventHandler OnGetAvailableFields;

        /// <summary>
        /// Called to add an event handler for OnGetDefaultDataFormatsEvent to the DYMO Add-in.
        /// </summary>
        public event GetDefaultDataFormatsEventHandler OnGetDefaultDataFormats;

        /// <summary>
        /// Called to add an event handler for OnConfigurationChanged to the DYMO Add-in.
        /// </summary>
        public event ConfigChangedEventHandler OnConfigurationChanged;

        /// <summary>
        /// Called to add an event handler for OnConfigurationDataFormatChanged to the DYMO Add-in.
        /// </summary>
        public event ConfigDataFormatChangedEventHandler OnConfigurationDataFormatChanged;

        /// <summary>
        /// Called to add an event handler for OnAddinUIHelp to the DYMO Add-in.
        /// </summary>
        public event AddinUIHelpEventHandler OnAddinUIHelp;

        /// <summary>
        /// Called to add an event handler for OnAddinUIShown to the DYMO Add-in.
        /// </summary>
        public event AddinUIShownEventHandler OnAddinUIShown;

        /// <summary>
        /// Called to add an event handler for OnAddinUIClosed to the DYMO Add-in.
        /// </summary>
        public event AddinUIClosedEventHandler OnAddinUIClosed;

        /// <summary>
        /// Called to add an event handler for OnAddinConfigUIShown to the DYMO Add-in.
        /// </summary>
        public event AddinConfigUIShownEventHandler OnAddinConfigUIShown;

        /// <summary>
        /// Called to add an event handler for OnAddinConfigUIClosed to the DYMO Add-in.
        /// </summary>
        public event AddinConfigUIClosedEventHandler OnAddinConfigUIClosed;

        #endregion IVelreVio COM Interface

        #region Addin configuration

        private bool AreDataFormatsDifferent(IDataFormat format1, IDataFormat format2)
        {
            // Two distinct references with the same element sequence are treated as equal. Formats
            // of different lengths, or with one side null, count as different.
            bool result = (format1 != format2);
            if (result && format1 != null && format2 != null && format1.Format.Count == format2.Format.Count)
            {
                int i;
                for (i = 0; i < format1.Format.Count; i++)
                {
                    IFormatElement formatElement1 = format1.Format.GetFormatElement(i);
                    IFormatElement formatElement2 = format2.Format.GetFormatElement(i);
                    if (formatElement1.ElementType != formatElement2.ElementType ||
                        formatElement1.ElementData != formatElement2.ElementData)
                    {
                        break;
                    }
                }

                // The loop runs to the end only when every element matches, so i equals Count only
                // when the formats are equal.
                result = (i != format1.Format.Count);
            }

            return result;
        }

        /// <summary>
        /// Show the configuration dialog modally.
        /// </summary>
        /// <param name="bCenterOnParent"> Center the dialog on the parent window.</param>
        /// <param name="parentWndPosX"> Parent Window's X position.</param>
        /// <param name="parentWndPosY"> Parent Window's Y position.</param>
        /// <param name="parentWndWidth"> Parent Window's width.</param>
        /// <param name="parentWndHeight"> Parent Window's height.</param>
        /// <returns> True if user clicked OK else false.</returns>
        public bool ConfigureAddin(bool bCenterOnParent, int parentWndPosX, int parentWndPosY, int parentWndWidth, int parentWndHeight)
        {
            Trace.TraceInformation("Enter ConfigureAddin");

            ActivationContextHelper activeHelper = null;
            if (System.IO.File.Exists(_assemblyManifest))
            {
                activeHelper = new ActivationContextHelper(_assemblyManifest);
            }
            try
            {
                // test printers is available
                if (DymoPrinterCount == 0)
                {
                    ShowNoPrinterError();
                    return false;
                }

                // create the configuration dialog.
                if (_configDlg == null)
                {
                    _configDlg = new ConfigDlg(_addinDisplayName);
                }

                // Center parent window if need
                if (bCenterOnParent)
                {
                    _configDlg.StartPosition = FormStartPosition.Manual;
                    _configDlg.Left = parentWndPosX + (parentWndWidth - _configDlg.Width) / 2;
                    _configDlg.Top = parentWndPosY + (parentWndHeight - _configDlg.Height) / 2;
                }
                else
                {
                    _configDlg.StartPosition = FormStartPosition.CenterScreen;
                }

                if (_useDataFormats == true && _addinConfig.DataFormatList.Count == 0)
                {
                    //Make sure event handler has not null
                    if (OnGetDefaultDataFormats != null)
                    {
                        OnGetDefaultDataFormats(_addinConfig);
                    }

                    //Make sure there is data format list
                    if (_addinConfig.DataFormat == null && _addinConfig.DataFormatList.Count > 0)
                    {
                        _addinConfig.DataFormat = _addinConfig.DataFormatList.GetDataFormat(0);
                    }
                }
                _configDlg.InitDialog(
                    _addinConfig,
                    _useDataFormats,
                    _allowQuickPrintConfig,
                    delegate
                    {
                        if (OnGetAvailableFields != null)
                        {
                            OnGetAvailableFields(_addinConfig);
                        }
                    },
                    delegate(AddinUIHelpEventSource helpEventSource, ref int helpContextID)
                    {
                        if (OnAddinUIHelp != null)
                        {
                            OnAddinUIHelp(helpEventSource, out helpContextID);
                        }
                    },
                    delegate(Form configUIDlg)
                    {
                        if (OnAddinConfigUIShown != null)
                        {
                            OnAddinConfigUIShown(configUIDlg.Handle);
                        }
                    },
                    delegate(Form configUIDlg)
                    {
                        if (OnAddinConfigUIClosed != null)
                        {
                            OnAddinConfigUIClosed(configUIDlg.Handle);
                        }
                    });

                //Get the data format before config dialog show
                IDataFormat oldDataFormat = _addinConfig.DataFormat;
                if (_configDlg.ShowDialog() == DialogResult.OK)
                {
                    IDataFormat newDataFormat = _addinConfig.DataFormat;
                    if (AreDataFormatsDifferent(oldDataFormat, newDataFormat) && OnConfigurationDataFormatChanged != null)
                    {
                        OnConfigurationDataFormatChanged(_addinConfig);
                    }
                    // Fire event
                    if (OnConfigurationChanged != null)
                    {
                        OnConfigurationChanged(_addinConfig);
                    }
                    if (!_isConfigured)
                    {
                        _isConfigured = true;
                    }
                    return true;
                }
                return false;
            }
            finally
            {
                if (activeHelper != null)
                {
                    activeHelper.Dispose();
                }
                Trace.TraceInformation("Exit ConfigureAddin");
            }
        }
        #endregion Addin configuration

        #region Helper functions

        /// <summary>
        /// Clear all strings from the address dataset.
        /// </summary>
        public void ClearAllAddressEntries()
        {
            _dataList.Clear();
        }

        /// <summary>
        /// Store one address string into the string list. Empty lines are skipped and each line is trimmed.
        /// </summary>
        /// <param name="addressTextBlock">Address string.</param>
        public void AddAddressEntry(string addressTextBlock)
        {
            List<string> lines = Tools.SeparateStringToLines(addressTextBlock);
            string address = string.Empty;

            // Every line except the last ends with CRLF, so the address never ends with a trailing
            // newline. A blank last line can still leave a trailing CRLF from the line before it.
            for (int i = 0; i < lines.Count - 1; i++)
            {
                if (!string.IsNullOrEmpty(lines[i]))
                {
                    address += lines[i].Trim() + "\r\n";
                }
            }

            // Add last line with out "\r\n"
            if (lines.Count > 0 && !string.IsNullOrEmpty(lines[lines.Count - 1]))
            {
                address += lines[lines.Count - 1].Trim();
            }

            // An input made only of empty lines adds nothing, so the count is unchanged.
            if (!string.IsNullOrEmpty(address))
            {
                _dataList.AddTextData(address);
            }

            Trace.TraceInformation("Address entry added");
        }


        /// <summary>
        /// Get the address entry count.
        /// </summary>
        /// <returns></returns>
        public long GetAddressEntryCount()
        {
            return _dataList.Count;
        }

        /// <summary>
        /// Get address entry by index.
        /// </summary>
        /// <param name="index">the index of the address entry.</param>
        /// <returns></returns>
        public string GetAddressEntry(int index)
        {
            return _dataList.GetTextData(index);
        }

        /// <summary>
        /// Fix address list.
        /// </summary>
        public bool AddressFixAddressList()
        {
            ActivationContextHelper activeHelper = null;
            if (System.IO.File.Exists(_assemblyManifest))
            {
                activeHelper = new ActivationContextHelper(_assemblyManifest);
            }

            try
            {
                var isFixed = false;
                try
                {
                    if (_addressFixer == null)
                    {
                        var aAddressFixerSettings = global::DYMO.DLS.AddressFixerSettings.Default;
                        _addressFixer = new AddressFixer(
                            aAddressFixerSettings.Standardization,
                            aAddressFixerSettings.LeaveOutPunctuation,
                            aAddressFixerSettings.MixCaseDict); //Save Plugin mix case settings to AddressFixer
                    }

                    // More than one address goes through the list fixer, exactly one goes through
                    // the single-address fixer, and an empty list leaves isFixed false.
                    if (_dataList.Count > 1)
                    {
                        //Address list data
                        List<string> fixedAddressList = new List<string>(AddinUIDlg.FixAddressList(null, _addressFixer, _dataList.Records));

                        // The fixer result is written back only when its count matches what is
                        // expected, so addresses are never shifted to the wrong index. Up to 10
                        // addresses must all come back; above 10 exactly 10 must come back, and
                        // only the first 10 entries are replaced.
                        if (((_dataList.Count <= 10) && (fixedAddressList.Count == _dataList.Count)) ||
                            ((_dataList.Count > 10) && (fixedAddressList.Count == 10)))
                        {
                            for (int i = 0; i < fixedAddressList.Count; i++)
                            {
                                _dataList.SetTextData(i, fixedAddressList[i]);
                            }
                            isFixed = true;
                        }

                    }
                    else if (_dataList.Count > 0)
                    {
                        //Address text data
                        string fixedSingleAddress = AddinUIDlg.FixAddress(_addressFixer, _dataList.GetTextData(0));
                        if (!string.IsNullOrEmpty(fixedSingleAddress))
                        {
                            _dataList.SetTextData(0, fixedSingleAddress);
                            isFixed = true;
                        }
                    }
                }
                catch (System.Exception aex)
                {
                    Trace.TraceError(aex.Message);
                    isFixed = false;
                }
                return isFixed;
            }
            finally
            {
                if (activeHelper != null)
                {
                    activeHelper.Dispose();
                }
            }

        }

        #endregion Helper functions

        #region Printing

        /// <summary>
        /// Check addin configuration.
        /// </summary>
        /// <param name="addinDisplayName"> addin display name.</param>
        /// <param name="config"> Addin Configuration.</param>
        /// <param name="printers"> Printer list.</param>
        /// <param name="labelTemplates"> Label template list.</param>
        /// <param name="addinPrinter"> Addin used printer.</param>
        /// <param name="addinLabel"> Addin used label file.</param>
        /// <param name="showConfigDlg"> show config dialog call back.</param>
        /// <returns>check result.</returns>
        [ComVisible(false)]
        internal static bool CheckAddinConfiguration(string addinDisplayName, VelreVioConfiguration config,
            ref DLSPrinterList printers, ref DLSLabelList labelTemplates,
            ref IDLSPrinter addinPrinter, ref IDLSLabel addinLabel, ShowConfigDialogDelegate showConfigDlg)
        {
            Trace.TraceInformation("Enter CheckAddinConfiguration");
            try
            {
                string printerName = string.Empty;
                if (addinPrinter == null)
                {
                    if (config != null)
                    {
                        printerName = config.PrinterName;
                    }
                    if (printers == null)
                    {
                        printers = new DLSPrinterList();
                    }
                    if (!string.IsNullOrEmpty(printerName))
                    {
                        addinPrinter = printers.PrinterByName(printerName);
                    }
                }

                printers.Refresh();
                // if no online printer, ask user to config again
                if (addinPrinter != null && !addinPrinter.IsOnline && printers.Count > 1)
                {
                    if (string.IsNullOrEmpty(printerName))
                    {
                        printerName = StringResources.PrinterName;
                    }
                    DialogResult result = MessageBox.Show(printerName + " " + StringResources.PrinterOffline,
                                                          addinDisplayName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    if (result == DialogResult.Yes)
                    {
                        if (showConfigDlg != null)
                        {
                            if (!showConfigDlg(ref addinPrinter))
                            {
                                addinPrinter = null;
                            }
                        }
                    }
                    else if (result == DialogResult.Cancel)
                    {
                        addinPrinter = null;
                    }
                }

                // This covers a printer that was never configured, one that cannot be found by
                // name, and one dropped by the offline prompt. When printerName is empty, the
                // message starts with a bare space.
                if (addinPrinter == null)
                {
                    DialogResult result = MessageBox.Show(printerName + " " + StringResources.PrinterUnavailable,
                        addinDisplayName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    if (result == DialogResult.Yes)
                    {
                        if (showConfigDlg != null)
                        {
                            if (!showConfigDlg(ref addinPrinter))
                            {
                                addinPrinter = null;
                            }
                        }
                    }
                    else if (result == DialogResult.Cancel)
                    {
                        addinPrinter = null;
                    }
                }

                // Reaching this point without a printer means the user declined or cancelled every
                // prompt, so printing is abandoned.
                if (addinPrinter == null)
                {
                    MessageBox.Show(StringResources.PrintError_Config, addinDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }

                // Only names from the configuration that still exist on the chosen label are kept,
                // so a template change cannot bind fields to objects that no longer exist.
                List<string> objectNameList = new List<string>();
                if (addinLabel != null)
                {
                    if (addinLabel.IsSupportedByPrinter(addinPrinter))
                    {
                        // make current addinLabel has the same object names as config object name list
                        for (int i = 0; i < config.ObjectNameList.Count; i++)
                        {
                            if (addinLabel.LabelObjectList.LabelObjectByName(config.ObjectNameList.ObjectName(i)) != null)
                            {
                                objectNameList.Add(config.ObjectNameList.ObjectName(i));
                            }
                        }
                    }
                    else
                    {
                        addinLabel = null;
                    }
                }

                if (addinLabel == null)
                {
                    string labelFileName = string.Empty;
                    if (config != null)
                    {
                        labelFileName = config.LabelFileName;
                    }
                    if (!string.IsNullOrEmpty(labelFileName))
                    {
                        // The loaded label is used without a null check, so LoadDLSSDKLabel is
                        // expected to return a label for any non-empty file name.
                        addinLabel = DLSSDKClassFactory.LoadDLSSDKLabel(labelFileName);
                        if (addinLabel.IsSupportedByPrinter(addinPrinter))
                        {
                            // make current addinLabel has the same object names as config object name list
                            for (int i = 0; i < config.ObjectNameList.Count; i++)
                            {
                                if (addinLabel.LabelObjectList.LabelObjectByName(config.ObjectNameList.ObjectName(i)) != null)
                                {
                                    objectNameList.Add(config.ObjectNameList.ObjectName(i));
                                }
                            }
                        }
                        else
                        {
                            addinLabel = null;
                        }
                    }
                }

                // As a fallback, the first installed template that the printer supports and that
                // has at least one text object is chosen.
                if (addinLabel == null)
                {
                    if (labelTemplates == null)
                    {
                        labelTemplates = new DLSLabelList();
                    }

                    for (int i = 0; i < labelTemplates.Count; i++)
                    {
                        IDLSLabel labelFile = labelTemplates.Label(i);
                        if (labelFile.IsSupportedByPrinter(addinPrinter))
                        {
                            for (int j = 0; j < labelFile.LabelObjectList.Count; j++)
                            {
                                IDLSLabelObject labelObject = labelFile.LabelObjectList.LabelObject(j);
                                if (labelObject.Type == DLSLabelObjectType.eText)
                                {
                                    addinLabel = labelFile;
                                    break;
                                }
                            }
                            if (addinLabel != null)
                            {
                                break;
                            }
                        }
                    }
                }

                // No valid label, report the error
                if (addinLabel != null)
                {
                    // make sure we have fields
                    if (objectNameList.Count == 0)
                    {
                        PickDefaultLabelObjects(addinLabel, objectNameList);
                    }

                    // refresh objectNameList
                    config.ObjectNameList.Clear();
                    for (int i = 0; i < objectNameList.Count; i++)
                    {
                        config.ObjectNameList.AddObjectName(objectNameList[i]);
                    }
                }
                else
                {
                    MessageBox.Show(StringResources.PrintError_LabelFile, addinDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(e.ToString());
                // The exception is logged and thrown again, so callers still see the failure.
                // Rethrowing this way resets the stack trace.
                throw e;
            }

            Trace.TraceInformation("Exit CheckAddinConfiguration - return true");
            return true;
        }

        /// <summary>
        /// Kept apart from CheckAddinConfiguration so that compiling it does not load ConfigDlg,
        /// whose WPF fields cannot be loaded where there is no WPF (Mono).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PickDefaultLabelObjects(IDLSLabel label, List<string> objectNames)
        {
            ConfigDlg.PickDefaultLabelObjects(label, objectNames);
        }

        /// <summary>
        /// Print labels.
        /// </summary>
        /// <param name="printJobTitle"> Print job title.</param>
        /// <param name="config"> Addin Configuration.</param>
        /// <param name="printer"> Printer to print on.</param>
        /// <param name="labelFile"> Label file to print.</param>
        /// <param name="copies"> Print copies.</param>
        /// <returns>Print operation result.</returns>
        [ComVisible(false)]
        internal static bool PrintLabels(string printJobTitle, VelreVioConfiguration config, IDLSPrinter printer, IDLSLabel labelFile, DLSTextDataList dataList, int copies, bool isRightToLeft, DataTrackingSession dataTrackingSession)
        {
            Trace.TraceInformation("Enter PrintLabels");
            try
            {
                if (config == null || printer == null || labelFile == null)
                {
                    return false;
                }

                //bind label with the address data
                List<DataSourceRec> sourceList = new List<DataSourceRec>();
                // Configured object names are bound in configuration order. A name with no
                // matching object on the label is skipped silently.
                if (config.ObjectNameList.Count > 0)
                {
                    IDLSLabelObjectList objectList = labelFile.LabelObjectList;
                    for (int i = 0; i < config.ObjectNameList.Count; i++)
                    {
                        string name = config.ObjectNameList.ObjectName(i);
                        for (int j = 0; j < objectList.Count; j++)
                        {
                            IDLSLabelObject labelObject = objectList.LabelObject(j);
                            if (labelObject.Name == name)
                            {
                                sourceList.Add(new DataSourceRec(labelObject));
                                break;
                            }
                        }
                    }
                }
                else
                {
                    IDLSLabelObjectList labelObjectList = labelFile.LabelObjectList;
                    if (labelObjectList != null)
                    {
                        // first variable text object
                        for (int i = 0; i < labelObjectList.Count; i++)
                        {
                            IDLSLabelObject labelObject = labelObjectList.LabelObject(i);
                            if (labelObject.Type == DLSLabelObjectType.eText &&
                                labelObject.IsVariable)
                            {
                                sourceList.Add(new DataSourceRec(labelObject));
                                break;
                            }
                        }

                        // first variable object
                        if (sourceList.Count == 0)
                        {
                            for (int i = 0; i < labelObjectList.Count; i++)
                            {
                                IDLSLabelObject labelObject = labelObjectList.LabelObject(i);
                                if (labelObject.IsVariable)
                                {
                                    sourceList.Add(new DataSourceRec(labelObject));
                                    break;
                                }
                            }
                        }

                        // first text object
                        if (sourceList.Count == 0)
                        {
                            for (int i = 0; i < labelObjectList.Count; i++)
                            {
                                IDLSLabelObject labelObject = labelObjectList.LabelObject(i);
                                if (labelObject.Type == DLSLabelObjectType.eText)
                                {
                                    sourceList.Add(new DataSourceRec(labelObject));
                                    break;
                                }
                            }
                        }
                    }
                }

                // clear data source first before print
                labelFile.ClearDataSources();
                if (dataList != null)
                {
                    // With no bound label object, the data sources stay cleared and the label
                    // prints without address data.
                    int recordCount = sourceList.Count;
                    if (recordCount > 0)
                    {
                        // Fil data list into data record
                        for (int i = 0; i < dataList.Count; i++)
                        {
                            // Addresses are dealt round-robin across the bound label objects, so
                            // each object gets every recordCount-th address. Example: 5 addresses
                            // and 2 objects give object 0 addresses 0, 2 and 4, and object 1
                            // addresses 1 and 3.
                            sourceList[i % recordCount].DataList.AddTextData(dataList.GetTextData(i));
                        }

                        foreach (DataSourceRec dataSourceRec in sourceList)
                        {
                            labelFile.AddTextDataSource(dataSourceRec.LabelObject, dataSourceRec.DataList);
                        }
                    }
                }

                DLSPrinterTray printTray;
                switch (config.TwinTurboTray)
                {
                    case LabelWriterTwinTurboTray.TwinTurboLeftTray:
                        printTray = DLSPrinterTray.eTwinTurboLeft;
                        break;
                    case LabelWriterTwinTurboTray.TwinTurboRightTray:
                        printTray = DLSPrinterTray.eTwinTurboRight;
                        break;
                    default:
                        printTray = DLSPrinterTray.eAutoSelect;
                        break;
                }

                if (labelFile.PrintOnTray(printJobTitle, printer, printTray, copies, isRightToLeft))
                {
                    if (dataTrackingSession != null)
                    {
                        // The tracked label count is copies times the address count. Example: 3
                        // copies of 4 addresses track 12 labels. This line assumes dataList is not
                        // null whenever printing succeeds.
                        dataTrackingSession.TrackPrinting(printer.DriverName, printer.IsLocal, labelFile.LabelID, copies * dataList.Count);
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(e.ToString());
                throw e;
            }
            Trace.TraceInformation("Exit PrintLabels");
            // Reached only when PrintOnTray reports failure. Early exits for null arguments return
            // false without writing the exit trace.
            return false;
        }

        /// <summary>
        /// Add-in UI UI first run, UI need to be reconfiged.
        /// </summary>
        private bool FirstRunProcessing()
        {
            // create the configuration dialog.
            if (_configDlg == null)
            {
                _configDlg = new ConfigDlg(_addinDisplayName);
            }

            if (_useDataFormats == true && _addinConfig.DataFormatList.Count == 0)
            {
                //Make sure event handler has not null
                if (OnGetDefaultDataFormats != null)
                {
                    OnGetDefaultDataFormats(_addinConfig);
                }

                //Make sure there is data format list
                if (_addinConfig.DataFormat == null && _addinConfig.DataFormatList.Count > 0)
                {
                    _addinConfig.DataFormat = _addinConfig.DataFormatList.GetDataFormat(0);
                }
            }
            _configDlg.InitDialog(
                _addinConfig,
                _useDataFormats,
                _allowQuickPrintConfig,
                delegate
                {
                    if (OnGetAvailableFields != null)
                    {
                        OnGetAvailableFields(_addinConfig);
                    }
                },
                delegate(AddinUIHelpEventSource helpEventSource, ref int helpContextID)
                {
                    if (OnAddinUIHelp != null)
                    {
                        OnAddinUIHelp(helpEventSource, out helpContextID);
                    }
                },
                delegate(Form configUIDlg)
                {
                    if (OnAddinConfigUIShown != null)
                    {
                        OnAddinConfigUIShown(configUIDlg.Handle);
                    }
                },
                delegate(Form configUIDlg)
                {
                    if (OnAddinConfigUIClosed != null)
                    {
                        OnAddinConfigUIClosed(configUIDlg.Handle);
                    }
                });
            // On first run the configuration is filled with the dialog's default settings without
            // the dialog ever being shown.
            _configDlg.GetDefaultSettings(_addinConfig);

            return true;
        }

        /// <summary>
        /// Print the configured address to the printer.
        /// </summary>
        /// <param name="copies">Print Copies.</param>
        /// <returns>Print result.</returns>
        public bool PrintAddressList(int copies)
        {
            ActivationContextHelper activeHelper = null;
            if (System.IO.File.Exists(_assemblyManifest))
            {
                activeHelper = new ActivationContextHelper(_assemblyManifest);
            }

            try
            {
                // test printers is available
                if (DymoPrinterCount == 0)
                {
                    ShowNoPrinterError();
                    return false;
                }

                // first run, apply default settings
                if (!_isConfigured)
                {
                    if (FirstRunProcessing())
                    {
                        _isConfigured = true;
                    }
                    else
                    {
                        return false;
                    }
                }

                //Prepare the label and Printer for printing
                if (_dataList.Count == 0)
                {
                    return false;
                }

                IDLSPrinter printer = null;
                IDLSLabel labelFile = null;
                if (CheckAddinConfiguration(_addinDisplayName, _addinConfig,
                    ref _printers, ref _labelTemplates,
                    ref printer, ref labelFile,
                    ShowConfigDlgEvent))
                {
                    if (_trackUsage && _quickPrintDataTrackingSession == null)
                    {
                        // The session name keeps at most 17 characters of the add-in name before
                        // ".QP", so it is never longer than 20 characters, the same limit as the
                        // UI session name. Example: a 25-character name is cut to 17 characters
                        // and becomes 20 with the suffix.
                        string sessionName = _addinName.Substring(0, Math.Min(_addinName.Length, 17)) + ".QP";
                        _quickPrintDataTrackingSession = new DataTrackingSession(sessionName);
                    }
                    return PrintLabels(_addinDisplayName, _addinConfig, printer, labelFile, _dataList, copies, _isRightToLeft, _quickPrintDataTrackingSession);
                }

                return false;
            }
            finally
            {
                if (activeHelper != null)
                {
                    activeHelper.Dispose();
                }
            }
        }

        #endregion Printing

        #region Show addinUI

        /// <summary>
        /// Show modal this dialog
        /// </summary>
        /// <param name="bCenterOnParent"> Center the dialog on the parent window.</param>
        /// <param name="parentWndPosX"> Parent Window's X position.</param>
        /// <param name="parentWndPosY"> Parent Window's Y position.</param>
        /// <param name="parentWndWidth"> Parent Window's width.</param>
        /// <param name="parentWndHeight"> Parent Window's height.</param>
        /// <returns> True if user clicked OK else false.</returns>
        public bool ShowModal(bool bCenterOnParent, int parentWndPosX, int parentWndPosY, int parentWndWidth, int parentWndHeight)
        {
            ActivationContextHelper activeHelper = null;
            if (System.IO.File.Exists(_assemblyManifest))
            {
                activeHelper = new ActivationContextHelper(_assemblyManifest);
            }

            try
            {
                // test printers is available
                if (DymoPrinterCount == 0)
                {
                    ShowNoPrinterError();
                    return false;
                }

                // first run, apply default settings
                if (!_isConfigured)
                {
                    if (FirstRunProcessing())
                    {
                        _isConfigured = true;
                    }
                    else
                    {
                        return false;
                    }
                }

                if (string.IsNullOrEmpty(_addinDisplayName))
                {
                    _addinDlg.Text = "DYMO Label";
                }
                else
                {
                    _addinDlg.Text = _addinDisplayName;
                }

                if (_trackUsage && _uiPrintDataTrackingSession == null)
                {
                    // The UI print session uses at most the first 20 characters of the add-in
                    // name, so it can never clash with the quick print name, which always ends in
                    // ".QP".
                    string sessionName = _addinName.Substring(0, Math.Min(_addinName.Length, 20));
                    _uiPrintDataTrackingSession = new DataTrackingSession(sessionName);
                }

                // show dialog and print on commit
                var result = false;
                try
                {
                    // Get the old data format before show addin ui
                    IDataFormat oldDataFormat = _addinConfig.DataFormat;

                    _addinDlg.InitDialog(
                        _addinConfig,
                        _dataList,
                        _useDataFormats,
                        _showPasteBtn,
                        _allowQuickPrintConfig,
                        _useActCtrls,
                        _uiPrintDataTrackingSession,
                        delegate
                        {
                            if (OnGetAvailableFields != null)
                            {
                                OnGetAvailableFields(_addinConfig);
                            }
                        },
                        delegate
                        {
                            if (OnGetDefaultDataFormats != null)
                            {
                                OnGetDefaultDataFormats(_addinConfig);
                            }
                        },
                        delegate
                        {
                            // oldDataFormat is captured when the dialog is initialised, so the
                            // comparison is made against the format in use before this ShowModal
                            // call.
                            if (AreDataFormatsDifferent(oldDataFormat, _addinConfig.DataFormat) && OnConfigurationDataFormatChanged != null)
                            {
                                OnConfigurationDataFormatChanged(_addinConfig);
                            }
                            // Fire event
                            if (OnConfigurationChanged != null)
                            {
                                OnConfigurationChanged(_addinConfig);
                            }
                        },
                        delegate(AddinUIHelpEventSource helpEventSource, ref int helpContextID)
                        {
                            if (OnAddinUIHelp != null)
                            {
                                OnAddinUIHelp(helpEventSource, out helpContextID);
                            }
                        },
                        delegate(Form addinUIDlg)
                        {
                            if (OnAddinUIShown != null)
                            {
                                OnAddinUIShown(addinUIDlg.Handle);
                            }
                        },
                        delegate(Form addinUIDlg)
                        {
                            if (OnAddinUIClosed != null)
                            {
                                OnAddinUIClosed(addinUIDlg.Handle);
                            }
                        },
                        delegate(Form configUIDlg)
                        {
                            if (OnAddinConfigUIShown != null)
                            {
                                OnAddinConfigUIShown(configUIDlg.Handle);
                            }
                        },
                        delegate(Form configUIDlg)
                        {
                            if (OnAddinConfigUIClosed != null)
                            {
                                OnAddinConfigUIClosed(configUIDlg.Handle);
                            }
                        });


                    _addinDlg.StartPosition = FormStartPosition.CenterScreen;

                    string userDefinedData;
                    // The saved position and size are stored as strings. Convert.ToInt32 throws on
                    // a non-numeric value, and the catch below then reports the error.
                    if (_addinConfig.GetUserDefinedData("dialog_x", out userDefinedData))
                    {
                        _addinDlg.StartPosition = FormStartPosition.Manual;
                        _addinDlg.Left = Convert.ToInt32(userDefinedData);
                    }
                    if (_addinConfig.GetUserDefinedData("dialog_y", out userDefinedData))
                    {
                        _addinDlg.StartPosition = FormStartPosition.Manual;
                        _addinDlg.Top = Convert.ToInt32(userDefinedData);
                    }
                    if (_addinConfig.GetUserDefinedData("dialog_width", out userDefinedData))
                    {
                        _addinDlg.Width = Convert.ToInt32(userDefinedData);
                    }
                    if (_addinConfig.GetUserDefinedData("dialog_height", out userDefinedData))
                    {
                        _addinDlg.Height = Convert.ToInt32(userDefinedData);
                    }

                    // Center parent window if need
                    if (bCenterOnParent)
                    {
                        _addinDlg.StartPosition = FormStartPosition.Manual;
                        _addinDlg.Left = parentWndPosX + (parentWndWidth - _addinDlg.Width) / 2;
                        _addinDlg.Top = parentWndPosY + (parentWndHeight - _addinDlg.Height) / 2;
                    }

                    result = (_addinDlg.ShowDialog() == DialogResult.OK);

                    //Save dialog user setting
                    _addinConfig.SetUserDefinedData("dialog_x", Convert.ToString(_addinDlg.Location.X));
                    _addinConfig.SetUserDefinedData("dialog_y", Convert.ToString(_addinDlg.Location.Y));
                    _addinConfig.SetUserDefinedData("dialog_width", Convert.ToString(_addinDlg.Size.Width));
                    _addinConfig.SetUserDefinedData("dialog_height", Convert.ToString(_addinDlg.Size.Height));
                    //save config, in case the other process are using AddinUI same config file. e.g. ACT! 2010 and others.
                    _addinConfig.SaveConfig();
                }
                catch (System.Exception aex)
                {
                    MessageBox.Show(_addinDisplayName + ": " + aex.Message);
                    result = false;
                    Trace.TraceError(aex.ToString());
                }
                return result;
            }
            finally
            {
                if (activeHelper != null)
                {
                    activeHelper.Dispose();
                }
            }
        }


        /// <summary>
        /// Dymo ACT!Sidekick shows addin UI modally, call in ACT!Sidekick activity send envent.
        /// </summary>
        /// <param name="bCenterOnParent"> Center the dialog on the parent window.</param>
        /// <param name="parentWndPosX"> Parent Window's X position.</param>
        /// <param name="parentWndPosY"> Parent Window's Y position.</param>
        /// <param name="parentWndWidth"> Parent Window's width.</param>
        /// <param name="parentWndHeight"> Parent Window's height.</param>
        /// <param name="bUseHistoryText"> UseHistoryText.</param>
        /// <param name="historyText"> New History Text.</param>
        /// <returns> successful or not.</returns>
        public bool ActAddinShowModal(bool bCenterOnParent, int parentWndPosX, int parentWndPosY, int parentWndWidth, int parentWndHeight, out bool bUseHistoryText, out string historyText)
        {
            ActivationContextHelper activeHelper = null;
            if (System.IO.File.Exists(_assemblyManifest))
            {
                activeHelper = new ActivationContextHelper(_assemblyManifest);
            }

            try
            {
                bUseHistoryText = false;
                historyText = string.Empty;
                // Both out values are set before any return, as COM callers require even when the
                // dialog fails.
                if (_addinConfig != null && ShowModal(bCenterOnParent, parentWndPosX, parentWndPosY, parentWndWidth, parentWndHeight))
                {
                    string userDefinedData;
                    if (_addinConfig.GetUserDefinedData("EnableActHistory", out userDefinedData))
                    {
                        // Any stored value other than "true", ignoring case and surrounding
                        // spaces, leaves history text disabled.
                        bUseHistoryText = (userDefinedData.Trim().ToLower() == "true" ? true : false);
                    }
                    historyText = _addinDlg.ActRecordHistoryText;
                    return true;
                }
                return false;
            }
            finally
            {
                if (activeHelper != null)
                {
                    activeHelper.Dispose();
                }
            }
        }

        #endregion Show addinUI

        #region Events Handling

        /// <summary>
        /// Print config dialog show call back.
        /// </summary>
        /// <param name="addinPrinter">config printer.</param>
        /// <returns> reconfig result.</returns>
        private bool ShowConfigDlgEvent(ref IDLSPrinter addinPrinter)
        {
            // The dialog is centred on screen. When OK is clicked, the printer is looked up again
            // by its new configured name, and the result is null if that printer is not in the
            // list.
            bool result = ConfigureAddin(false, 0, 0, 0, 0);
            if (result)
            {
                addinPrinter = _printers.PrinterByName(_addinConfig.PrinterName);
            }
            return result;
        }

        #endregion Events Handling
    }
}
