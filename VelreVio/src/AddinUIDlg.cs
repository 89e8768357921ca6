/*
 * Implements the modal settings-and-print dialog of a label add-in. The host calls InitDialog with
 * a configuration, a list of text records and callbacks; the dialog then shows one record at a
 * time in an editable text box, next to a combo of recent layouts, a printer combo and a roll
 * combo. The recent-layout and shared printer-settings files are reloaded through FileWatcher
 * callbacks that BeginInvoke the refresh onto the UI thread. Both print buttons first write the
 * combo choices into the configuration with UpdateSettings and validate with
 * VelreVio.CheckAddinConfiguration. After printing, they record which layout is inserted in the
 * chosen printer roll and save it. Layout methods pin control anchors to Left|Top while the form
 * is resized and restore them afterwards; on close, settings and the recent list are saved with
 * their watchers left stopped, and the configuration is saved.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using DYMO.AddressFixer;
using DYMO.Common;
using DYMO.DLS;
using DYMO.DLS.DataTracking;
using DYMO.DLS.Runtime;
using DYMO.DLS.SDK;

using DymoWinFormsCtrls;

using Label = DYMO.DLS.Runtime.Label;

namespace VelreVio
{
    ///////////////////////////////////////////////////////////////////////////
    // AddinUIDlg
    //
    /// <summary>
    /// Main dialog box for the Dymo label print add-in.
    /// </summary>
    internal class AddinUIDlg : Form
    {
        /// <summary>
        /// Constructs a <see cref="VelreVio.AddinUIDlg"/> instance.
        /// </summary>
        /// <param name="addinName">Name of add-in that hosts this dialog.</param>
        internal AddinUIDlg(string addinName)
        {
            // Mirroring is decided from the current UI culture before InitializeComponent runs, so
            // the child controls created there take RightToLeft from the form as an ambient
            // property.
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.RightToLeft = RightToLeft.Yes;
                this.RightToLeftLayout = true;
            }

            InitializeComponent();
            // The designer's minimum size replaces the field defaults here. InitActAddinCtrls and
            // ShowActHistoryEditCtrl rebuild MinimumSize from these base values, and
            // RepositionDlgCtrls sets it to zero for a while, so it has to be read now, before
            // either runs.
            _ctMinDlgWidth = this.MinimumSize.Width;
            _ctMinDlgHeight = this.MinimumSize.Height;

            // InitAddrFixerCtrls uses this designer width to shrink the Print button and its
            // column back when the fix-address button is hidden, computed as original width minus
            // current width.
            _ctOrigPrintAndCloseBtnWidth = PrintAndCloseBtn.Width;
            
            _addinName = addinName; 
            // The caption is prefixed with the host add-in name; a null or empty name falls back
            // to a fixed product prefix.
            if (string.IsNullOrEmpty(addinName))
            {
                this.Text = "DYMO Label - " + StringResources.Options;
            }
            else
            {
                this.Text = addinName + " - " + StringResources.Options;
            }

            // Only the font family is swapped for the system dialog font; the designer's point
            // size is kept.
            textBox.Font = new Font(SystemFonts.DialogFont.FontFamily, textBox.Font.Size);

            // The roll indexes are whatever Items.Add returns, which overwrites the field
            // defaults; on the empty designer combo they come out as 0, 1 and 2. UpdateSettings,
            // AutoSelectPrinter and the tray mappings compare SelectedIndex against these fields,
            // so the add order defines their meaning.
            _ctLeftTrayIndex = printerTrayCmb.Items.Add(StringResources.LeftRoll);
            _ctRightTrayIndex = printerTrayCmb.Items.Add(StringResources.RightRoll);
            _ctBothTraysIndex = printerTrayCmb.Items.Add(StringResources.BothRolls);
        }

        /// <summary>
        /// Overridden handler for the Help event, from the parent Form class.
        /// </summary>
        /// 
        /// <remarks>
        /// This handler uses the exact same code as the handler for the Help Button click event.
        /// We need to do this because when the Help Button is clicked, this event is called before
        /// the HelpButtonClick event. We don't want the Dlg to handle it, because it will cause
        /// the message box to flash on the screen and then dissappear and go back to the form.
        /// </remarks>
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            // Marking the event handled keeps the base Form from processing the help request
            // itself; the shared help-button logic then runs with a fresh CancelEventArgs.
            hevent.Handled = true;
            OnHelpButtonClicked(new System.ComponentModel.CancelEventArgs());
        }
        
        /// <summary>
        /// Overridden handler for the HelpButtonClick event, from the parent Form class.
        /// </summary>
        /// <param name="e">An EventArgs.</param> 
        protected override void OnHelpButtonClicked(System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling stops the base Form from switching into its context-help mode after the
            // click, so only the host-driven help below is shown.
            e.Cancel = true;
            
            if (_onHelp != null)
            {
                // The host callback receives the ID by reference and sets it. A positive value
                // opens that help topic, zero shows a "no help topic" message box, and a negative
                // value does nothing. For example, a host that leaves it at 0 gets the message
                // box.
                int helpContextID = 0;
                _onHelp(AddinUIHelpEventSource.AddinUIDialog, ref helpContextID);
                if (helpContextID > 0)
                {
                    try
                    {
                        DlsHelp.Show(helpContextID);
                    }
                    catch (Exception ex)
                    {
                        // A failure in the help viewer is only traced, so the dialog stays open
                        // and usable.
                        Trace.TraceError("DlsHelp.Show throws an exception: {0}, HelpContextID={1}", ex.Message, helpContextID);
                    }
                }
                else if (helpContextID == 0)
                {
                    MessageBox.Show(
                        this,
                        StringResources.NoHelpTopic,
                        _addinName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
            }
            else
            {
                // Without an _onHelp callback, the help button only writes a trace entry.
                Trace.TraceError("AddinUIDlg help button clicked but not delegate is provided for helpContextID");
            }
        }

        /// <summary>
        /// Initializes this dialog box's controls.
        /// </summary>
        /// <param name="config">The current add-in configuration settings.</param>
        /// <param name="dataList">The data used to print labels.</param>
        /// <param name="useDataFormats">Flag indicating whether or not to use data formats.</param>
        /// <param name="usePasteBtn">Flag indicating whether or not to use the paste button.</param>
        /// <param name="allowQuickPrintConfig"></param>
        /// <param name="useActAddinCtrls">Flag indicating whether or not to use the act addin controls.</param>
        /// <param name="dataTrackingSession">Data tracking session.</param>
        /// <param name="getAvailableFields">Callback for getting available record fields data in UI.</param>
        /// <param name="getDefaultFormats">Callback for getting default formatting data in UI.</param>
        /// <param name="onConfigUpdate">Callback for notifying the add-in when ConfigureAddin  is called.</param>
        /// <param name="onHelp">Callback for notifying the addin host application of the displaying of help form,
        /// and providing the help context id. NOTE that when this is null, the help button is disabled.</param>
        /// <param name="onShown">Callback for notifying the addin host application when the UI (settings) dialog is shown.</param>
        /// <param name="onClosed">Callback for notifying the addin host application when the UI (settings) dialog closed.</param>
        /// <param name="onConfigShown">Callback for notifying the addin host application when the ConfigureAddin
        /// dialog box is shown.</param> 
        /// <param name="onConfigClosed">Callback for notifying the addin host application when the ConfigureAddin
        /// dialog box is closed.</param> 
        public void InitDialog(
            VelreVioConfiguration config,
            DYMO.DLS.SDK.DLSTextDataList dataList,
            bool useDataFormats,
            bool usePasteBtn,
            bool allowQuickPrintConfig,
            bool useActAddinCtrls,
            DataTrackingSession dataTrackingSession,
            GetAvailableFieldsDelegate getAvailableFields,
            GetDefaultFormatsDelegate getDefaultFormats,
            ConfigUpdateDelegate onConfigUpdate,
            AddinUIHelpDelegate onHelp,
            AddinUIShownDelegate onShown,
            AddinUIClosedDelegate onClosed,
            AddinConfigUIShownDelegate onConfigShown,
            AddinConfigUIClosedDelegate onConfigClosed)
        {
            // While this flag is true, EnableActHistoryChk_CheckedChanged ignores the Checked
            // change that InitActAddinCtrls makes. The finally block clears the flag even if
            // initialization throws.
            _isInitializing = true;
            try
            {
                _config = config;

                _dataList = dataList;
                // A null list is replaced by an empty one, so later Count, GetTextData and
                // SaveEditChanges calls have an object to work on.
                if (_dataList == null)
                {
                    _dataList = new DYMO.DLS.SDK.DLSTextDataList();
                }

                _useDataFormats = useDataFormats;
                _allowQuickPrintConfig = allowQuickPrintConfig;

                _usePasteBtn = usePasteBtn;
                _useActAddinCtrls = useActAddinCtrls;

                // Record navigation restarts at the first record on every initialization.
                _currentIndex = 0;
                _dataTrackingSession = dataTrackingSession;

                // Initialize the callbacks
                _getAvailableFields = getAvailableFields;
                _getDefaultFormats = getDefaultFormats;
                _onConfigUpdate = onConfigUpdate;
                _onHelp = onHelp;
                _onShown = onShown;
                _onClosed = onClosed;
                _onConfigShown = onConfigShown;
                _onConfigClosed = onConfigClosed;

                // The first record is loaded into the editor. Modified is reset afterwards, so
                // SaveEditChanges does not write the unchanged text back as an edit.
                textBox.Clear();
                textBox.Text = _dataList.GetTextData(0);
                textBox.Modified = false;

                // The order matters. InitPrinterCtrls sets _hasTwinTurbo, the printer selection
                // and _dlsPrinters, which InitMRUCtrls reuses. InitAddrFixerCtrls then adjusts
                // widths, and RepositionDlgCtrls reads _hasTwinTurbo and the history setting. On
                // the first call _currentMRUCmbItem is still null, so the AutoSelectPrinter run
                // inside InitPrinterCtrls returns without changing the printer.
                InitPrinterCtrls(); 
                InitMRUCtrls();
                InitAddrFixerCtrls();
                RepositionDlgCtrls();

                textBox.Focus();
                textBox.DeselectAll();

                // The Print button state is computed last, after both the current layout item and
                // the current printer item exist.
                UpdatePrintAndCloseBtnState();
            }
            catch
            {
                throw;
            }
            finally
            {
                _isInitializing = false;
            }
        }

        //
        // private method InitAddrFixerCtrls
        //
        private void InitAddrFixerCtrls()
        {
            // Every control that may be anchored to the right or bottom is pinned to Left|Top
            // before the form width changes, so widening the form does not move or stretch them a
            // second time. The finally block restores the saved anchors even if resizing throws.
            AnchorStyles textBoxAnchor = textBox.Anchor;
            textBox.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles printAndCloseBtnAnchor = PrintAndCloseBtn.Anchor;
            PrintAndCloseBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles configBtnAnchor = ConfigBtn.Anchor;
            ConfigBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles fixAddrrBtnAnchor = FixAddrrBtn.Anchor;
            FixAddrrBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles clipboardPasteBtnAnchor = ClipboardPasteBtn.Anchor;
            ClipboardPasteBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles prevRecBtnAnchor = PrevRecBtn.Anchor;
            PrevRecBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles nextRecBtnAnchor = NextRecBtn.Anchor;
            NextRecBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles testPrintBtnAnchor = TestPrintBtn.Anchor;
            TestPrintBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles printerGroupBoxAnchor = LayoutAndPrinterSelectionGrb.Anchor;
            LayoutAndPrinterSelectionGrb.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles actHistEnableChkAnchor = ActEnableHistoryChk.Anchor;
            ActEnableHistoryChk.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles actHistGroupBoxAnchor = ActHistoryCtrlsGrb.Anchor;
            ActHistoryCtrlsGrb.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles closeBtnAnchor = CloseBtn.Anchor;
            CloseBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            try
            {
                // Only the France market region shows the fix-address button; its width becomes
                // the new width of the button column. Elsewhere the column returns to the Print
                // button's original width. Example: the fix button is 120 wide and the Print
                // button 90 gives a delta of +30; calling again gives 0, because Print is now
                // already 120.
                MarketRegion marketRegion = L10n.MarketRegion;
                int deltaWidth = 0;
                if (marketRegion == MarketRegion.France)
                {
                    FixAddrrBtn.Visible = true;
                    deltaWidth = FixAddrrBtn.Width - PrintAndCloseBtn.Width;
                }
                else
                {
                    FixAddrrBtn.Visible = false;
                    deltaWidth = _ctOrigPrintAndCloseBtnWidth - PrintAndCloseBtn.Width;
                }

                // The same delta is added to the column buttons, both group boxes and the form
                // itself, so the wider column still fits inside the form.
                PrintAndCloseBtn.Width += deltaWidth;
                ConfigBtn.Width += deltaWidth;
                ClipboardPasteBtn.Width += deltaWidth;
                CloseBtn.Width += deltaWidth;
                LayoutAndPrinterSelectionGrb.Width += deltaWidth;
                ActHistoryCtrlsGrb.Width += deltaWidth;
                this.Width += deltaWidth;
            }
            finally
            {
                textBox.Anchor = textBoxAnchor;
                PrintAndCloseBtn.Anchor = printAndCloseBtnAnchor;
                ConfigBtn.Anchor = configBtnAnchor;
                FixAddrrBtn.Anchor = fixAddrrBtnAnchor;
                ClipboardPasteBtn.Anchor = clipboardPasteBtnAnchor;
                PrevRecBtn.Anchor = prevRecBtnAnchor;
                NextRecBtn.Anchor = nextRecBtnAnchor;
                TestPrintBtn.Anchor = testPrintBtnAnchor;
                LayoutAndPrinterSelectionGrb.Anchor = printerGroupBoxAnchor;
                ActEnableHistoryChk.Anchor = actHistEnableChkAnchor;
                ActHistoryCtrlsGrb.Anchor = actHistGroupBoxAnchor;
                CloseBtn.Anchor = closeBtnAnchor;
            }
        }

        #region MRU labels ComboBox methods

        //
        // private method InvokeUpdateMRUCmbData
        //
        private void InvokeUpdateMRUCmbData()
        {
            // BeginInvoke queues UpdateMRUCmbData on the thread that owns mruCmb and returns at
            // once. The combo is therefore rebuilt on the UI thread, whatever thread raises the
            // watcher callback.
            mruCmb.BeginInvoke(new InvokeDelegate(UpdateMRUCmbData));
        }

        //
        // private method UpdateMRUCmbData
        //
        private void UpdateMRUCmbData()
        {
            // The recent-layout combo is rebuilt from the shared file, keeping the current layout
            // selected. Entries are de-duplicated by template name ignoring case; for example,
            // "Address" and "ADDRESS" yield one item, the first one read. The current item is
            // recognised by its trimmed file path, also ignoring case.
            try
            {
                int newSelIndex = -1;

                if (_dlsPrinters == null)
                {
                    _dlsPrinters = new Printers();
                }
                
                // The combo is cleared before the file check. If the file is gone, it ends up
                // holding only the current item, when there is one, plus the trailing "Other..."
                // marker.
                mruCmb.Items.Clear();

                string mruLabelsPath = App.RecentTemplatesXmlPath;
                if (File.Exists(mruLabelsPath))
                {
                    _mruLabels.Load(mruLabelsPath);
                    // Entries whose files are broken or whose label types no known printer
                    // supports are dropped before the items are built.
                    _mruLabels.RemoveBrokenAndUnsupported(_dlsPrinters);

                    foreach (TemplateInfo info in _mruLabels)
                    {
                        try
                        {
                            bool itemExists = false;
                            foreach (MRUCmbItem item in mruCmb.Items)
                            {
                                if (item.TemplateName.ToUpper() == info.TemplateName.ToUpper())
                                {
                                    itemExists = true;
                                    break;
                                }
                            }

                            if (!itemExists && !string.IsNullOrEmpty(info.TemplateName))
                            {
                                MRUCmbItem mruItem = new MRUCmbItem(info.FileName, info.TemplateName);
                                int pos = mruCmb.Items.Add(mruItem);
                                if ((_currentMRUCmbItem != null) &&
                                    (_currentMRUCmbItem.FilePath.Trim().ToUpper() == info.FileName.Trim().ToUpper()))
                                {
                                    newSelIndex = pos;
                                }
                            }
                        }
                        catch
                        {
                            // MRUCmbItem's constructor rethrows when a label file cannot be
                            // loaded, so a bad entry is traced and skipped while the loop
                            // continues.
                            Trace.TraceError("AddinUIDlg.UpdateMRUCmbData()");
                        }
                    }
                }

                // A current layout that the file no longer lists is appended again, so the
                // selection survives the reload. With no current layout, the first item becomes
                // current.
                if (_currentMRUCmbItem != null)
                {
                    if (newSelIndex < 0)
                    {
                        newSelIndex = mruCmb.Items.Add(_currentMRUCmbItem);
                    }
                    mruCmb.SelectedIndex = newSelIndex;
                }
                else if (mruCmb.Items.Count > 0)
                {
                    mruCmb.SelectedIndex = 0;
                    _currentMRUCmbItem = (MRUCmbItem)mruCmb.SelectedItem;
                }

                // add "Other..." (last) item, also when the recent list file is gone - this triggers
                // selection of another label after first label is printed
                mruCmb.Items.Add(new MRUCmbItem());
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                throw ex;
            }
        }

        //
        // private method SaveMRULabels
        //
        private void SaveMRULabels(bool stopWatcher)
        {
            // The watcher is stopped around the save so the dialog's own write does not trigger a
            // reload. The finally block restarts it even when Save fails, unless stopWatcher is
            // set, as it is when the form closes. Errors are traced and not rethrown.
            if (_mruLabels != null)
            {
                try
                {
                    if (_mruLabelsWatcher != null)
                    {
                        _mruLabelsWatcher.Stop();
                    }

                    try
                    {
                        _mruLabels.Save(App.RecentTemplatesXmlPath);
                    }
                    finally
                    {
                        if (_mruLabelsWatcher != null && !stopWatcher)
                        {
                            _mruLabelsWatcher.Start();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("AddinUIDlg.SaveMRULabels(): Unable to save MRU labels: " + ex.Message);
                }
            }
        }

        //
        // private method InitMRUCtrls
        //
        private void InitMRUCtrls()
        {
            // The recent list and printer collection are created lazily; the printer collection
            // usually already exists from InitPrinterCtrls.
            if (_mruLabels == null)
            {
                _mruLabels = new RecentTemplates();
            }

            if (_dlsPrinters == null)
            {
                _dlsPrinters = new Printers();
            }

            string mruLabelsPath = App.RecentTemplatesXmlPath;
            // The combo is rebuilt and the watcher created or restarted only when the
            // recent-layouts file exists. Otherwise the existing items are kept and the "Other..."
            // marker is appended below.
            if (File.Exists(mruLabelsPath))
            {
                _mruLabels.Load(mruLabelsPath);
                _mruLabels.RemoveBrokenAndUnsupported(_dlsPrinters);

                mruCmb.Items.Clear();
                _currentMRUCmbItem = null;
                foreach (TemplateInfo info in _mruLabels)
                {
                    try
                    {
                        bool itemExists = false;
                        foreach (MRUCmbItem item in mruCmb.Items)
                        {
                            if (item.TemplateName.ToUpper() == info.TemplateName.ToUpper())
                            {
                                itemExists = true;
                                break;
                            }
                        }

                        if (!itemExists && !string.IsNullOrEmpty(info.TemplateName))
                        {
                            MRUCmbItem mruItem = new MRUCmbItem(info.FileName, info.TemplateName);
                            mruCmb.Items.Add(mruItem);
                            // Here the current item is matched by exact, case-sensitive display
                            // name against the configuration, unlike the duplicate check above,
                            // which ignores case.
                            if (info.TemplateName == _config.LabelFileDisplayName)
                            {
                                _currentMRUCmbItem = mruItem;
                            }
                        }
                    }
                    catch
                    {
                        Trace.TraceError("InitMRUCtrls(): 1: Failed to create MRU ComboBox item.");
                    }
                 }

                // If the configured layout is not in the recent list, its file is loaded directly
                // and added as the current item, but only if some known printer supports its label
                // type. Load failures are traced and leave no current item.
                if (_currentMRUCmbItem == null)
                {
                    if (!string.IsNullOrEmpty(_config.LabelFileName) && !string.IsNullOrEmpty(_config.LabelFileDisplayName))
                    {
                        try
                        {
                            Label label = Label.Load(_config.LabelFileName);
                            if (_dlsPrinters.IsLabelTypeSupported(label.Info))
                            {
                                MRUCmbItem mruItem = new MRUCmbItem(_config.LabelFileName, _config.LabelFileDisplayName);
                                mruCmb.Items.Add(mruItem);
                                _currentMRUCmbItem = mruItem;
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError("InitMRUCtrls(): 2: Failed to create MRU ComboBox item: {0}",
                                ExceptionUtils.GetExceptionTraceInfo(ex));
                        }
                    }
                }

                // The first call creates the watcher bound to InvokeUpdateMRUCmbData. Later calls
                // restart it, because SaveMRULabels(true) leaves it stopped when the form closes.
                if (_mruLabelsWatcher == null)
                {
                    _mruLabelsWatcher = new FileWatcher(App.RecentTemplatesXmlPath, InvokeUpdateMRUCmbData);
                }
                else
                {
                    _mruLabelsWatcher.Start();
                }
            }

            // The "Other..." marker is added last; SelectMRUCmbItem inserts new items at Count - 1
            // and relies on it staying at the end. Example: items [A, Other] with no current item
            // select index 0 and make A current. Items [Other] alone stay unselected, because
            // Count is 1.
            mruCmb.Items.Add(new MRUCmbItem());
            mruCmb.SelectedItem = _currentMRUCmbItem;
            if ((mruCmb.SelectedIndex < 0) && (mruCmb.Items.Count > 1))
            {
                mruCmb.SelectedIndex = 0;
                _currentMRUCmbItem = (MRUCmbItem)mruCmb.SelectedItem;
            }
        }

        #endregion MRU labels ComboBox methods 

        #region Printers

        //
        // private method InvokeUpdatePrinterCtrls
        //
        private void InvokeUpdatePrinterCtrls()
        {
            // Reloads on the thread that owns the combo, before the UI update, so
            // UpdatePrinterSelectionCtrls sees the new list and no handler sees it change.
            printerNameCmb.BeginInvoke(new InvokeDelegate(delegate
            {
                LoadPrinterSettings();
                UpdatePrinterSelectionCtrls();
            }));
        }

        //
        // private method LoadPrinterSettings
        //
        private void LoadPrinterSettings()
        {
            try
            {
                // A new Printers collection replaces the old one, so Printer objects taken from
                // the previous collection are no longer part of _dlsPrinters. The persisted
                // entries are matched by exact printer name and roll; each match gets its
                // inserted-layout ID copied and IsCurrent cleared.
                _dlsPrinters = new Printers();
                
                var printerSettings = new PrinterSettings();
                foreach (var info in printerSettings.Infos)
                {
                    // The lambda captures pi, a per-iteration copy of the loop variable, and
                    // FirstOrDefault evaluates it immediately.
                    var pi = info;
                    var dlsPrinter = _dlsPrinters.FirstOrDefault(p => p.Name == pi.PrinterName && p.Roll == pi.Roll);
                    if (dlsPrinter != null)
                    {
                        dlsPrinter.InsertedLabelInfoId = info.InsertedLabelInfoId;
                        dlsPrinter.IsCurrent = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                throw ex;
            }
        }

        //
        // private method SavePrintersSettings
        //
        private void SavePrintersSettings(bool stopWatcher)
        {
            try
            {
                // The snapshot is built from the in-memory printers before the watcher stops. The
                // watcher is paused during the write and restarted in finally unless stopWatcher
                // is set. Errors are traced and rethrown, and the print handlers and FormClosed
                // catch them.
                var printerSettings = new PrinterSettings(_dlsPrinters.Cast<IDlsPrinter>()); 
                if (_sharedPrinterSettingsWatcher != null)
                {
                    _sharedPrinterSettingsWatcher.Stop();
                }

                try
                {
                    printerSettings.Save();
                }
                finally
                {
                    if (_sharedPrinterSettingsWatcher != null && !stopWatcher)
                    {
                        _sharedPrinterSettingsWatcher.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                throw ex;
            }
        }

        //
        // private method InitPrinterCtrls
        //
        private void InitPrinterCtrls()
        {
            try
            {
                // The flag is recomputed from scratch: it ends up true when at least one listed
                // printer supports roll switching. RepositionDlgCtrls uses it to show or hide the
                // roll controls.
                _hasTwinTurbo = false;

                printerNameCmb.Items.Clear();
                PrinterCmbItem item = null;
                foreach (Printer p in DLSPrinterList.Printers)
                {
                    item = new PrinterCmbItem(p);
                    printerNameCmb.Items.Add(item);
                    if (item.IsTwinTurbo)
                    {
                        _hasTwinTurbo = true;
                    } 
                }

                // _printerCmbItems mirrors the combo's sorted item order. ChangePrinterAction
                // searches it, and the "Other..." handler builds the printer list for the label
                // chooser from it.
                _printerCmbItems.Clear();
                foreach (PrinterCmbItem pci in printerNameCmb.Items)
                {
                    _printerCmbItems.Add(pci);
                    // The configured printer is matched ignoring case. Its configured tray is
                    // mapped to a roll index, and printers without roll switching get the
                    // undefined index. If nothing matches, the combo has no selection and
                    // _currentPrinterCmbItem keeps its previous value, which is null on the first
                    // call.
                    if (_config.PrinterName.ToUpper() == pci.Printer.Name.ToUpper())
                    {
                        printerNameCmb.SelectedItem = pci;
                        _currentPrinterCmbItem = pci;
                        int trayIndex = _ctUndefinedTrayIndex;
                        if (pci.IsTwinTurbo)
                        {
                            switch (_config.TwinTurboTray)
                            {
                                case LabelWriterTwinTurboTray.TwinTurboLeftTray:
                                    trayIndex = _ctLeftTrayIndex;
                                    break;
                                case LabelWriterTwinTurboTray.TwinTurboRightTray:
                                    trayIndex = _ctRightTrayIndex;
                                    break;
                                case LabelWriterTwinTurboTray.TwinTurboContinuous:
                                    trayIndex = _ctBothTraysIndex;
                                    break;
                            }
                        }
                        UpdatePrinterTrayCmbState(pci, trayIndex);
                    }
                }

                // Saved roll data is loaded only after the combo is filled, because
                // UpdatePrinterSelectionCtrls reads the combo's selected printer to auto-select a
                // roll.
                LoadPrinterSettings();
                UpdatePrinterSelectionCtrls();

                // The shared printer-settings file is watched so changes written by other
                // instances refresh this dialog through InvokeUpdatePrinterCtrls.
                if (_sharedPrinterSettingsWatcher == null)
                {
                    _sharedPrinterSettingsWatcher = new FileWatcher(PrinterSettings.SettingsFileName, InvokeUpdatePrinterCtrls);
                }
                else
                {
                    _sharedPrinterSettingsWatcher.Start();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                throw ex;
            }
        }

        //
        // private method UpdatePrinterTrayCmbState
        //
        private void UpdatePrinterTrayCmbState(PrinterCmbItem item, int trayIndex)
        {
            // The roll combo is enabled only for a printer with roll switching; a null item
            // disables it. A disabled combo is set to -1 (no selection). An enabled one with -1
            // makes both print buttons ask the user to pick a roll.
            if (item != null)
            {
                printerTrayCmb.Enabled = item.IsTwinTurbo;
            }
            else
            {
                printerTrayCmb.Enabled = false;
            }

            if (printerTrayCmb.Enabled)
            {
                printerTrayCmb.SelectedIndex = trayIndex;
            }
            else
            {
                printerTrayCmb.SelectedIndex = _ctUndefinedTrayIndex;
            }
        }

        //
        // internal class PrinterCmbItem
        //
        internal class PrinterCmbItem
        {
            /// <summary>
            /// Combo item wrapping one printer. Its ToString supplies the displayed text, which the
            /// sorted combo also orders by.
            /// </summary>
            private Printer _printer;

            public Printer Printer
            {
                get { return _printer; }
            }

            public PrinterCmbItem(Printer printer)
            {
                _printer = printer;
            }

            public bool IsTwinTurbo
            {
                get
                { 
                    bool isTwinTurbo = false;
                    // Roll switching is reported only for LabelWriterPrinter instances whose
                    // IsRollSwitchingSupported is true; other printer types give false.
                    if (_printer is LabelWriterPrinter)
                    {
                        isTwinTurbo = (_printer as LabelWriterPrinter).IsRollSwitchingSupported;
                    }
                    return isTwinTurbo;
                }
            }

            public override string ToString()
            {
                if (_printer != null)
                {
                    // Without a printer, the text falls back to the type name from
                    // object.ToString.
                    return _printer.Name; 
                }
                else
                {
                    return base.ToString();
                }
            }
        }

        #endregion Printers

        #region UI controls initialization methods

        //
        // private method RepositionDlgCtrls
        //
        private void RepositionDlgCtrls()
        {
            // Same anchor pinning as InitAddrFixerCtrls, extended to the controls inside the
            // layout group box, because this method changes the form height and the printer combo
            // width.
            AnchorStyles textBoxAnchor = textBox.Anchor;
            textBox.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles printAndCloseBtnAnchor = PrintAndCloseBtn.Anchor;
            PrintAndCloseBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles configBtnAnchor = ConfigBtn.Anchor;
            ConfigBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles addrFixerBtnAnchor = FixAddrrBtn.Anchor;
            FixAddrrBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles clipboardBtnAnchor = ClipboardPasteBtn.Anchor;
            ClipboardPasteBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles prevRecBtnAnchor = PrevRecBtn.Anchor;
            PrevRecBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles nextRecBtnAnchor = NextRecBtn.Anchor;
            NextRecBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles testPrintBtnAnchor = TestPrintBtn.Anchor;
            TestPrintBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles printerSelectGroupBoxAnchor = LayoutAndPrinterSelectionGrb.Anchor;
            LayoutAndPrinterSelectionGrb.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles mruLabelCaptionAnchor = mruLbl.Anchor;
            mruLbl.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles mruLabelCmbAnchor = mruCmb.Anchor;
            mruCmb.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles printerNameCaptionAnchor = printerNameLbl.Anchor;
            printerNameLbl.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles printerNameCmbAnchor = printerNameCmb.Anchor;
            printerNameCmb.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles printerTrayCaptionLoc = printerTrayLbl.Anchor;
            printerTrayLbl.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles trayCmbAnchor = printerTrayCmb.Anchor;
            printerTrayCmb.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles actHistEnableChkAnchor = ActEnableHistoryChk.Anchor;
            ActEnableHistoryChk.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles actHistGroupBoxAnchor = ActHistoryCtrlsGrb.Anchor;
            ActHistoryCtrlsGrb.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles actHistEditAnchor = ActHistoryEdit.Anchor;
            ActHistoryEdit.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles closeBtnAnchor = CloseBtn.Anchor;
            CloseBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            try
            {
                // The minimum size is cleared so the Height assignments in InitActAddinCtrls are
                // not raised to a stale minimum. InitActAddinCtrls sets the proper MinimumSize
                // again at its end.
                MinimumSize = new Size(0, 0);

                ClipboardPasteBtn.Visible = _usePasteBtn;

                bool actEnableAct = false;
                string val = string.Empty;
                // The history checkbox state comes from the "EnableActHistory" user-defined value.
                // Only "true", after trimming and ignoring case, enables it; a missing key leaves
                // it disabled.
                if (_config.GetUserDefinedData(_actEnableHistoryConfigKey, out val))
                {
                    actEnableAct = (val.Trim().ToLower() == "true");
                }

                if (_hasTwinTurbo)
                {
                    // With roll switching, the printer combo is narrowed so its right edge sits 10
                    // pixels left of the roll combo. Example: Right 300 and roll Left 260 give
                    // diff 300 - 250 = 50, so the width drops by 50. Once applied, a repeat call
                    // finds diff at or below zero and changes nothing.
                    int diffWidth = printerNameCmb.Right - (printerTrayCmb.Left - 10);
                    if (diffWidth > 0)
                    {
                        printerNameCmb.Width -= diffWidth;
                    }

                    printerTrayLbl.Visible = true;
                    printerTrayCmb.Visible = true;
                }
                else
                {
                    // Without roll switching, the printer combo is widened to the roll combo's
                    // right edge, taking the space of the hidden roll controls.
                    int diffWidth = printerTrayCmb.Right - printerNameCmb.Right;
                    if (diffWidth > 0)
                    {
                        printerNameCmb.Width += diffWidth;
                    }

                    printerTrayLbl.Visible = false;
                    printerTrayCmb.Visible = false;
                }

                // InitActAddinCtrls also fixes the form height and MinimumSize, so it runs while
                // the anchors are still pinned.
                InitActAddinCtrls(_useActAddinCtrls, actEnableAct);

                UpdatePrevNextBtnState();
            }
            finally
            {
                textBox.Anchor = textBoxAnchor;
                PrintAndCloseBtn.Anchor = printAndCloseBtnAnchor;
                ConfigBtn.Anchor = configBtnAnchor;
                FixAddrrBtn.Anchor = addrFixerBtnAnchor;
                ClipboardPasteBtn.Anchor = clipboardBtnAnchor;
                PrevRecBtn.Anchor = prevRecBtnAnchor;
                NextRecBtn.Anchor = nextRecBtnAnchor;
                TestPrintBtn.Anchor = testPrintBtnAnchor;
                LayoutAndPrinterSelectionGrb.Anchor = printerSelectGroupBoxAnchor;
                mruLbl.Anchor = mruLabelCaptionAnchor;
                mruCmb.Anchor = mruLabelCmbAnchor;
                printerNameLbl.Anchor = printerNameCaptionAnchor;
                printerNameCmb.Anchor = printerNameCmbAnchor;
                printerTrayLbl.Anchor = printerTrayCaptionLoc;
                printerTrayCmb.Anchor = trayCmbAnchor;
                ActEnableHistoryChk.Anchor = actHistEnableChkAnchor;
                ActHistoryCtrlsGrb.Anchor = actHistGroupBoxAnchor;
                ActHistoryEdit.Anchor = actHistEditAnchor;
                CloseBtn.Anchor = closeBtnAnchor;
            }
        }

        //
        // private method InitActAddinCtrls
        //
        private void InitActAddinCtrls(bool useActAddinCtrls, bool enableActHistory)
        {
            try
            {
                // The history text is cleared on every initialization; the host can fill it later
                // through ActRecordHistoryText.
                ActHistoryEdit.Text = string.Empty;
                int closeBtnTop = 0;

                // With the history controls, Close sits 8 pixels below the visible group box, or
                // is centred on the checkbox when the box is hidden. Example: checkbox Top 400,
                // Height 17 and Close Height 23 give 400 + (17 - 23) / 2 = 397. The form height
                // then ends 43 past Close.
                if (useActAddinCtrls)
                {
                    ActEnableHistoryChk.Visible = true;
                    ActEnableHistoryChk.Checked = enableActHistory;
                    if (enableActHistory)
                    {
                        ActHistoryCtrlsGrb.Visible = true;
                        closeBtnTop = ActHistoryCtrlsGrb.Top + ActHistoryCtrlsGrb.Height + _ctAfterActHistCtrlsGrbGap;
                    }
                    else
                    {
                        ActHistoryCtrlsGrb.Visible = false;
                        closeBtnTop = ActEnableHistoryChk.Top + (ActEnableHistoryChk.Height - CloseBtn.Height) / 2;
                    }

                    CloseBtn.Top = closeBtnTop;
                    Height = CloseBtn.Bottom + _ctDefaultDlgVSpacing;
                }
                else
                {
                    ActEnableHistoryChk.Visible = false;
                    ActHistoryCtrlsGrb.Visible = false;

                    // Without history controls, Close lines up with the test-print button, and the
                    // form height is measured from the bottom of the layout group box.
                    closeBtnTop = TestPrintBtn.Top;
                    CloseBtn.Top = closeBtnTop;
                    Height = LayoutAndPrinterSelectionGrb.Bottom + _ctDefaultDlgVSpacing;
                }

                if (useActAddinCtrls)
                {
                    if (enableActHistory)
                    {
                        // The minimum height adds the checkbox, the group box and two 8-pixel gaps
                        // to the base minimum. Example: 350 + (17 + 100 + 8) + 8 = 483, or 350 +
                        // 17 + 8 = 375 with the box hidden.
                        MinimumSize = new Size(_ctMinDlgWidth,
                            _ctMinDlgHeight + (ActEnableHistoryChk.Height + ActHistoryCtrlsGrb.Height +
                            _ctAfterActHistCtrlsGrbGap) + _ctAfterActHistCtrlsGrbGap);
                    }
                    else
                    {
                        MinimumSize = new Size(_ctMinDlgWidth, _ctMinDlgHeight + ActEnableHistoryChk.Height + 
                            _ctAfterActHistCtrlsGrbGap);
                    }
                }
                else
                {
                    MinimumSize = new Size(_ctMinDlgWidth, _ctMinDlgHeight);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                throw ex;
            }
        }

        #endregion UI controls initialization methods

        #region General UI controls handler methods

        //
        // private method UpdatePrevNextBtnState
        //
        private void UpdatePrevNextBtnState()
        {
            // Navigation buttons exist only for multi-record lists. Example: with 3 records, index
            // 0 disables Prev and enables Next, and index 2 does the reverse.
            bool ShowPrevNextBtnState = true;
            int testPrintBntBottomSpace = 0;

            if (_dataList.Count > 1)
            {
                ShowPrevNextBtnState = true;
                PrevRecBtn.Enabled = _currentIndex > 0;
                NextRecBtn.Enabled = _currentIndex < _dataList.Count - 1;

                PrevRecBtn.Visible = true;
                NextRecBtn.Visible = true;
                TestPrintBtn.Visible = true;

                // Get bottom space for next time we might use it if we hide the multiple label action buttons.
                testPrintBntBottomSpace = TestPrintBtn.Bottom - TestPrintBtn.Height - _ctSpaceBetweenCtrls;
            }
            else
            {
                ShowPrevNextBtnState = false;
                PrevRecBtn.Enabled = false;
                NextRecBtn.Enabled = false;
                TestPrintBtn.Visible = false;

                PrevRecBtn.Visible = false;
                NextRecBtn.Visible = false;

                // Get the bottom of the testPrintBtn for next time we might use it once the multiple label action buttons are
                // hidden.
                testPrintBntBottomSpace = TestPrintBtn.Bottom;
            }
         
            // The editor is resized only when visibility flips. The state starts as true, so the
            // first call with a single record grows the editor, while a first call with several
            // records keeps the designer height. Example: Bottom 190 and target 194 add 4 pixels.
            if (_lastShowPrevNextBtnState != ShowPrevNextBtnState)
            {
                _lastShowPrevNextBtnState = ShowPrevNextBtnState;
                textBox.Height += testPrintBntBottomSpace - textBox.Bottom;
            }
        }

        //
        // private method SaveEditChanges
        //
        private void SaveEditChanges()
        {
            // Only edited text is written back. With an empty list it is appended as the first
            // record; otherwise it replaces the record at _currentIndex.
            if (textBox.Modified)
            {
                if (_dataList.Count > 0)
                {
                    _dataList.SetTextData(_currentIndex, textBox.Text);
                }
                else
                {
                    _dataList.AddTextData(textBox.Text);
                }
                textBox.Modified = false;
            }
        }

        //
        // private method ClearDataList
        //
        private void ClearDataList()
        {
            // Called on close so the host's list is emptied; the index goes back to 0 for the next
            // InitDialog.
            if (_dataList != null)
            {
                _dataList.Clear();
            }

            _currentIndex = 0;
        }

        //
        // private method UpdateSettings
        //
        private void UpdateSettings(VelreVioConfiguration config)
        {
            try
            {
                // handles the section where the user browses for a new label
                if (_currentMRUCmbItem != null)
                {
                    // The SDK label is reloaded from the current layout item's label, so the print
                    // path uses the layout shown in the combo.
                    _addinLabel = DLSSDKClassFactory.LoadDLSSDKLabel(_currentMRUCmbItem.Label);
                }

                // handles the section where the user selects a different printer
                if (_currentPrinterCmbItem != null)
                {
                    // The selected printer's name goes into the configuration. The SDK printer
                    // list is created once and refreshed afterwards before the printer is looked
                    // up by that name.
                    config.PrinterName = _currentPrinterCmbItem.Printer.Name;

                    if (_printers == null)
                    {
                        _printers = new DLSPrinterList();
                    }
                    else
                    {
                        _printers.Refresh();
                    }

                    _addinPrinter = _printers.PrinterByName(config.PrinterName);
                }

                // The UI handles printer TwinTurboTray. Need to update config setting if changed.
                config.TwinTurboTray = LabelWriterTwinTurboTray.TwinTurboContinuous;
                // With the roll combo disabled, the tray stays Continuous. When enabled, the
                // selected index is mapped to a tray, and an unselected combo (-1) maps to the
                // left tray; for example, index 1 gives TwinTurboRightTray.
                if (printerTrayCmb.Enabled)
                {
                    if (printerTrayCmb.SelectedIndex == _ctLeftTrayIndex)
                    {
                        config.TwinTurboTray = LabelWriterTwinTurboTray.TwinTurboLeftTray;
                    }
                    else if (printerTrayCmb.SelectedIndex == _ctRightTrayIndex)
                    {
                        config.TwinTurboTray = LabelWriterTwinTurboTray.TwinTurboRightTray;
                    }
                    else if (printerTrayCmb.SelectedIndex == _ctBothTraysIndex)
                    {
                        config.TwinTurboTray = LabelWriterTwinTurboTray.TwinTurboContinuous;
                    }
                    else
                    {
                        config.TwinTurboTray = LabelWriterTwinTurboTray.TwinTurboLeftTray;
                    }
                }

                // Stored as the literal strings "true" and "false", which RepositionDlgCtrls
                // parses back.
                if (ActEnableHistoryChk.Checked)
                {
                    config.SetUserDefinedData(_actEnableHistoryConfigKey, "true"); 
                }
                else
                {
                    config.SetUserDefinedData(_actEnableHistoryConfigKey, "false"); 
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                throw ex;
            }
        }

        #endregion General UI controls handler methods

        #region Dialog controls event handler methods

        //
        // private method PrintAndCloseBtn_Click
        //
        private void PrintAndCloseBtn_Click(object sender, EventArgs e)
        {
            // Printing is refused for a roll-switching printer until a roll is chosen; the message
            // is shown and focus moves to the roll combo.
            PrinterCmbItem pci = printerNameCmb.SelectedItem as PrinterCmbItem;
            if (pci.IsTwinTurbo)
            {
                if (printerTrayCmb.SelectedIndex < 0)
                {
                    MessageBox.Show(
                        this,
                        StringResources.SelectPrinterTray,
                        _addinName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    printerTrayCmb.Focus();
                    return;
                }
            }

            // The original cursor is restored in finally, whatever path the print takes.
            Cursor origCursor = Cursor;
            try
            {
                Cursor = Cursors.WaitCursor;

                // The combo choices must reach the configuration before the check, which validates
                // and resolves the printer and label from it.
                UpdateSettings(_config);

                // The check can replace the SDK fields passed by reference. On failure it may call
                // OnNotAbleToAccessDLSObjects, which focuses the printer combo. When it returns
                // false nothing prints and the dialog stays open.
                if (VelreVio.CheckAddinConfiguration(
                    Text,
                    _config,
                    ref _printers,
                    ref _labelTemplates,
                    ref _addinPrinter,
                    ref _addinLabel,
                    new ShowConfigDialogDelegate(OnNotAbleToAccessDLSObjects)
                    ))
                {
                    // The editor's unsaved text is stored into its record first, so the printed
                    // list includes it.
                    SaveEditChanges();

                    if (_dataTrackingSession != null)
                    {
                        // Usage tracking receives the printer driver, whether the printer is
                        // local, the layout ID and the number of records.
                        _dataTrackingSession.TrackPrinting(_addinPrinter.DriverName, _addinPrinter.IsLocal, _addinLabel.LabelID, _dataList.Count);
                    }

                    _addinPrinter = _printers.PrinterByName(_config.PrinterName);

                    // The whole record list is printed, with the form's right-to-left state passed
                    // on.
                    VelreVio.PrintLabels(
                        Text,
                        _config,
                        _addinPrinter,
                        _addinLabel,
                        _dataList,
                        1,
                        RightToLeft == System.Windows.Forms.RightToLeft.Yes,
                        _dataTrackingSession);

                    // The configured tray is mapped to a roll, defaulting to Left. The printer
                    // entry for that roll, matched by name ignoring case, then records the printed
                    // layout's ID and is saved to the shared file. Later auto-selection uses that
                    // ID to preselect the roll.
                    RollSelection roll = RollSelection.Left;
                    switch (_config.TwinTurboTray)
                    {
                        case LabelWriterTwinTurboTray.TwinTurboLeftTray:
                            roll = RollSelection.Left;
                            break;
                        case LabelWriterTwinTurboTray.TwinTurboRightTray:
                            roll = RollSelection.Right;
                            break;
                        case LabelWriterTwinTurboTray.TwinTurboContinuous:
                            roll = RollSelection.AutoSwitchWholeJob;
                            break;
                    }

                    Printer printer = _dlsPrinters.FirstOrDefault(p => p.Roll == roll &&
                        string.Compare(p.Name, _addinPrinter.Name, true) == 0);

                    if (printer != null)
                    {
                        printer.InsertedLabelInfoId = _addinLabel.LabelID;
                        SavePrintersSettings(false);
                    }

                    // The layout is registered in the recent list under the recent-templates
                    // folder as its template name plus ".label". The list is saved, and the combo
                    // is rebuilt at once rather than waiting for the watcher.
                    if (_currentMRUCmbItem != null)
                    {
                        string templatePath = Path.Combine(App.RecentTemplatesFolder, _currentMRUCmbItem.TemplateName + ".label");
                        _mruLabels.Add(_currentMRUCmbItem.Label, templatePath);
                        SaveMRULabels(false);
                        UpdateMRUCmbData();
                    }

                    // Setting DialogResult closes the modal dialog with OK. An exception before
                    // this point is only traced, so the dialog stays open.
                    DialogResult = DialogResult.OK;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
            finally
            {
                Cursor = origCursor;
            }
        }

        //
        // private method TestPrintBtn_Click
        //
        private void TestPrintBtn_Click(object sender, EventArgs e)
        {
            // Same roll check as Print and Close: a roll-switching printer with no roll chosen
            // cannot test-print.
            PrinterCmbItem pci = printerNameCmb.SelectedItem as PrinterCmbItem;
            if (pci.IsTwinTurbo)
            {
                if (printerTrayCmb.SelectedIndex < 0)
                {
                    MessageBox.Show(
                        this,
                        StringResources.SelectPrinterTray,
                        _addinName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    printerTrayCmb.Focus();
                    return;
                }
            }

            Cursor origCursor = Cursor;
            try
            {
                Cursor = Cursors.WaitCursor;

                UpdateSettings(_config);

                if (VelreVio.CheckAddinConfiguration(
                    Text,
                    _config,
                    ref _printers,
                    ref _labelTemplates,
                    ref _addinPrinter,
                    ref _addinLabel,
                    new ShowConfigDialogDelegate(OnNotAbleToAccessDLSObjectsCfg)
                    ))
                {
                    // The edit is saved to the record list, but the test print below takes its
                    // text straight from the editor, not from the list.
                    SaveEditChanges();

                    // The editor text goes only into the first object named in the configuration.
                    // If the label has no object of that name, the label prints with its existing
                    // data.
                    if (_config.ObjectNameList.Count > 0)
                    {
                        IDLSLabelObject labelObject = _addinLabel.LabelObjectList.LabelObjectByName(_config.ObjectNameList.ObjectName(0));
                        if (labelObject != null)
                        {
                            labelObject.TextData = textBox.Text;
                        }
                    }

                    // Unlike the roll mapping below, the tray mapping falls back to Continuous for
                    // any configured value other than left or right.
                    DLSPrinterTray printerTray = DLSPrinterTray.Continuous;
                    switch (_config.TwinTurboTray)
                    {
                        case LabelWriterTwinTurboTray.TwinTurboLeftTray:
                            printerTray = DLSPrinterTray.LeftTray;
                            break;
                        case LabelWriterTwinTurboTray.TwinTurboRightTray:
                            printerTray = DLSPrinterTray.RightTray;
                            break;
                        default:
                            printerTray = DLSPrinterTray.Continuous;
                            break;
                    }

                    // Tracking counts a single label here, matching the single test print.
                    if (_dataTrackingSession != null)
                    {
                        _dataTrackingSession.TrackPrinting(_addinPrinter.DriverName, _addinPrinter.IsLocal, _addinLabel.LabelID, 1);
                    }

                    // The print goes directly through the SDK label on the chosen tray, and the
                    // dialog stays open afterwards.
                    _addinLabel.PrintOnTray(
                        Text,
                        _addinPrinter,
                        printerTray,
                        1,
                        RightToLeft == System.Windows.Forms.RightToLeft.Yes);

                    // As in Print and Close, the printed layout is recorded against the matching
                    // printer roll; the recent-layout list is not touched by a test print.
                    RollSelection roll = RollSelection.Left;
                    switch (_config.TwinTurboTray)
                    {
                        case LabelWriterTwinTurboTray.TwinTurboLeftTray:
                            roll = RollSelection.Left;
                            break;
                        case LabelWriterTwinTurboTray.TwinTurboRightTray:
                            roll = RollSelection.Right;
                            break;
                        case LabelWriterTwinTurboTray.TwinTurboContinuous:
                            roll = RollSelection.AutoSwitchWholeJob;
                            break;
                    }

                    Printer printer = _dlsPrinters.FirstOrDefault(p => p.Roll == roll &&
                        string.Compare(p.Name, _addinPrinter.Name, true) == 0);

                    if (printer != null)
                    {
                        printer.InsertedLabelInfoId = _addinLabel.LabelID;
                        SavePrintersSettings(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
            finally
            {
                Cursor = origCursor;
            }
        }

        //
        // private method ChangeLabelSelection
        //
        private bool ChangeLabelSelection(ref bool isSelectedLabelBuiltIn, ref string selectedLabelFileName, ref string selectedLabelTemplateName,
            IEnumerable<Printer> dlsPrinters)
        {
            bool selectionChanged = false;
            // The label chooser is created on first use and reused. Its last browse folder
            // round-trips through a user-defined configuration value. The ref arguments change
            // only when the user confirms with a label selected, and only then is true returned.
            if (_selectLabelDlg == null)
            {
                _selectLabelDlg = new SelectLabelDlg(_addinName);
                _selectLabelDlg.StartPosition = FormStartPosition.CenterParent;
            }
            string lastBrowseFolder = string.Empty;
            _config.GetUserDefinedData(_selectLabelDlgLastBrowseFolderConfigKey, out lastBrowseFolder);
            _selectLabelDlg.InitDialog(dlsPrinters, isSelectedLabelBuiltIn, selectedLabelFileName, _onHelp, lastBrowseFolder);
            if (_selectLabelDlg.ShowDialog(this) == DialogResult.OK)
            {
                _config.SetUserDefinedData(_selectLabelDlgLastBrowseFolderConfigKey, _selectLabelDlg.LastBrowseFolder);
                if (_selectLabelDlg.SelectedLabel != null)
                {
                    selectedLabelFileName = _selectLabelDlg.SelectedLabelFileName;
                    isSelectedLabelBuiltIn = _selectLabelDlg.IsSelectedLabelBuiltIn;
                    selectedLabelTemplateName = _selectLabelDlg.SelectedLabelTemplateName;
                    selectionChanged = true;
                }
            }
            return selectionChanged;
        }

        //
        // private method ConfigureAddin
        //
        private bool ConfigureAddin()
        {
            Cursor origCursor = Cursor;
            try
            {
                Cursor = Cursors.WaitCursor;
                // The configuration dialog is created once and reused. UpdateSettings runs first
                // so it opens with the printer, roll and history choices currently shown here.
                if (_configDlg == null)
                {
                    _configDlg = new ConfigDlg(_addinName);
                }

                UpdateSettings(_config);

                _configDlg.StartPosition = FormStartPosition.CenterParent;

                _configDlg.InitDialog(
                    _config,
                    _useDataFormats,
                    _allowQuickPrintConfig,
                    _getAvailableFields,
                    _onHelp,
                    _onConfigShown,
                    _onConfigClosed);

                if (_configDlg.ShowDialog(this) == DialogResult.OK)
                {
                    // After OK, the SDK printer list is created or refreshed, and the printer and
                    // label are re-resolved from the possibly changed configuration. Empty names
                    // leave the previous objects in place.
                    if(_printers == null)
                    {
                        _printers = new DLSPrinterList();
                    } 
                    else
                    {
                        _printers.Refresh();
                    }
                    
                    if (!string.IsNullOrEmpty(_config.PrinterName))
                    {
                        _addinPrinter = _printers.PrinterByName(_config.PrinterName);
                    }

                    if (!string.IsNullOrEmpty(_config.LabelFileName))
                    {
                        _addinLabel = DLSSDKClassFactory.LoadDLSSDKLabel(_config.LabelFileName);
                    }

                    // The recent-layout combo is synchronised with the configured file and display
                    // name. If no item results, the previous current item is selected again.
                    MRUCmbItem selectedMruItem = SelectMRUCmbItem(false, _config.LabelFileName, _config.LabelFileDisplayName);
                    if (selectedMruItem != null)
                    {
                        _currentMRUCmbItem = selectedMruItem;
                    }
                    mruCmb.SelectedItem = _currentMRUCmbItem;

                    PrinterCmbItem printerCmbItem = null;
                    // The configured printer is selected by name, ignoring case. If it is not
                    // listed, the printer and roll selections stay unchanged.
                    foreach (PrinterCmbItem pci in printerNameCmb.Items)
                    {
                        if (pci.Printer.Name.ToUpper() == _config.PrinterName.ToUpper())
                        {
                            printerCmbItem = pci;
                            printerNameCmb.SelectedItem = pci;
                            _currentPrinterCmbItem = pci;
                            break;
                        }
                    }

                    if (printerCmbItem != null)
                    {
                        int trayIndex = _ctUndefinedTrayIndex;
                        switch (_config.TwinTurboTray)
                        {
                            case LabelWriterTwinTurboTray.TwinTurboLeftTray:
                                trayIndex = _ctLeftTrayIndex;
                                break;
                            case LabelWriterTwinTurboTray.TwinTurboRightTray:
                                trayIndex = _ctRightTrayIndex;
                                break;
                            case LabelWriterTwinTurboTray.TwinTurboContinuous:
                                trayIndex = _ctBothTraysIndex;
                                break;
                        }

                        UpdatePrinterTrayCmbState(printerCmbItem, trayIndex);
                    }

                    // A host exception from the update notification is traced and does not stop
                    // the dialog from refreshing.
                    if (_onConfigUpdate != null)
                    {
                        try
                        {
                            _onConfigUpdate();
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError("AddinUIDlg.ConfigureAddin: error calling OnUpdate event handler: {0}",
                                ExceptionUtils.GetExceptionTraceInfo(ex));
                        }
                    }

                    // The editor is reloaded from the record list, so text typed into the box but
                    // not yet saved is replaced.
                    if (_dataList.Count > 0)
                    {
                        textBox.Clear();
                        textBox.Text = _dataList.GetTextData(_currentIndex);
                        textBox.Modified = false;
                    }

                    return true;
                }

                return false;
            }
            finally
            {
                Cursor = origCursor;
            }
        }

        //
        // private method ConfigBtn_Click
        //
        private void ConfigBtn_Click(object sender, EventArgs e)
        {
            // The true or false result of ConfigureAddin is not used by the button.
            ConfigureAddin();
        }

        //
        // private method PrevRecBtn_Click
        //
        private void PrevRecBtn_Click(object sender, EventArgs e)
        {
            // The current record is saved before the index moves, so edits survive navigation; at
            // the first record the click does nothing.
            if (_currentIndex > 0)
            {
                SaveEditChanges();
                _currentIndex--;
                textBox.Text = _dataList.GetTextData(_currentIndex);
                textBox.Modified = false;
                UpdatePrevNextBtnState();
            }
        }
        
        //
        // private method NextRecBtn_Click
        //
        private void NextRecBtn_Click(object sender, EventArgs e)
        {
            // Mirrors PrevRecBtn_Click; at the last record the click does nothing.
            if (_currentIndex < _dataList.Count - 1)
            {
                SaveEditChanges();
                ++_currentIndex;
                textBox.Text = _dataList.GetTextData(_currentIndex);
                textBox.Modified = false;
                UpdatePrevNextBtnState();
            }
        }

        //
        // private method AddinUIDlg_Activated
        //
        private void AddinUIDlg_Activated(object sender, EventArgs e)
        {
            // Each activation returns focus to the editor without selecting its text.
            textBox.Focus();
            textBox.DeselectAll();
        }

        //
        // private method ClipboardPasteBtn_Click
        //
        private void ClipboardPasteBtn_Click(object sender, EventArgs e)
        {
            // Selecting everything first makes the paste replace the whole editor text with the
            // clipboard contents.
            textBox.SelectAll();
            textBox.Paste();
        }

        //
        // private method textBox_DragDrop
        //
        private void textBox_DragDrop(object sender, DragEventArgs e)
        {
            // The dropped text replaces the current selection, or is inserted at the caret when
            // nothing is selected; convertible formats are accepted as text.
            textBox.SelectedText = e.Data.GetData(DataFormats.Text, true) as string;
        }

        //
        // private method textBox_DragEnter
        //
        private void textBox_DragEnter(object sender, DragEventArgs e)
        {
            // Only text offers a Copy effect. For other data the effect stays None, so the drop is
            // refused.
            if (e.Data.GetDataPresent(DataFormats.Text, true))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        //
        // private method CloseBtn_Click
        //
        private void CloseBtn_Click(object sender, EventArgs e)
        {
            // CloseBtn's DialogResult of Cancel closes the form. This handler first writes the
            // combo choices into the configuration, which FormClosed then saves.
            UpdateSettings(_config);
        }

        //
        // public static method FixAddress
        //
        public static string FixAddress(AddressFixer addressFixer, string addressText)
        {
            // The result is an empty string for a null fixer or empty input, and the trimmed input
            // when nothing better is found. Example: "   " trims to length 0 and returns "". The
            // untrimmed text is what is passed to the fixer.
            string fixedAddress = string.Empty;
            if (addressFixer != null)
            {
                if (!string.IsNullOrEmpty(addressText))
                {
                    fixedAddress = addressText.Trim();
                    if (fixedAddress.Length > 0)
                    {
                        try
                        {
                            AddressFixerLib.IFixedAddress address = addressFixer.FixAddress(addressText);
                            // For these match results, a valid exact match is standardized.
                            // Otherwise the single address goes through the list fixer, and its
                            // result is used only when exactly one address comes back.
                            if (address.Result == AddressFixerLib.FixResultEnum.FixResult_MultipleMatches ||
                                address.Result == AddressFixerLib.FixResultEnum.FixResult_ExactMatch ||
                                address.Result == AddressFixerLib.FixResultEnum.FixResult_DefaultMatch)
                            {
                                if (address.IsExactMatchAddressValid)
                                {
                                    fixedAddress = addressFixer.StandardizeAddress(address.GetExactAddress());
                                }
                                else
                                {
                                    List<string> addressList = new List<string>();
                                    addressList.Add(addressText);
                                    List<string> fixedAddresses = new List<string>(FixAddressList(null, addressFixer, addressList));
                                    if (fixedAddresses.Count == addressList.Count)
                                    {
                                        fixedAddress = fixedAddresses[0];
                                    }
                                }
                            }

                            else
                            {
                                fixedAddress = addressText.Trim();
                                if (fixedAddress.Length > 0)
                                {
                                    // For other results the quick fix supplies the text.
                                    fixedAddress = addressFixer.FixAddressQuick(addressText);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors are shown to the user and traced; the value returned is
                            // whatever fixedAddress held when the exception occurred.
                            MessageBox.Show(ex.Message, "Address Fixer", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            Trace.TraceError(ex.ToString());
                        }
                    }
                }
            }
            return fixedAddress;
        }

        //
        // public static method FixAddressList
        //
        public static IEnumerable<string> FixAddressList(Form parentFrm, AddressFixer addressFixer, IEnumerable<string> addresses)
        {
            // The returned list is never null. A null fixer, null input or an exception yields an
            // empty list, which callers treat as no result. Exceptions are reported in a message
            // box.
            List<string> addressList = null; 
            if (addressFixer != null)
            {
                if (addresses != null)
                {
                    try
                    {
                        // The parent form and the help callback are passed so the fixer's own UI
                        // can be owned by the dialog and can open help.
                        addressList = new List<string>(addressFixer.FixAddresses(parentFrm, addresses, AddressFixerHelp));
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Address Fixer", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        addressList = null;
                    }
                }
            }

            if (addressList == null)
            {
                addressList = new List<string>();
            }

            return addressList;
        }
        
        //
        // public static method AddressFixerHelp 
        //
        public static void AddressFixerHelp()
        {
            // Opens a fixed help topic by its context ID.
            DlsHelp.Show(1032);
        }

        //
        // private method FixCurrentAddress
        //
        private void FixCurrentAddress(AddressFixer addrFixer)
        {
            // Modified is set so a later SaveEditChanges also writes the fixed text. When records
            // exist, the current one is updated at once; with an empty list the text stays in the
            // editor until SaveEditChanges appends it.
            string addressText = AddinUIDlg.FixAddress(addrFixer, textBox.Text);
            textBox.Text = addressText;
            textBox.Modified = true;
            
            if (_dataList.Count > 0)
            {
                _dataList.SetTextData(_currentIndex, addressText);
            }
        }

        //
        // private method FixAllAddresses
        //
        private void FixAllAddresses(DYMO.AddressFixer.AddressFixer addrFixer)
        {
            // The editor's unsaved edit goes into its record first, so it is fixed too.
            SaveEditChanges();
            // Results are written back by position. An empty result from a failed fix leaves every
            // record unchanged. A shorter result list updates only its first records.
            List<string> fixedResults = new List<string>(FixAddressList(this, addrFixer, _dataList.Records));

            for (int index = 0; index < fixedResults.Count; index++)
            {
                _dataList.SetTextData(index, fixedResults[index]);
            }

            // The editor shows the fixed current record. Modified is set, so the next
            // SaveEditChanges writes the same text back to that record.
            textBox.Text = _dataList.GetTextData(_currentIndex);
            textBox.Modified = true;
        }

        //
        // private method FixAddrrBtn_Click
        //
        private void FixAddrrBtn_Click(object sender, EventArgs e)
        {
            // The fixer is built once from the default settings and reused for later clicks.
            if (_addressFixer == null)
            {
                AddressFixerSettings settings = AddressFixerSettings.Default;
                _addressFixer = new AddressFixer(settings.Standardization, settings.LeaveOutPunctuation,
                    settings.MixCaseDict);
            }

            // Zero or one record uses the single-address fixer; larger lists are fixed together in
            // one batch.
            if (_dataList.Count <= 1)
            {
                FixCurrentAddress(_addressFixer);
            }
            else
            {
                FixAllAddresses(_addressFixer);
            }
        }

        //
        // private method AddinUIDlg_Paint
        //
        private void AddinUIDlg_Paint(object sender, PaintEventArgs e)
        {
            // The rectangle uses the outer form size, so the vertical gradient from the light
            // system color to a faint dark tint with alpha 50 spans at least the whole client
            // area. The brush is disposed after each paint.
            Rectangle clntRc = new Rectangle(0, 0, this.Width, this.Height);
            using (LinearGradientBrush gradientBearBr = new LinearGradientBrush(clntRc, SystemColors.ControlLightLight,
                Color.FromArgb(50, SystemColors.ControlDark), LinearGradientMode.Vertical))
            {
                e.Graphics.FillRectangle(gradientBearBr, clntRc);
            }
        }
         
        //
        // private method ShowActHistoryEditCtrl
        //
        private void ShowActHistoryEditCtrl(bool show)
        {
            // Returning early when visibility already matches avoids resizing the form twice for
            // the same state.
            if (ActHistoryCtrlsGrb.Visible == show)
            {
                // nothing to do
                return;
            }

            // Anchors are pinned as in RepositionDlgCtrls so the height change below moves no
            // control except CloseBtn, which is set explicitly.
            AnchorStyles textBoxAnchor = textBox.Anchor;
            textBox.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles printAndCloseBtnAnchor = PrintAndCloseBtn.Anchor;
            PrintAndCloseBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles configBtnAnchor = ConfigBtn.Anchor;
            ConfigBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles addrFixerBtnAnchor = FixAddrrBtn.Anchor;
            FixAddrrBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles clipboardBtnAnchor = ClipboardPasteBtn.Anchor;
            ClipboardPasteBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles prevRecBtnAnchor = PrevRecBtn.Anchor;
            PrevRecBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles nextRecBtnAnchor = NextRecBtn.Anchor;
            NextRecBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles testPrintBtnAnchor = TestPrintBtn.Anchor;
            TestPrintBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles printerSelectGroupBoxAnchor = LayoutAndPrinterSelectionGrb.Anchor;
            LayoutAndPrinterSelectionGrb.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles mruLabelCaptionAnchor = mruLbl.Anchor;
            mruLbl.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles mruLabelCmbAnchor = mruCmb.Anchor;
            mruCmb.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles printerNameCaptionAnchor = printerNameLbl.Anchor;
            printerNameLbl.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles printerNameCmbAnchor = printerNameCmb.Anchor;
            printerNameCmb.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles printerTrayCaptionLoc = printerTrayLbl.Anchor;
            printerTrayLbl.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles trayCmbAnchor = printerTrayCmb.Anchor;
            printerTrayCmb.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles actHistEnableChkAnchor = ActEnableHistoryChk.Anchor;
            ActEnableHistoryChk.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles actHistGroupBoxAnchor = ActHistoryCtrlsGrb.Anchor;
            ActHistoryCtrlsGrb.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles actHistEditAnchor = ActHistoryEdit.Anchor;
            ActHistoryEdit.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            AnchorStyles closeBtnAnchor = CloseBtn.Anchor;
            CloseBtn.Anchor = AnchorStyles.Left | AnchorStyles.Top;

            try
            {
                // The minimum size is cleared so hiding the group box can shrink the form; the
                // finally block sets the new minimum.
                MinimumSize = new Size(0, 0);

                ActHistoryCtrlsGrb.Visible = show;

                int closeBtnTop = 0;
                // Close placement and the form height follow the same formulas as
                // InitActAddinCtrls, so toggling the checkbox reproduces the initial layout.
                if (show)
                {
                    closeBtnTop = ActHistoryCtrlsGrb.Top + ActHistoryCtrlsGrb.Height + _ctAfterActHistCtrlsGrbGap;
                }
                else
                {
                    closeBtnTop = ActEnableHistoryChk.Top + (ActEnableHistoryChk.Height - CloseBtn.Height) / 2;
                }

                CloseBtn.Top = closeBtnTop;
                Height = CloseBtn.Bottom + _ctDefaultDlgVSpacing;
            }
            finally
            {
                textBox.Anchor = textBoxAnchor;
                PrintAndCloseBtn.Anchor = printAndCloseBtnAnchor;
                ConfigBtn.Anchor = configBtnAnchor;
                FixAddrrBtn.Anchor = addrFixerBtnAnchor;
                ClipboardPasteBtn.Anchor = clipboardBtnAnchor;
                PrevRecBtn.Anchor = prevRecBtnAnchor;
                NextRecBtn.Anchor = nextRecBtnAnchor;
                TestPrintBtn.Anchor = testPrintBtnAnchor;
                LayoutAndPrinterSelectionGrb.Anchor = printerSelectGroupBoxAnchor;
                mruLbl.Anchor = mruLabelCaptionAnchor;
                mruCmb.Anchor = mruLabelCmbAnchor;
                printerNameLbl.Anchor = printerNameCaptionAnchor;
                printerNameCmb.Anchor = printerNameCmbAnchor;
                printerTrayLbl.Anchor = printerTrayCaptionLoc;
                printerTrayCmb.Anchor = trayCmbAnchor;
                ActEnableHistoryChk.Anchor = actHistEnableChkAnchor;
                ActHistoryCtrlsGrb.Anchor = actHistGroupBoxAnchor;
                ActHistoryEdit.Anchor = actHistEditAnchor;
                CloseBtn.Anchor = closeBtnAnchor;

                // MinimumSize is applied after the anchors are restored, using the same formulas
                // as InitActAddinCtrls, for example 483 versus 375 with a base of 350.
                if (show)
                {
                    MinimumSize = new Size(_ctMinDlgWidth, _ctMinDlgHeight + (ActEnableHistoryChk.Height + ActHistoryCtrlsGrb.Height + _ctAfterActHistCtrlsGrbGap) +
                        _ctAfterActHistCtrlsGrbGap);
                }
                else
                {
                    MinimumSize = new Size(_ctMinDlgWidth, _ctMinDlgHeight + ActEnableHistoryChk.Height + _ctAfterActHistCtrlsGrbGap);
                }
            }
        }

        //
        // private method EnableActHistoryChk_CheckedChanged
        //
        private void EnableActHistoryChk_CheckedChanged(object sender, EventArgs e)
        {
            // During InitDialog the checkbox is set programmatically, and InitActAddinCtrls
            // already lays out the controls, so the change is ignored here.
            if (_isInitializing)
            {
                return;
            }

            ShowActHistoryEditCtrl(ActEnableHistoryChk.Checked);
        }

        //
        // public property ActRecordHistoryText
        //
        public string ActRecordHistoryText
        {
            get
            {
                // With the checkbox cleared, the history text reads as empty even if the edit box
                // still holds text.
                if (ActEnableHistoryChk.Checked)
                {
                    return ActHistoryEdit.Text.Trim();
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                // Stored trimmed, so the getter and setter agree on surrounding whitespace.
                ActHistoryEdit.Text = value.Trim(); 
            }
        }

        //
        // private method AddinUIDlg_Shown
        //
        private void AddinUIDlg_Shown(object sender, EventArgs e)
        {
            // A host exception from the shown notification is traced and does not stop the dialog
            // from opening; focus then moves to the editor.
            if (_onShown != null)
            {
                try
                {
                    _onShown(this);
                }
                catch 
                {
                    Trace.TraceError("AddinUIDlg.AddinUIDlg_Shown(): error in OnShown() event handler");
                }
            }
            textBox.Focus();
        }

        //
        // private method AddinUIDlg_FormClosed
        //
        private void AddinUIDlg_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Printer settings and the recent list are saved only when the host supplied a close
            // callback. Both saves leave their watchers stopped. A printer-settings save failure
            // is rethrown and caught here, which also skips the recent-list save and the callback.
            if (_onClosed != null)
            {
                try
                {
                    SavePrintersSettings(true);
                    SaveMRULabels(true);
                    _onClosed(this);
                }
                catch
                {
                    Trace.TraceError("AddinUIDlg.AddinUIDlg_Shown(): error in OnClosed() event handler");
                }
            }

            // The host's record list is emptied and the label's data sources cleared after the
            // host has been notified.
            ClearDataList();

            if (_addinLabel != null)
            {
                _addinLabel.ClearDataSources();
            }

            // The configuration is saved last, with the selected printer's name when one is
            // selected.
            if (_config != null)
            {
                if (_currentPrinterCmbItem != null)
                {
                    _config.PrinterName = _currentPrinterCmbItem.Printer.Name;
                }
                _config.Save();
            }
        }

        //
        // private method printerNameCmb_SelectionChangeCommitted
        //
        private void printerNameCmb_SelectionChangeCommitted(object sender, EventArgs e)
        {
            try
            {
                // The new printer is evaluated only when a current layout with a loaded label
                // exists. Otherwise the roll combo is reset from the existing
                // _currentPrinterCmbItem with no roll chosen.
                PrinterCmbItem pci = (PrinterCmbItem)printerNameCmb.SelectedItem;

                int trayIndex = _ctUndefinedTrayIndex;
                if (_currentMRUCmbItem != null && pci != null && _currentMRUCmbItem.Label != null)
                {
                    if (pci.Printer.IsLabelTypeSupported(_currentMRUCmbItem.Label.Info))
                    {
                        // Looks for a roll entry of the chosen printer that last had this layout
                        // inserted, so the roll combo can preselect that roll.
                        Printer printer = _dlsPrinters.FirstOrDefault(p => p.InsertedLabelInfoId == _currentMRUCmbItem.Label.Info.Id &&
                            string.Compare(p.Name, pci.Printer.Name, true) == 0);
                        if (printer != null)
                        {
                            // The roll entry found maps to a roll index, and UseAutoRoll overrides
                            // it to both rolls. Example: a Left entry with UseAutoRoll set selects
                            // both rolls. Without a matching entry, the roll combo is left
                            // unselected.
                            switch (printer.Roll)
                            {
                                case RollSelection.Left:
                                    trayIndex = _ctLeftTrayIndex;
                                    break;
                                case RollSelection.Right:
                                    trayIndex = _ctRightTrayIndex;
                                    break;
                                case RollSelection.AutoSwitchWholeJob:
                                    trayIndex = _ctBothTraysIndex;
                                    break;
                            }

                            if (printer.UseAutoRoll)
                            {
                                trayIndex = _ctBothTraysIndex;
                            }
                        }
                        _currentPrinterCmbItem = pci;
                    }
                    else // printer mismatched
                    {
                        // When the printer cannot take the current layout, the user may pick a new
                        // layout from those this printer supports. Cancelling the question or the
                        // chooser puts the combo back on the previous printer.
                        DialogResult res = MessageBox.Show(
                            this,
                            StringResources.PrinterMismatchLabel_SelectLayout,
                            _addinName,
                            MessageBoxButtons.OKCancel,
                            MessageBoxIcon.Question);

                        if (res == DialogResult.OK)
                        {
                            Cursor origCursor = Cursor;
                            try
                            {
                                Cursor = Cursors.WaitCursor;

                                MRUCmbItem selectMruItem = null;

                                bool isSelectedLabelBuiltIn = false;
                                string selectedLabelFileName = string.Empty;
                                string selectedLabelTemplateName = string.Empty;

                                IEnumerable<Printer> dlsPrinters = new List<Printer> { pci.Printer };

                                if (ChangeLabelSelection(ref isSelectedLabelBuiltIn, ref selectedLabelFileName, ref selectedLabelTemplateName,
                                    dlsPrinters))
                                {
                                    selectMruItem = SelectMRUCmbItem(isSelectedLabelBuiltIn, selectedLabelFileName, selectedLabelTemplateName);
                                }

                                // A new layout was chosen, so the printer is adopted, the layout
                                // is copied into the configuration and saved, and the Print button
                                // is enabled if the editor has text. The roll combo is still reset
                                // with no roll chosen below.
                                if (selectMruItem != null)
                                {
                                    _currentPrinterCmbItem = pci;

                                    if (_currentPrinterCmbItem != null)
                                    {
                                        _config.PrinterName = _currentPrinterCmbItem.Printer.Name;
                                    }
                                    _config.SaveLabelAsFile(selectMruItem.Label, selectMruItem.TemplateName);
                                    _config.Save();

                                    _currentMRUCmbItem = selectMruItem;
                                    mruCmb.SelectedItem = _currentMRUCmbItem;
                                    PrintAndCloseBtn.Enabled = textBox.Text.Length > 0;
                                }
                                else
                                {
                                    printerNameCmb.SelectedItem = _currentPrinterCmbItem;
                                }
                            }
                            finally
                            {
                                Cursor = origCursor;
                            }
                        }
                        else
                        {
                            printerNameCmb.SelectedItem = _currentPrinterCmbItem;
                        }
                    }
                }
                UpdatePrinterTrayCmbState(_currentPrinterCmbItem, trayIndex);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                // Errors are traced and rethrown from the event handler; the mruCmb handler only
                // traces.
                throw ex;
            }
        }

        //
        // private method printerNameCmb_DrawItem
        //
        private void printerNameCmb_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Index -1 is the edit portion with nothing selected; only the focus rectangle is
            // drawn for it.
            if (e.Index >= 0 && e.Index < printerNameCmb.Items.Count)
            {
                PrinterCmbItem item = (PrinterCmbItem)printerNameCmb.Items[e.Index];
                e.DrawBackground();
                Brush brush = SystemBrushes.ControlText;
                Font font = e.Font;
                // Grey text marks a printer that cannot take the current layout's label type, or
                // an offline printer, which also gets the offline status text appended. The
                // highlight color for the selected item overrides both.
                if (_currentMRUCmbItem != null &&
                    _currentMRUCmbItem.Label != null &&
                    !item.Printer.IsLabelTypeSupported(_currentMRUCmbItem.Label.Info))
                {
                    brush = SystemBrushes.GrayText;
                }
                string text = item.ToString();
                if (!item.Printer.IsConnected)
                {
                    brush = SystemBrushes.GrayText;
                    text = text + " " + StringResources.OfflinePrinterStatus;
                }
                if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                {
                    brush = SystemBrushes.HighlightText;
                }
                e.Graphics.DrawString(text, font, brush, e.Bounds);
            }
            e.DrawFocusRectangle();
        }

        //
        // private method  SelectMRUCmbItem
        private MRUCmbItem SelectMRUCmbItem(bool isSeletedLabeBuiltIn, string selectedLabelFileName, string selectedTemplateName)
        {
            // Finds or creates the recent-combo item for a chosen layout. A built-in layout is
            // first loaded from resources and saved through the configuration, after which the
            // configuration's file and display name are used. For example, with [A a.label, B
            // b.label, Other], choosing c.label named "B" replaces B in place, while d.label named
            // "D" is inserted before Other.
            MRUCmbItem selectedMruItem = null;

            if (isSeletedLabeBuiltIn)
            {
                Label newLabel;
                // The resource stream is disposed as soon as the label has been read from it.
                using (Stream stream = App.GetResourceStream(selectedLabelFileName).Stream)
                {
                    newLabel = Label.Load(stream);
                }
                if (newLabel != null)
                {
                    _config.SaveLabelAsFile(newLabel, selectedTemplateName);

                    selectedLabelFileName = _config.LabelFileName;
                    selectedTemplateName = _config.LabelFileDisplayName;
                }
            }
           
            // Items are scanned in order, and the first hit ends the scan. An item with the same
            // path (case-sensitive) is reused, or replaced when its display name differs. A
            // non-marker item with the same display name is replaced by an item for the new file,
            // so a name match can win over a later path match.
            for (int i = 0; i < mruCmb.Items.Count; i++)
            {
                MRUCmbItem item = (MRUCmbItem)mruCmb.Items[i];
                if (item.FilePath == selectedLabelFileName)
                {
                    if (item.TemplateName != selectedTemplateName)
                    {
                        try
                        {
                            // The user could have changed the template name in ConfigureAddin, or it could be empty
                            selectedMruItem = new MRUCmbItem(selectedLabelFileName, selectedTemplateName);
                            // Inserting at i and then removing i + 1 swaps the item while keeping
                            // its position in the list.
                            mruCmb.Items.Insert(i, selectedMruItem);
                            mruCmb.Items.RemoveAt(i + 1);
                        }
                        catch
                        {
                            Trace.TraceError("mruCmb_SelectionChangeCommitted(): 1: Failed to create MRU ComboBox item.");
                        }
                    }
                    else
                    {
                        selectedMruItem = item;
                    }
                    break;
                }
                else
                {
                    if (!item.IsMoreFiles)
                    {
                        if (item.TemplateName == selectedTemplateName)
                        {
                            try
                            {
                                // The user could have changed the template name in ConfigureAddin
                                selectedMruItem = new MRUCmbItem(selectedLabelFileName, selectedTemplateName);
                                mruCmb.Items.Insert(i, selectedMruItem);
                                mruCmb.Items.RemoveAt(i + 1);
                            }
                            catch
                            {
                                Trace.TraceError("mruCmb_SelectionChangeCommitted(): 2: Failed to create MRU ComboBox item.");
                            }
                            break;
                        }
                    }
                }
            }  
            // Without a match, the new item goes in front of the trailing "Other..." marker. A
            // label that fails to load is traced, and null is returned.
            if (selectedMruItem == null)
            {
                try
                {
                    selectedMruItem = new MRUCmbItem(selectedLabelFileName, selectedTemplateName);
                    mruCmb.Items.Insert(mruCmb.Items.Count - 1, selectedMruItem);
                }
                catch
                {
                    Trace.TraceError("mruCmb_SelectionChangeCommitted(): 3: Failed to create MRU ComboBox item.");
                }
            }

            return selectedMruItem;
        }

        //
        // private method mruCmb_SelectionChangeCommitted
        //
        private void mruCmb_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // The flag blocks re-entry while this handler runs the label chooser and changes the
            // combo selection; finally always clears it.
            if (_isUpdatingMruCmb)
            {
                return;
            }
            _isUpdatingMruCmb = true;

            try
            {
                MRUCmbItem selectMruItem = (MRUCmbItem)mruCmb.SelectedItem;

                if (selectMruItem != null)
                {   
                    // Choosing "Other..." opens the label chooser with the printers listed in the
                    // combo. The selection is nulled first, so cancelling keeps the current
                    // layout.
                    if (selectMruItem.IsMoreFiles)
                    {
                        Cursor origCursor = Cursor;
                        try
                        {
                            Cursor = Cursors.WaitCursor;
                            selectMruItem = null;

                            bool isSelectedLabelBuiltIn = false;
                            string selectedLabelFileName = string.Empty;
                            string selectedLabelTemplateName = string.Empty;

                            List<Printer> dlsPrinters = new List<Printer>();
                            foreach (PrinterCmbItem pci in _printerCmbItems)
                            {
                                dlsPrinters.Add(pci.Printer);
                            }

                            if (ChangeLabelSelection(ref isSelectedLabelBuiltIn, ref selectedLabelFileName, ref selectedLabelTemplateName,
                                dlsPrinters))
                            {
                                selectMruItem = SelectMRUCmbItem(isSelectedLabelBuiltIn, selectedLabelFileName, selectedLabelTemplateName);
                            }
                        }
                        finally
                        {
                            Cursor = origCursor;
                        }
                    }

                    bool labelAndPrinterTypeMatches = true;
                    
                    // A chosen layout is copied into the configuration with the current printer
                    // name and saved, then becomes the current item.
                    if (selectMruItem != null)
                    {
                        if (_currentPrinterCmbItem != null)
                        {
                            _config.PrinterName = _currentPrinterCmbItem.Printer.Name;
                        }

                        _config.SaveLabelAsFile(selectMruItem.Label, selectMruItem.TemplateName);
                        _config.Save();

                        _currentMRUCmbItem = selectMruItem;
                    }

                    // Reselecting the current item also moves the combo off the "Other..." marker
                    // after a cancelled choice.
                    mruCmb.SelectedItem = _currentMRUCmbItem;

                    // The printer and roll are re-picked to suit the new layout before
                    // compatibility is checked.
                    UpdatePrinterSelectionCtrls();
             
                    PrinterCmbItem item = (PrinterCmbItem)printerNameCmb.SelectedItem;
                    // A mismatch between the selected printer and the layout's label type gives a
                    // warning and disables Print. A missing printer or layout also disables it. A
                    // layout item without a loaded label counts as matching.
                    if (item != null && _currentMRUCmbItem != null)
                    {
                        if (_currentMRUCmbItem.Label != null)
                        {
                            labelAndPrinterTypeMatches = item.Printer.IsLabelTypeSupported(
                                _currentMRUCmbItem.Label.Info);
                        }

                        if (!labelAndPrinterTypeMatches)
                        {
                             MessageBox.Show(
                                 this,
                                 StringResources.LabelMismatchPrinter,
                                 _addinName,
                                 MessageBoxButtons.OK,
                                 MessageBoxIcon.Warning);
                        }
                    }
                    else
                    {
                        labelAndPrinterTypeMatches = false;
                    }

                    PrintAndCloseBtn.Enabled = labelAndPrinterTypeMatches && textBox.Text.Length > 0;
                }
            }  
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
            finally
            {
                _isUpdatingMruCmb = false;
            }
        }

        //
        // private method UpdatePrinterSelectionCtrls
        //
        private void UpdatePrinterSelectionCtrls()
        {
            // With nothing selected the name is empty, so AutoSelectPrinter's lookup usually finds
            // no entry and the selection stays as it is.
            string printerName = string.Empty;
            PrinterCmbItem printerCmbItem = (PrinterCmbItem)printerNameCmb.SelectedItem;
            if (printerCmbItem != null)
            {
                printerName = printerCmbItem.Printer.Name;
            }

            AutoSelectPrinter(printerName);
        }

        //
        // private method ChangePrinterAction
        //
        private void ChangePrinterAction(IDlsPrinter bestMatchPrinter)
        {
            // Callback for PrinterSelection.ChangePrinter. It selects the combo item for the
            // best-match printer (name ignoring case) and maps its roll to a roll index, where
            // UseAutoRoll forces both rolls. A printer missing from the combo changes nothing.
            PrinterCmbItem cmbItem = _printerCmbItems.FirstOrDefault(p =>
                string.Compare(p.Printer.Name, bestMatchPrinter.Name, true) == 0);
            if (cmbItem != null)
            {
                printerNameCmb.SelectedItem = cmbItem;
                _currentPrinterCmbItem = cmbItem;
                int trayIndex = _ctUndefinedTrayIndex;
                switch (bestMatchPrinter.Roll)
                {
                    case RollSelection.Left:
                        trayIndex = _ctLeftTrayIndex;
                        break;
                    case RollSelection.Right:
                        trayIndex = _ctRightTrayIndex;
                        break;
                    case RollSelection.AutoSwitchWholeJob:
                        trayIndex = _ctBothTraysIndex;
                        break;
                }

                if (bestMatchPrinter.UseAutoRoll)
                {
                    trayIndex = _ctBothTraysIndex;
                }

                UpdatePrinterTrayCmbState(cmbItem, trayIndex);
            }
        }

        //
        // private method AutoSelectPrinter
        //
        private void AutoSelectPrinter(string printerName)
        {
            // Without a current layout label there is nothing to match against, so the printer
            // selection is left alone.
            Label addinLabel = _currentMRUCmbItem != null ? _currentMRUCmbItem.Label : null;
            if (addinLabel == null)
            {
                return;
            }

            // The roll comes from the roll combo, and an unselected or disabled combo (-1) is
            // treated as Left.
            RollSelection roll = RollSelection.Left;
            if (printerTrayCmb.SelectedIndex == _ctLeftTrayIndex)
            {
                roll = RollSelection.Left;
            }
            else if (printerTrayCmb.SelectedIndex == _ctRightTrayIndex)
            {
                roll = RollSelection.Right;
            }
            else if (printerTrayCmb.SelectedIndex == _ctBothTraysIndex)
            {
                roll = RollSelection.AutoSwitchWholeJob;
            }

            // Finds the named printer's entry for that roll, ignoring case. With both rolls chosen
            // on a roll-switching printer, the first entry with that name matches whatever its
            // roll. Example: a Left entry may be picked and then get UseAutoRoll set.
            Printer printer = _dlsPrinters.FirstOrDefault(p => string.Compare(p.Name, printerName, true) == 0 &&
                (p.Roll == roll || (_currentPrinterCmbItem != null && _currentPrinterCmbItem.IsTwinTurbo &&
                roll == RollSelection.AutoSwitchWholeJob)));
            if (printer == null)
            {
                return;
            }

            // The entry's auto-roll flag follows the choice and it becomes the current printer.
            // PrinterSelection then weighs the whole collection against the layout's label info
            // and reports the best match through ChangePrinterAction.
            printer.UseAutoRoll = roll == RollSelection.AutoSwitchWholeJob;
            _dlsPrinters.CurrentPrinter = printer;
            var printerSelection = new PrinterSelection(_dlsPrinters.Cast<IDlsPrinter>(), _dlsPrinters.CurrentPrinter, addinLabel.Info);
            // do the selection silently without forcing UI about label/printer type mismatch
            printerSelection.ChangePrinter(true, ChangePrinterAction);
        }

        //
        // private method UpdatePrintAndCloseBtnState
        //
        private void UpdatePrintAndCloseBtnState()
        {
            // Empty text disables Print. With text, the button is re-evaluated only while
            // disabled: it needs a loaded layout with label info and a current printer that
            // supports that label type. Once enabled, it stays enabled until the text is emptied
            // or another handler disables it.
            if (textBox.Text.Length > 0)
            {
                if(!PrintAndCloseBtn.Enabled)
                {
                    if (_currentMRUCmbItem != null && _currentPrinterCmbItem != null)
                    {
                        PrintAndCloseBtn.Enabled = (_currentMRUCmbItem.Label != null) &&
                            (_currentMRUCmbItem.Label.Info != null) &&
                            (_currentPrinterCmbItem.Printer != null) &&
                            _currentPrinterCmbItem.Printer.IsLabelTypeSupported(_currentMRUCmbItem.Label.Info);
                    }
                    else
                    {
                        PrintAndCloseBtn.Enabled = false;
                    }
                }
            }
            else
            {
                PrintAndCloseBtn.Enabled = false;
            }
        } 

        //
        // private method textBox_TextChanged
        //
        private void textBox_TextChanged(object sender, EventArgs e)
        {
            // Runs for programmatic Text assignments as well, such as record navigation and
            // InitDialog.
            UpdatePrintAndCloseBtnState();
        }

        #endregion Dialog controls event handler methods

        #region member fields

        /// <summary>
        /// Used as the caption of this dialog's message boxes and passed to the child dialogs.
        /// </summary>
        private string _addinName = string.Empty; 

        // Callbacks
        private GetAvailableFieldsDelegate _getAvailableFields = null;
        /// <summary>
        /// Host callbacks stored by InitDialog; several are forwarded to ConfigDlg and
        /// SelectLabelDlg rather than called here.
        /// </summary>
        private GetDefaultFormatsDelegate _getDefaultFormats = null;
        private ConfigUpdateDelegate _onConfigUpdate = null;
        /// <summary>
        /// When null, the help button only traces an error; SelectLabelDlg and ConfigDlg receive it
        /// as well.
        /// </summary>
        private AddinUIHelpDelegate _onHelp = null;
        private AddinUIShownDelegate _onShown = null;
        private AddinUIClosedDelegate _onClosed = null;
        private AddinConfigUIShownDelegate _onConfigShown = null;
        private AddinConfigUIClosedDelegate _onConfigClosed = null;

        /// <summary>
        /// The _config object holds the DymoAddin's configuration information.
        /// </summary>
        private VelreVioConfiguration _config = null;

        /// <summary>
        /// A list of one or more strings for the Dymo label.
        /// </summary>
        private DLSTextDataList _dataList = null; 

        /// <summary>
        /// Should data formats be used?
        /// </summary>
        private bool _useDataFormats = false;


        /// <summary>
        /// Should QuickPrint be available for OnConfigureAddin dialog ?
        /// </summary>
        private bool _allowQuickPrintConfig = false;

        /// <summary>
        /// Should the Paste from Clipboard button be used?
        /// </summary>
        private bool _usePasteBtn = false;

        /// <summary>
        /// The act add-in can use extra controls in this UI form to record usage history for the user.
        /// </summary>
        private bool _useActAddinCtrls = false;

        /// <summary>
        /// The index of the label string currently being viewed and edited.
        /// </summary>
        private int _currentIndex = 0;

        /// <summary>
        /// The minimum width of this dialog box.
        /// </summary>
        private int _ctMinDlgWidth = 410;

        /// <summary>
        /// The minimum height of this dialog box.
        /// </summary>
        private int _ctMinDlgHeight = 350;

        /// <summary>
        /// Defaults are replaced in the constructor by the positions returned from Items.Add. -1
        /// matches the SelectedIndex of a combo with no selection.
        /// </summary>
        private int _ctLeftTrayIndex = 0;
        private int _ctRightTrayIndex = 1;
        private int _ctBothTraysIndex = 2;
        private int _ctUndefinedTrayIndex = -1;

        /// <summary>
        /// Replaced by the designer width in the constructor.
        /// </summary>
        private int _ctOrigPrintAndCloseBtnWidth = 90;

        /// <summary>
        /// Tracking DLS usage sessions.
        /// </summary>
        private DataTrackingSession _dataTrackingSession = null;

        /// <summary>
        /// A flag that indicates whether or not the UI is being initialized
        /// </summary>
        private bool _isInitializing = false; 

        /// <summary>
        /// A flag that indicates whether or not the printer has twin turbo capability
        /// </summary>
        private bool _hasTwinTurbo = false; 

        // MRU list control items
        private RecentTemplates _mruLabels = null;
        /// <summary>
        /// Watches the recent-layouts file once InitMRUCtrls has found it; SaveMRULabels pauses it
        /// around its own writes.
        /// </summary>
        private FileWatcher _mruLabelsWatcher;
        /// <summary>
        /// Layout item shown as current. It stays null until a layout is known, and many handlers
        /// test it before using its label.
        /// </summary>
        private MRUCmbItem _currentMRUCmbItem;
         
        // Printers
        private Printers _dlsPrinters;
        /// <summary>
        /// Same items as printerNameCmb in combo order, refilled by InitPrinterCtrls.
        /// </summary>
        private List<PrinterCmbItem> _printerCmbItems = new List<PrinterCmbItem>();
        private FileWatcher _sharedPrinterSettingsWatcher;
        /// <summary>
        /// Last printer accepted by the handlers; the printer combo is reset to it when a layout
        /// change is cancelled.
        /// </summary>
        private PrinterCmbItem _currentPrinterCmbItem;

        // DLS SDK
        private DLSPrinterList _printers = null;
        /// <summary>
        /// Passed by reference to CheckAddinConfiguration only.
        /// </summary>
        private DLSLabelList _labelTemplates = null;
        /// <summary>
        /// SDK label and printer used for printing. UpdateSettings, CheckAddinConfiguration and
        /// ConfigureAddin set them.
        /// </summary>
        private IDLSLabel _addinLabel = null;
        private IDLSPrinter _addinPrinter = null;

        /// <summary>
        /// A flag indicating whether or not to show previous and next buttons.
        /// </summary>
        bool _lastShowPrevNextBtnState = true;

        /// <summary>
        /// Child dialogs and the address fixer are created on first use and reused for the life of
        /// this form.
        /// </summary>
        private SelectLabelDlg _selectLabelDlg= null;
        private ConfigDlg _configDlg = null;
        private AddressFixer _addressFixer = null;

        // Guards mruCmb_SelectionChangeCommitted against re-entry.
        private bool _isUpdatingMruCmb = false;

        #region Constants

        /// <summary>
        /// Added below the lowest control's client-coordinate bottom to give the form's outer
        /// Height, so it covers the title bar and borders as well as a margin.
        /// </summary>
        private const int _ctDefaultDlgVSpacing = 43;
        /// <summary>
        /// Vertical gap below the history group box; it also appears twice in the minimum-height
        /// formulas.
        /// </summary>
        private const int _ctAfterActHistCtrlsGrbGap = 8;
        /// <summary>
        /// Gap kept between the editor's bottom and the test-print button.
        /// </summary>
        private const int _ctSpaceBetweenCtrls = 6;

        // Act addin config key strings.
        private const string _actEnableHistoryConfigKey = "EnableActHistory";
        /// <summary>
        /// User-defined configuration key holding the label chooser's last browse folder.
        /// </summary>
        private const string _selectLabelDlgLastBrowseFolderConfigKey = "SelectLabelDlg.LastBrowseFolder";

        #endregion Constants

        /// <summary>
        /// Passed to CheckAddinConfiguration by the print button. It moves focus to the printer
        /// combo and returns false without replacing addinPrinter.
        /// </summary>
        private bool OnNotAbleToAccessDLSObjects(ref IDLSPrinter addinPrinter)
        {
            printerNameCmb.Focus();
            return false; 
        } 

        /// <summary>
        /// Same behavior, passed by the test-print button.
        /// </summary>
        private bool OnNotAbleToAccessDLSObjectsCfg(ref IDLSPrinter addinPrinter)
        {
            printerNameCmb.Focus();
            return false; 
        }

        #endregion member fields

        #region Windows Form Designer generated code

        /// <summary>
        /// Disposed in Dispose together with the base form.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button TestPrintBtn;
        private DymoTextBox textBox;
        private System.Windows.Forms.Button PrevRecBtn;
        private System.Windows.Forms.Button NextRecBtn;
        private System.Windows.Forms.Button PrintAndCloseBtn;
        private System.Windows.Forms.Button ConfigBtn;
        private System.Windows.Forms.Button CloseBtn;
        private System.Windows.Forms.Button FixAddrrBtn;
        private System.Windows.Forms.Button ClipboardPasteBtn;
        private DymoTextBox ActHistoryEdit;
        private DymoTransparentCheckBox ActEnableHistoryChk;
        private DymoTransparentGroupBox ActHistoryCtrlsGrb;
        private DymoTransparentGroupBox LayoutAndPrinterSelectionGrb;
        private DymoTransparentLabel printerTrayLbl;
        private System.Windows.Forms.ComboBox printerNameCmb;
        private DymoTransparentLabel printerNameLbl;
        private System.Windows.Forms.ComboBox mruCmb;
        private DymoTransparentLabel mruLbl;
        private System.Windows.Forms.ComboBox printerTrayCmb;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the child dialogs and watchers held in
            // fields are not released by this method.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup. Sizes, positions and texts come from the form's resources. Print is the
        /// Accept button and Close the Cancel button, and the printer combo is owner-drawn and
        /// sorted, which printerNameCmb_DrawItem and _printerCmbItems depend on.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinUIDlg));
            this.TestPrintBtn = new System.Windows.Forms.Button();
            this.PrevRecBtn = new System.Windows.Forms.Button();
            this.NextRecBtn = new System.Windows.Forms.Button();
            this.PrintAndCloseBtn = new System.Windows.Forms.Button();
            this.ConfigBtn = new System.Windows.Forms.Button();
            this.CloseBtn = new System.Windows.Forms.Button();
            this.FixAddrrBtn = new System.Windows.Forms.Button();
            this.ClipboardPasteBtn = new System.Windows.Forms.Button();
            this.ActHistoryCtrlsGrb = new DymoWinFormsCtrls.DymoTransparentGroupBox();
            this.ActHistoryEdit = new DymoWinFormsCtrls.DymoTextBox();
            this.ActEnableHistoryChk = new DymoWinFormsCtrls.DymoTransparentCheckBox();
            this.textBox = new DymoWinFormsCtrls.DymoTextBox();
            this.LayoutAndPrinterSelectionGrb = new DymoWinFormsCtrls.DymoTransparentGroupBox();
            this.printerTrayCmb = new System.Windows.Forms.ComboBox();
            this.printerTrayLbl = new DymoWinFormsCtrls.DymoTransparentLabel();
            this.printerNameCmb = new System.Windows.Forms.ComboBox();
            this.printerNameLbl = new DymoWinFormsCtrls.DymoTransparentLabel();
            this.mruCmb = new System.Windows.Forms.ComboBox();
            this.mruLbl = new DymoWinFormsCtrls.DymoTransparentLabel();
            this.ActHistoryCtrlsGrb.SuspendLayout();
            this.LayoutAndPrinterSelectionGrb.SuspendLayout();
            this.SuspendLayout();
            // 
            // TestPrintBtn
            // 
            resources.ApplyResources(this.TestPrintBtn, "TestPrintBtn");
            this.TestPrintBtn.Name = "TestPrintBtn";
            this.TestPrintBtn.UseVisualStyleBackColor = true;
            this.TestPrintBtn.Click += new System.EventHandler(this.TestPrintBtn_Click);
            // 
            // PrevRecBtn
            // 
            resources.ApplyResources(this.PrevRecBtn, "PrevRecBtn");
            this.PrevRecBtn.Name = "PrevRecBtn";
            this.PrevRecBtn.UseVisualStyleBackColor = true;
            this.PrevRecBtn.Click += new System.EventHandler(this.PrevRecBtn_Click);
            // 
            // NextRecBtn
            // 
            resources.ApplyResources(this.NextRecBtn, "NextRecBtn");
            this.NextRecBtn.Name = "NextRecBtn";
            this.NextRecBtn.UseVisualStyleBackColor = true;
            this.NextRecBtn.Click += new System.EventHandler(this.NextRecBtn_Click);
            // 
            // PrintAndCloseBtn
            // 
            resources.ApplyResources(this.PrintAndCloseBtn, "PrintAndCloseBtn");
            this.PrintAndCloseBtn.Name = "PrintAndCloseBtn";
            this.PrintAndCloseBtn.UseVisualStyleBackColor = true;
            this.PrintAndCloseBtn.Click += new System.EventHandler(this.PrintAndCloseBtn_Click);
            // 
            // ConfigBtn
            // 
            resources.ApplyResources(this.ConfigBtn, "ConfigBtn");
            this.ConfigBtn.Name = "ConfigBtn";
            this.ConfigBtn.UseVisualStyleBackColor = true;
            this.ConfigBtn.Click += new System.EventHandler(this.ConfigBtn_Click);
            // 
            // CloseBtn
            // 
            resources.ApplyResources(this.CloseBtn, "CloseBtn");
            this.CloseBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CloseBtn.Name = "CloseBtn";
            this.CloseBtn.UseVisualStyleBackColor = true;
            this.CloseBtn.Click += new System.EventHandler(this.CloseBtn_Click);
            // 
            // FixAddrrBtn
            // 
            resources.ApplyResources(this.FixAddrrBtn, "FixAddrrBtn");
            this.FixAddrrBtn.Name = "FixAddrrBtn";
            this.FixAddrrBtn.UseVisualStyleBackColor = true;
            this.FixAddrrBtn.Click += new System.EventHandler(this.FixAddrrBtn_Click);
            // 
            // ClipboardPasteBtn
            // 
            resources.ApplyResources(this.ClipboardPasteBtn, "ClipboardPasteBtn");
            this.ClipboardPasteBtn.Name = "ClipboardPasteBtn";
            this.ClipboardPasteBtn.UseVisualStyleBackColor = true;
            this.ClipboardPasteBtn.Click += new System.EventHandler(this.ClipboardPasteBtn_Click);
            // 
            // ActHistoryCtrlsGrb
            // 
            resources.ApplyResources(this.ActHistoryCtrlsGrb, "ActHistoryCtrlsGrb");
            this.ActHistoryCtrlsGrb.BackColor = System.Drawing.Color.Transparent;
            this.ActHistoryCtrlsGrb.Controls.Add(this.ActHistoryEdit);
            this.ActHistoryCtrlsGrb.Name = "ActHistoryCtrlsGrb";
            this.ActHistoryCtrlsGrb.TabStop = false;
            // 
            // ActHistoryEdit
            // 
            this.ActHistoryEdit.AcceptsReturn = true;
            resources.ApplyResources(this.ActHistoryEdit, "ActHistoryEdit");
            this.ActHistoryEdit.Name = "ActHistoryEdit";
            // 
            // ActEnableHistoryChk
            // 
            resources.ApplyResources(this.ActEnableHistoryChk, "ActEnableHistoryChk");
            this.ActEnableHistoryChk.BackColor = System.Drawing.Color.Transparent;
            this.ActEnableHistoryChk.Name = "ActEnableHistoryChk";
            this.ActEnableHistoryChk.UseVisualStyleBackColor = true;
            this.ActEnableHistoryChk.CheckedChanged += new System.EventHandler(this.EnableActHistoryChk_CheckedChanged);
            // 
            // textBox
            // 
            this.textBox.AcceptsReturn = true;
            this.textBox.AllowDrop = true;
            resources.ApplyResources(this.textBox, "textBox");
            this.textBox.Name = "textBox";
            this.textBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            this.textBox.DragDrop += new System.Windows.Forms.DragEventHandler(this.textBox_DragDrop);
            this.textBox.DragEnter += new System.Windows.Forms.DragEventHandler(this.textBox_DragEnter);
            // 
            // LayoutAndPrinterSelectionGrb
            // 
            resources.ApplyResources(this.LayoutAndPrinterSelectionGrb, "LayoutAndPrinterSelectionGrb");
            this.LayoutAndPrinterSelectionGrb.BackColor = System.Drawing.Color.Transparent;
            this.LayoutAndPrinterSelectionGrb.Controls.Add(this.printerTrayCmb);
            this.LayoutAndPrinterSelectionGrb.Controls.Add(this.printerTrayLbl);
            this.LayoutAndPrinterSelectionGrb.Controls.Add(this.printerNameCmb);
            this.LayoutAndPrinterSelectionGrb.Controls.Add(this.printerNameLbl);
            this.LayoutAndPrinterSelectionGrb.Controls.Add(this.mruCmb);
            this.LayoutAndPrinterSelectionGrb.Controls.Add(this.mruLbl);
            this.LayoutAndPrinterSelectionGrb.Name = "LayoutAndPrinterSelectionGrb";
            this.LayoutAndPrinterSelectionGrb.TabStop = false;
            // 
            // printerTrayCmb
            // 
            resources.ApplyResources(this.printerTrayCmb, "printerTrayCmb");
            this.printerTrayCmb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.printerTrayCmb.FormattingEnabled = true;
            this.printerTrayCmb.Name = "printerTrayCmb";
            // 
            // printerTrayLbl
            // 
            resources.ApplyResources(this.printerTrayLbl, "printerTrayLbl");
            this.printerTrayLbl.BackColor = System.Drawing.Color.Transparent;
            this.printerTrayLbl.Name = "printerTrayLbl";
            // 
            // printerNameCmb
            // 
            resources.ApplyResources(this.printerNameCmb, "printerNameCmb");
            this.printerNameCmb.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.printerNameCmb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.printerNameCmb.FormattingEnabled = true;
            this.printerNameCmb.Name = "printerNameCmb";
            this.printerNameCmb.Sorted = true;
            this.printerNameCmb.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.printerNameCmb_DrawItem);
            this.printerNameCmb.SelectionChangeCommitted += new System.EventHandler(this.printerNameCmb_SelectionChangeCommitted);
            // 
            // printerNameLbl
            // 
            resources.ApplyResources(this.printerNameLbl, "printerNameLbl");
            this.printerNameLbl.BackColor = System.Drawing.Color.Transparent;
            this.printerNameLbl.Name = "printerNameLbl";
            // 
            // mruCmb
            // 
            resources.ApplyResources(this.mruCmb, "mruCmb");
            this.mruCmb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mruCmb.FormattingEnabled = true;
            this.mruCmb.Name = "mruCmb";
            this.mruCmb.SelectionChangeCommitted += new System.EventHandler(this.mruCmb_SelectionChangeCommitted);
            // 
            // mruLbl
            // 
            resources.ApplyResources(this.mruLbl, "mruLbl");
            this.mruLbl.BackColor = System.Drawing.Color.Transparent;
            this.mruLbl.Name = "mruLbl";
            // 
            // AddinUIDlg
            // 
            this.AcceptButton = this.PrintAndCloseBtn;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CloseBtn;
            this.Controls.Add(this.LayoutAndPrinterSelectionGrb);
            this.Controls.Add(this.ActHistoryCtrlsGrb);
            this.Controls.Add(this.ActEnableHistoryChk);
            this.Controls.Add(this.ClipboardPasteBtn);
            this.Controls.Add(this.FixAddrrBtn);
            this.Controls.Add(this.CloseBtn);
            this.Controls.Add(this.ConfigBtn);
            this.Controls.Add(this.PrintAndCloseBtn);
            this.Controls.Add(this.NextRecBtn);
            this.Controls.Add(this.PrevRecBtn);
            this.Controls.Add(this.textBox);
            this.Controls.Add(this.TestPrintBtn);
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddinUIDlg";
            this.Activated += new System.EventHandler(this.AddinUIDlg_Activated);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AddinUIDlg_FormClosed);
            this.Shown += new System.EventHandler(this.AddinUIDlg_Shown);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.AddinUIDlg_Paint);
            this.ActHistoryCtrlsGrb.ResumeLayout(false);
            this.ActHistoryCtrlsGrb.PerformLayout();
            this.LayoutAndPrinterSelectionGrb.ResumeLayout(false);
            this.LayoutAndPrinterSelectionGrb.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion Windows Form Designer generated code

        #region delegates

        //
        // internal delegate InvokeDelegate
        //
        internal delegate void InvokeDelegate();

        //
        // internal class MRUCmbItem
        //
        internal class MRUCmbItem
        {
            /// <summary>
            /// Recent-layout combo entry: either a real layout with its file path, display name and
            /// loaded label, or the "Other..." marker, which has no label.
            /// </summary>
            private String _filePath = String.Empty;
            private String _templateName = String.Empty;

            private bool _isMoreFiles = false;
            private Label _label = null;

            public Label Label
            {
                get { return _label; }
            }

            public String FilePath
            {
                get { return _filePath; }
            }

            public String TemplateName
            {
                get { return _templateName; }
                // Writable so the display name can change; the path and label are fixed at
                // construction.
                set { _templateName = value; }
            }

            public bool IsMoreFiles
            {
                // True only for the marker made by the parameterless constructor.
                get { return _isMoreFiles; }
            }

            public MRUCmbItem(String filePath, String templateName)
            {
                _filePath = filePath;
                _templateName = templateName;
                try
                {
                    // The label is loaded eagerly, so an unreadable file makes construction fail.
                    // The exception is traced and rethrown, and callers catch it to skip the
                    // entry.
                    _label = Label.Load(filePath);  // To release the file
                }
                catch
                {
                    Trace.TraceError("MRUCmbItem(): Failed to load label file: " + filePath);
                    throw;
                }
            }

            public MRUCmbItem()
            {
                // The marker keeps empty path and name and a null Label, so code reading Label
                // checks for null or IsMoreFiles first.
                _isMoreFiles = true;
            }

            public override string ToString()
            {
                // The marker shows the localized "more files" text, a layout its display name, and
                // an unnamed layout the object's type name.
                if (_isMoreFiles)
                {
                    return StringResources.MoreLabelFiles;
                }
                else if (!string.IsNullOrEmpty(TemplateName))
                {
                    return (TemplateName);
                }
                else
                {
                    return (base.ToString());
                }
            }
        }

        #endregion delegates

    } // internal class AddinUIDlg : Form
} // namespace VelreVio
