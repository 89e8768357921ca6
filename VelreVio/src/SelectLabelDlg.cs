/*
 * Shows a modal picker where the user chooses a label from one of three preview tabs (templates,
 * recent templates, saved labels) or from a label file on disk. The caller builds the form, calls
 * InitDialog with the printer list, the current selection, a help callback and the last browse
 * folder, then shows it and reads the Selected* properties and LastBrowseFolder. InitTabPage fills
 * only the visible tab and caches that tab's list until InitDialog resets it. The _useUserFile
 * flag is flipped by focus entering the file box, the browse button or the tab control, and it
 * decides whether AcceptChanges reads a file or the active tab. Tab entries and chosen files are
 * checked against the label types the given printers support.
 */
using DymoWinFormsCtrls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using WinForm = System.Windows.Forms;

namespace VelreVio
{
    internal class SelectLabelDlg : Form
    {
        #region Private members
        #region members
        /// <summary>
        /// Caller-supplied help callback; OnHelpButtonClicked does nothing while it is null.
        /// </summary>
        AddinUIHelpDelegate _onHelp;
        string _addinName = string.Empty;
        string _selectedLabelFileName = string.Empty;
        string _selectedLabelTemplateName = string.Empty;
        string _browseFolder = string.Empty;

        /// <summary>
        /// Printers used to filter every list and to accept or reject a chosen file; when null, no
        /// filtering happens at all.
        /// </summary>
        IEnumerable<DYMO.DLS.Runtime.Printer> _dlsPrinters;
        /// <summary>
        /// Created anew on each InitTabPage call and shared by all three previews and by the
        /// category lookups.
        /// </summary>
        DYMO.DLS.Printers _printers;
        /// <summary>
        /// Lazily loaded per-tab caches: null means the tab has not been filled yet. InitDialog
        /// nulls them so a re-initialised dialog reloads.
        /// </summary>
        DYMO.DLS.LabelTemplates _labelTemplates;
        List<DYMO.DLS.TemplateInfo> _mruLabels;
        DYMO.DLS.SavedLabels _savedLabels;
        /// <summary>
        /// True when the file box or browse button last had focus, false when the tab control did.
        /// AcceptChanges uses it to pick the source of the selection.
        /// </summary>
        bool _useUserFile;
        DYMO.DLS.Runtime.Label _selectedLabel;
        bool _isSelectedLabelBuiltIn;
        #endregion
        #region controls
        private IContainer components = null;
        private WinForm.Button OKBtn;
        private WinForm.Button CancelBtn;
        private WinForm.Button BrowseForFileBtn;
        private WinForm.TabControl LabelPreviewsTabCtrl;
        private WinForm.TabPage labelTemplatesTabPage;
        private System.Windows.Forms.Integration.ElementHost labelTemplatesPreviewElementHost;
        private DYMO.DLS.LabelPreviewListbox labelTemplatesPreview;
        private WinForm.TabPage mruLabelsTabPage;
        private System.Windows.Forms.Integration.ElementHost mruLabelsPreviewElementHost;
        private DYMO.DLS.LabelPreviewListbox mruLabelsPreview;
        private WinForm.TabPage saveLabelsTabPage;
        private System.Windows.Forms.Integration.ElementHost savedLabelsPreviewElementHost;
        private DYMO.DLS.LabelPreviewListbox savedLabelsPreview;
        private WinForm.OpenFileDialog openLabelFileDlg;
        private WinForm.ComboBox categoryCmb;
        private DymoTransparentLabel label1;
        private DymoTransparentGroupBox dymoTransparentGroupBox1;
        private DymoTransparentLabel dymoTransparentLabel1;
        private WinForm.TextBox labelFileEdit;
        #endregion
        #endregion
        #region Public API
        #region ctor

        public SelectLabelDlg(string addinName)
        {
            // The right-to-left settings are applied before InitializeComponent so the layout is
            // built mirrored from the start.
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.RightToLeft = WinForm.RightToLeft.Yes;
                RightToLeftLayout = true;
            }
            InitializeComponent();

            // Pins the minimum width to the designed width, so the form can grow but not shrink
            // horizontally, while keeping the designed minimum height.
            this.MinimumSize = new Size(this.Width, this.MinimumSize.Height);

            _addinName = addinName;
            // A null or empty add-in name falls back to a fixed product prefix in the caption.
            if (string.IsNullOrEmpty(addinName))
                Text = "DYMO Label - " + StringResources.SelectLabel;
            else
                Text = addinName + " - " + StringResources.SelectLabel;
        }
        #endregion
        #region overrides
        /// <summary>
        /// Runs when the title-bar help button is clicked. That button is shown because
        /// InitializeComponent sets HelpButton and turns off minimize and maximize.
        /// </summary>
        protected override void OnHelpButtonClicked(CancelEventArgs e)
        {
            // Cancelling stops the default help-cursor mode, so the click is handled only by the
            // callback below.
            e.Cancel = true;
            if (_onHelp == null)
                return;

            int helpTopic = 0;
            // The callback reports the topic through the ref argument. A positive value opens that
            // topic, zero shows a "no help" message, and a negative value does nothing.
            _onHelp(AddinUIHelpEventSource.SelectLabelTemplateDialog, ref helpTopic);
            if (helpTopic > 0)
            {
                DYMO.DLS.DlsHelp.Show(helpTopic);
                return;
            }
            else if (helpTopic == 0)
            {
                WinForm.MessageBox.Show(this, StringResources.NoHelpTopic, _addinName,
                    WinForm.MessageBoxButtons.OK,
                    WinForm.MessageBoxIcon.Information);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        #region Initialize
        /// <summary>
        /// Must be called before the dialog is shown: the Shown handler reads the built-in flag and
        /// file name set here, and the previews need the printers that InitTabPage assigns.
        /// </summary>
        public void InitDialog(IEnumerable<DYMO.DLS.Runtime.Printer> dlsPrinters, bool isLabelBuiltIn, string labelFileName, AddinUIHelpDelegate onHelp, string lastBrowseFolder)
		{
            _onHelp = onHelp;
            _selectedLabel = null;
            _isSelectedLabelBuiltIn = isLabelBuiltIn;
            _selectedLabelFileName = labelFileName;
            _useUserFile = false;
            _dlsPrinters = dlsPrinters;
            _browseFolder = lastBrowseFolder;

            // Clearing the caches makes InitTabPage reload the visible tab against the new printer
            // list instead of showing lists filtered for a previous one.
            _labelTemplates = null;
            _mruLabels = null;
            _savedLabels = null;
            InitTabPage();

			// enable double-click on listboxes to accept
			labelTemplatesPreview.ListBoxItemMouseDoubleClick += new MouseButtonEventHandler(labelTemplatesPreview_MouseDoubleClick);
			savedLabelsPreview.ListBoxItemMouseDoubleClick += new MouseButtonEventHandler(savedLabelsPreview_MouseDoubleClick);
			mruLabelsPreview.ListBoxItemMouseDoubleClick += new MouseButtonEventHandler(mruLabelsPreview_MouseDoubleClick);
		}
        #endregion
        #region Properties
        public DYMO.DLS.Runtime.Label SelectedLabel
        {
            get { return _selectedLabel; }
        }

        public string SelectedLabelFileName
        {
            get { return _selectedLabelFileName; }
        }

        public bool IsSelectedLabelBuiltIn
        {
            get { return _isSelectedLabelBuiltIn; }
        }

        public string SelectedLabelTemplateName
        {
            get { return _selectedLabelTemplateName; }
        }
		#endregion
		#endregion
		#region events
		/// <summary>
		/// Builds the dialog result from the current mode. User-file mode validates the path held
		/// in the open-file dialog's FileName, which Shown and the browse button set. Tab mode asks
		/// the active tab's preview for its selected label.
		/// </summary>
		private WinForm.DialogResult AcceptChanges()
		{
			WinForm.DialogResult result = WinForm.DialogResult.Cancel;
			if (_useUserFile)
			{
				if (SelectLabelFile(openLabelFileDlg.FileName))
				{
					result = WinForm.DialogResult.OK;
				}
				else
				{
					labelFileEdit.Focus();
					labelFileEdit.SelectAll();
					// None keeps the modal dialog open, with the file box focused and selected so
					// the user can correct it.
					result = WinForm.DialogResult.None;
				}
			}
			else
			{
				WinForm.TabPage selectedTab = LabelPreviewsTabCtrl.SelectedTab;
				if (selectedTab == labelTemplatesTabPage)
				{
					// The preview writes the file name, built-in flag and template name straight
					// into the fields the public properties return.
					_selectedLabel = labelTemplatesPreview.GetSelectedLabel(
						ref _selectedLabelFileName,
						ref _isSelectedLabelBuiltIn,
                        ref _selectedLabelTemplateName);
				}
				else if (selectedTab == mruLabelsTabPage)
				{
					_selectedLabel = mruLabelsPreview.GetSelectedLabel(
						ref _selectedLabelFileName,
						ref _isSelectedLabelBuiltIn,
                        ref _selectedLabelTemplateName);
				}
				else if (selectedTab == saveLabelsTabPage)
				{
					_selectedLabel = savedLabelsPreview.GetSelectedLabel(
						ref _selectedLabelFileName,
						ref _isSelectedLabelBuiltIn,
                        ref _selectedLabelTemplateName);
				}
				// With nothing selected the result stays Cancel. Because callers assign it to
				// DialogResult, the modal dialog then closes as cancelled.
				if (_selectedLabel != null)
				{
					result = WinForm.DialogResult.OK;
				}
			}
			return result;
		}

		/// <summary>
		/// The three double-click handlers clear the file box and accept the current tab selection,
		/// as the OK button does.
		/// </summary>
		private void mruLabelsPreview_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			labelFileEdit.Text = "";
			this.DialogResult = AcceptChanges();
		}

		private void savedLabelsPreview_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			labelFileEdit.Text = "";
			this.DialogResult = AcceptChanges();
		}

		private void labelTemplatesPreview_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			labelFileEdit.Text = "";
			this.DialogResult = AcceptChanges();
		}

		/// <summary>
		/// Fills only the visible tab. A tab's list is loaded and filtered once, on the first visit
		/// after InitDialog. Later visits reassign the cached list, except that the templates tab
		/// also rebuilds its category combo each time.
		/// </summary>
		private void InitTabPage()
        {
            try
            {
                _printers = new DYMO.DLS.Printers();
                labelTemplatesPreview.Printers = _printers;
                mruLabelsPreview.Printers = _printers;
                savedLabelsPreview.Printers = _printers;

                WinForm.TabPage selectedTab = LabelPreviewsTabCtrl.SelectedTab;
                if (selectedTab == labelTemplatesTabPage)
                {
                    if (_labelTemplates == null)
                    {
                        // The template list is read from the path given by
                        // App.LabelTemplatesXmlPath when that file exists. Any exception while
                        // reading it falls back to the built-in resource copy.
                        _labelTemplates = new DYMO.DLS.LabelTemplates();

                        if (File.Exists(DYMO.DLS.App.LabelTemplatesXmlPath))
                        {
                            try
                            {
                                using (FileStream fs = new FileStream(DYMO.DLS.App.LabelTemplatesXmlPath, FileMode.Open, FileAccess.Read))
                                {
                                    _labelTemplates.Load(fs);
                                }
                            }
                            catch
                            {
                                // If the user's XML file is invalid, just load the built-in one.
                                using (Stream stream = DYMO.DLS.App.GetResourceStream("LabelTemplates/LabelTemplates.xml").Stream)
                                {
                                    _labelTemplates.Load(stream);
                                }
                            }
                        }
                        else
                        {
                            using (Stream stream = DYMO.DLS.App.GetResourceStream("LabelTemplates/LabelTemplates.xml").Stream)
                            {
                                _labelTemplates.Load(stream);
                            }
                        }

                        // Remove templates with old Paper Capabilities, See bug #55312 Selecting Generic PC printer does not work
                        // Remove templates from non-included regions, See Vancouver S1 Localization Specification: Label Template Filtering

                        if (_dlsPrinters != null)
                        {
                            // Entries to drop are gathered first and removed after the loop,
                            // because removing from a collection while enumerating it with foreach
                            // throws.
                            List<DYMO.DLS.TemplateInfo> templatesToRemove = new List<DYMO.DLS.TemplateInfo>();
                            foreach (DYMO.DLS.TemplateInfo ti in _labelTemplates)
                            {
                                try 
                                {
                                    bool bPaperCapsSupported = false;
                                    foreach (DYMO.DLS.Runtime.Printer dlsPrinterForLabelCaps in _dlsPrinters)
                                    {
                                        // A template stays only if at least one printer supports
                                        // its label type. An empty printer list removes every
                                        // template.
                                        if (dlsPrinterForLabelCaps.IsLabelTypeSupported(ti.LabelTemplate.Info))
                                        {
                                            bPaperCapsSupported = true;
                                            break;
                                        }
                                    }
                                    if (!bPaperCapsSupported)
                                    {
                                        templatesToRemove.Add(ti);
                                        continue;
                                    }

                                    // Templates that pass the printer check are also dropped when
                                    // their market region is not included.
                                    if (!DYMO.DLS.L10n.IsIncluded(ti.MarketRegion))
                                    {
                                        templatesToRemove.Add(ti);
                                        continue;
                                    }
                                }
                                catch 
                                {
                                    templatesToRemove.Add(ti);
                                }
                            }
                            foreach (DYMO.DLS.TemplateInfo ti in templatesToRemove)
                            {
                                _labelTemplates.Remove(ti);
                            }
                        }
                    }

                    categoryCmb.Items.Clear();
                    // The first item wraps a null category and shows as the all-labels entry.
                    categoryCmb.Items.Add(new CategoryCmbItem(null));
                    // Setting SelectedIndex in code does not raise SelectionChangeCommitted, so
                    // the preview's category filter is reset here to match.
                    categoryCmb.SelectedIndex = 0;
                    labelTemplatesPreview.FilterByCategory = null;

                    DYMO.DLS.LabelTypes labelTypes = new DYMO.DLS.LabelTypes(_printers);
                    // The "Custom" category is listed only when at least one known label type
                    // belongs to it, so it never appears empty. Every other category is always
                    // listed.
                    bool hasPreferedCategoryLabels = labelTypes.Types.Any(lt => lt.LabelInfo.Categories.Contains("Custom"));
                    foreach (DYMO.DLS.LabelCategoryInfo cat in labelTypes.Categories)
                    {
                        if (hasPreferedCategoryLabels || cat.CategoryId != "Custom")
                        {
                            categoryCmb.Items.Add(new CategoryCmbItem(cat));
                        }
                    }

                    // fill the label templates preview and selection listbox
                    labelTemplatesPreview.Labels = _labelTemplates;
                }
                else if (selectedTab == mruLabelsTabPage)
                {
                    // When the recent-templates file does not exist, _mruLabels stays null, the
                    // preview receives null, and the file is checked again on the next visit.
                    if (_mruLabels == null)
                    {
                        string recentTemplatesXmlPath = DYMO.DLS.App.RecentTemplatesXmlPath;
                        if (File.Exists(recentTemplatesXmlPath))
                        {
                            DYMO.DLS.RecentTemplates recentTemplates = new DYMO.DLS.RecentTemplates();
                            recentTemplates.Load(recentTemplatesXmlPath);
                            // Copied into a List so entries can be removed. Recent templates are
                            // filtered by printer support only, not by market region.
                            _mruLabels = new List<DYMO.DLS.TemplateInfo>(recentTemplates);
                            if (_dlsPrinters != null)
                            {
                                List<DYMO.DLS.TemplateInfo> templatesToRemove = new List<DYMO.DLS.TemplateInfo>();
                                foreach (DYMO.DLS.TemplateInfo ti in _mruLabels)
                                {
                                    try
                                    {
                                        bool bPaperCapsSupported = false;
                                        foreach (DYMO.DLS.Runtime.Printer dlsPrinterForLabelCaps in _dlsPrinters)
                                        {
                                            if (dlsPrinterForLabelCaps.IsLabelTypeSupported(ti.LabelTemplate.Info))
                                            {
                                                bPaperCapsSupported = true;
                                                break;
                                            }
                                        }

                                        if (!bPaperCapsSupported)
                                        {
                                            templatesToRemove.Add(ti);
                                        }
                                    }
                                    catch
                                    {
                                        templatesToRemove.Add(ti);
                                    }
                                }
                                foreach (DYMO.DLS.TemplateInfo ti in templatesToRemove)
                                {
                                    _mruLabels.Remove(ti);
                                }
                            }
                        }
                    }

                    // fill the MRU labels selection listbox
                    mruLabelsPreview.Labels = _mruLabels;
                }
                else if (selectedTab == saveLabelsTabPage)
                {
                    // The saved-labels cache is created even when no file exists, so a missing
                    // file leaves an empty list that is not retried.
                    if (_savedLabels == null)
                    {
                        _savedLabels = new DYMO.DLS.SavedLabels();
                        string savedLabelsMruFileName = DYMO.DLS.App.SavedLabelsMruFileName;
                        if (File.Exists(savedLabelsMruFileName))
                        {
                            _savedLabels.Load(savedLabelsMruFileName);

                            if (_dlsPrinters != null)
                            {
                                List<DYMO.DLS.SavedLabelInfo> labelsToRemove = new List<DYMO.DLS.SavedLabelInfo>();
                                foreach (DYMO.DLS.SavedLabelInfo sli in _savedLabels)
                                {
                                    DYMO.DLS.Runtime.Label label = sli.Label;
                                    // Entries whose Label is null skip the printer check and stay
                                    // in the list.
                                    if (label != null)
                                    {
                                        try
                                        {
                                            bool bPaperCapsSupported = false;
                                            foreach (DYMO.DLS.Runtime.Printer dlsPrinterForLabelCaps in _dlsPrinters)
                                            {
                                                if (dlsPrinterForLabelCaps.IsLabelTypeSupported(label.Info))
                                                {
                                                    bPaperCapsSupported = true;
                                                    break;
                                                }
                                            }

                                            if (!bPaperCapsSupported)
                                            {
                                                labelsToRemove.Add(sli);
                                            }
                                        }
                                        catch
                                        {
                                            labelsToRemove.Add(sli);
                                        }
                                    }
                                }

                                foreach (DYMO.DLS.SavedLabelInfo sli in labelsToRemove)
                                {
                                    _savedLabels.Remove(sli);
                                }
                            }
                        }
                    }

                    // fill the saved MRU labels selection listbox
                    savedLabelsPreview.Labels = _savedLabels;
                }
            }
            catch (Exception ex)
            {
                // Logs the full exception text and rethrows, so a load failure reaches whoever
                // triggered the tab fill: InitDialog or a tab change.
                System.Diagnostics.Trace.TraceError(ex.ToString());
                throw ex;
            }
        }

        private void LabelPreviewsTabCtrl_DrawItem(object sender, DrawItemEventArgs e)
        {
            WinForm.TabPage currTabPage = LabelPreviewsTabCtrl.TabPages[e.Index];

            // Draw the text with the right colors according to tab's Enabled property
            if (LabelPreviewsTabCtrl.Enabled)
            {
                using (SolidBrush tabPageBrush = new SolidBrush(currTabPage.ForeColor))
                {
                    e.Graphics.DrawString(currTabPage.Text, currTabPage.Font, tabPageBrush, e.Bounds);
                }
            }
            else
            {
                using (SolidBrush tabPageBrush = new SolidBrush(System.Drawing.SystemColors.GrayText))
                {
                    e.Graphics.DrawString(currTabPage.Text, currTabPage.Font, tabPageBrush, e.Bounds);
                }
            }
        }

        /// <summary>
        /// Switching tabs loads the newly visible tab on demand.
        /// </summary>
        private void LabelPreviewsTabCtrl_SelectedIndexChanged(object sender, EventArgs e)
        {
            InitTabPage();
        }

        /// <summary>
        /// Focus moving into the tabs switches back to tab mode and greys the file box to show it
        /// is not the active source.
        /// </summary>
        private void LabelPreviewsTabCtrl_Enter(object sender, EventArgs e)
        {
            labelFileEdit.ForeColor = System.Drawing.SystemColors.GrayText;
            _useUserFile = false;
        }

        private void OKBtn_Click(object sender, EventArgs e)
        {
			this.DialogResult = AcceptChanges();
        }

        /// <summary>
        /// Returns true only when the label loaded and a printer supports it, or no printer list
        /// was given. The file name, template name and built-in flag change only in that case.
        /// </summary>
        private bool SelectLabelFile(string fileName)
        {
            // The label loaded by Label.Load replaces _selectedLabel before the printer check. A
            // mismatch sets it to null, while a missing file or a load exception leaves the
            // earlier value in place.
            bool bRet = false;
            if (File.Exists(fileName))
            {
                try
                {
                    _selectedLabel = DYMO.DLS.Runtime.Label.Load(fileName);

					if (_selectedLabel != null)
					{
						// A file is accepted only if some printer supports its label type. On a
						// mismatch the label is cleared and the stored selection stays as it was.
						// With a null printer list, as on the tabs, no file is rejected.
						bool bPaperCapsSupported = _dlsPrinters == null;
						foreach (DYMO.DLS.Runtime.Printer dlsPrinterForLabelCaps in _dlsPrinters ?? Enumerable.Empty<DYMO.DLS.Runtime.Printer>())
						{
							if (dlsPrinterForLabelCaps.IsLabelTypeSupported(_selectedLabel.Info))
							{
								bPaperCapsSupported = true;
								break;
							}
						}
						if (!bPaperCapsSupported)
						{
							// Mismatch is informational. Unreadable files and missing paths below
							// are reported as errors, all under a fixed caption.
							WinForm.MessageBox.Show(this, StringResources.LabelMismatchPrinter, "DYMO Label", WinForm.MessageBoxButtons.OK, WinForm.MessageBoxIcon.Information);
							_selectedLabel = null;
						}
						else
						{
							_selectedLabelFileName = fileName;
							// For a file, the template name is the bare file name. For example,
							// C:\Labels\Shipping.label gives "Shipping".
							_selectedLabelTemplateName = Path.GetFileNameWithoutExtension(fileName);
							_isSelectedLabelBuiltIn = false;
							labelFileEdit.Text = _selectedLabelFileName;
							bRet = true;
						}
					}
				}
                catch
                {
                    WinForm.MessageBox.Show(this, StringResources.UnsupportedFileFormat, "DYMO Label", WinForm.MessageBoxButtons.OK, WinForm.MessageBoxIcon.Error);
                }
            }
            else
            {
                WinForm.MessageBox.Show(this, StringResources.InvalidLabelFile, "DYMO Label", WinForm.MessageBoxButtons.OK, WinForm.MessageBoxIcon.Error);
            }

            return bRet;
        }

        /// <summary>
        /// The folder the browse button last picked, or the value passed to InitDialog if the user
        /// never browsed, so the caller can store it for next time.
        /// </summary>
        public string LastBrowseFolder
        {
            get { return _browseFolder; }
        }

        private void BrowseForFileBtn_Click(object sender, EventArgs e)
        {
            // The file name is cleared so the picker opens empty. An empty or no longer existing
            // folder falls back to the desktop.
            openLabelFileDlg.FileName = string.Empty;
            openLabelFileDlg.InitialDirectory = _browseFolder;
            if (string.IsNullOrEmpty(_browseFolder) || !Directory.Exists(_browseFolder))
                openLabelFileDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            if (openLabelFileDlg.ShowDialog() == WinForm.DialogResult.OK)
            {
                // The folder is remembered as soon as a file is picked, even if that file is then
                // rejected.
                _browseFolder = Path.GetDirectoryName(openLabelFileDlg.FileName);
                // Resetting these first means that after a rejected file SelectedLabelFileName
                // reads empty rather than the earlier selection.
                _selectedLabelFileName = string.Empty;
                _isSelectedLabelBuiltIn = false;
                if (SelectLabelFile(openLabelFileDlg.FileName))
                {
                    // A valid browsed file closes the dialog at once with OK, without pressing the
                    // OK button.
                    this.DialogResult = WinForm.DialogResult.OK;
                }
            }
        }

        /// <summary>
        /// Runs only for user picks, not for code setting SelectedIndex. The all-labels item's null
        /// category clears the preview's filter.
        /// </summary>
        private void categoryCmb_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (_printers != null && labelTemplatesPreview != null)
            {
                CategoryCmbItem selectedItem = categoryCmb.SelectedItem as CategoryCmbItem;
                if (selectedItem != null)
                {
                    DYMO.DLS.LabelTypes labelTypes = new DYMO.DLS.LabelTypes(_printers);
                    labelTemplatesPreview.FilterByCategory = selectedItem.CategoryInfo;
                }
            }
        }

        /// <summary>
        /// Paints a vertical gradient over the whole form, from ControlLightLight at the top to
        /// ControlDark at alpha 50, about one fifth opacity, at the bottom.
        /// </summary>
        private void SelectLabelDlg_Paint(object sender, WinForm.PaintEventArgs e)
        {
            Rectangle rectGradient = new Rectangle(0, 0, this.Width, this.Height);

            using (LinearGradientBrush brush = new LinearGradientBrush(
                rectGradient,
                System.Drawing.SystemColors.ControlLightLight,
                Color.FromArgb(50, System.Drawing.SystemColors.ControlDark),
                LinearGradientMode.Vertical))
            {
                e.Graphics.FillRectangle(brush, rectGradient);
            }
        }

        /// <summary>
        /// Focus on the browse button or the file box switches to user-file mode, so the last
        /// focused area decides what OK accepts.
        /// </summary>
        private void BrowseForFileBtn_Enter(object sender, EventArgs e)
        {
            labelFileEdit.ForeColor = System.Drawing.SystemColors.WindowText;
            _useUserFile = true;
        }

        private void labelFileEdit_Enter(object sender, EventArgs e)
        {
            labelFileEdit.ForeColor = System.Drawing.SystemColors.WindowText;
            _useUserFile = true;
        }

        /// <summary>
        /// Sets the starting mode from what InitDialog supplied. A built-in label starts in tab
        /// mode. An existing file on disk starts in file mode with its path preloaded. Anything
        /// else starts in tab mode with an empty box.
        /// </summary>
        private void SelectLabelDlg_Shown(object sender, EventArgs e)
        {
            if (_isSelectedLabelBuiltIn)
            {
                labelFileEdit.Text = "";
                openLabelFileDlg.FileName = "";
                LabelPreviewsTabCtrl.Focus();
                _useUserFile = false;
            }
            else if (File.Exists(_selectedLabelFileName))
            {
                labelFileEdit.Text = _selectedLabelFileName;
                openLabelFileDlg.FileName = _selectedLabelFileName;
                _useUserFile = true;
            }
            else
            {
                labelFileEdit.Text = "";
                openLabelFileDlg.FileName = "";
                _useUserFile = false;
            }
            // The box text is always drawn in the normal color on first show, even in tab mode.
            labelFileEdit.ForeColor = System.Drawing.SystemColors.WindowText;

            // set focus on file text box and select all text, only when the file is the source,
            // since entering the box selects user-file mode
            if (_useUserFile)
            {
                // Focusing the box also runs labelFileEdit_Enter, which sets the mode to user file
                // again, so this is done only when that is already the mode.
                labelFileEdit.Focus();
                labelFileEdit.SelectAll();
            }
        }
        #endregion Private members
        #region Windows Form Designer generated code
        /// <summary>
        /// Designer layout. OK is the AcceptButton, so the Enter key runs OKBtn_Click. Cancel
        /// carries DialogResult.Cancel and closes without calling AcceptChanges. Texts and
        /// positions come from the form's resources.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SelectLabelDlg));
            this.OKBtn = new WinForm.Button();
            this.CancelBtn = new WinForm.Button();
            this.BrowseForFileBtn = new WinForm.Button();
            this.LabelPreviewsTabCtrl = new WinForm.TabControl();
            this.labelTemplatesTabPage = new WinForm.TabPage();
            this.label1 = new DymoTransparentLabel();
            this.categoryCmb = new WinForm.ComboBox();
            this.labelTemplatesPreviewElementHost = new System.Windows.Forms.Integration.ElementHost();
            this.labelTemplatesPreview = new DYMO.DLS.LabelPreviewListbox();
            this.mruLabelsTabPage = new WinForm.TabPage();
            this.mruLabelsPreviewElementHost = new System.Windows.Forms.Integration.ElementHost();
            this.mruLabelsPreview = new DYMO.DLS.LabelPreviewListbox();
            this.saveLabelsTabPage = new WinForm.TabPage();
            this.savedLabelsPreviewElementHost = new System.Windows.Forms.Integration.ElementHost();
            this.savedLabelsPreview = new DYMO.DLS.LabelPreviewListbox();
            this.openLabelFileDlg = new WinForm.OpenFileDialog();
            this.dymoTransparentGroupBox1 = new DymoTransparentGroupBox();
            this.dymoTransparentLabel1 = new DymoTransparentLabel();
            this.labelFileEdit = new WinForm.TextBox();
            this.LabelPreviewsTabCtrl.SuspendLayout();
            this.labelTemplatesTabPage.SuspendLayout();
            this.mruLabelsTabPage.SuspendLayout();
            this.saveLabelsTabPage.SuspendLayout();
            this.dymoTransparentGroupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // OKBtn
            // 
            resources.ApplyResources(this.OKBtn, "OKBtn");
            this.OKBtn.Name = "OKBtn";
            this.OKBtn.UseVisualStyleBackColor = true;
            this.OKBtn.Click += new EventHandler(this.OKBtn_Click);
            // 
            // CancelBtn
            // 
            resources.ApplyResources(this.CancelBtn, "CancelBtn");
            this.CancelBtn.DialogResult = WinForm.DialogResult.Cancel;
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.UseVisualStyleBackColor = true;
            // 
            // BrowseForFileBtn
            // 
            resources.ApplyResources(this.BrowseForFileBtn, "BrowseForFileBtn");
            this.BrowseForFileBtn.Name = "BrowseForFileBtn";
            this.BrowseForFileBtn.UseVisualStyleBackColor = true;
            this.BrowseForFileBtn.Click += new EventHandler(this.BrowseForFileBtn_Click);
            this.BrowseForFileBtn.Enter += new EventHandler(this.BrowseForFileBtn_Enter);
            // 
            // LabelPreviewsTabCtrl
            // 
            resources.ApplyResources(this.LabelPreviewsTabCtrl, "LabelPreviewsTabCtrl");
            this.LabelPreviewsTabCtrl.Controls.Add(this.labelTemplatesTabPage);
            this.LabelPreviewsTabCtrl.Controls.Add(this.mruLabelsTabPage);
            this.LabelPreviewsTabCtrl.Controls.Add(this.saveLabelsTabPage);
            this.LabelPreviewsTabCtrl.Name = "LabelPreviewsTabCtrl";
            this.LabelPreviewsTabCtrl.SelectedIndex = 0;
            this.LabelPreviewsTabCtrl.Enter += new EventHandler(this.LabelPreviewsTabCtrl_Enter);
            this.LabelPreviewsTabCtrl.SelectedIndexChanged += new EventHandler(this.LabelPreviewsTabCtrl_SelectedIndexChanged);
            // 
            // labelTemplatesTabPage
            // 
            this.labelTemplatesTabPage.Controls.Add(this.label1);
            this.labelTemplatesTabPage.Controls.Add(this.categoryCmb);
            this.labelTemplatesTabPage.Controls.Add(this.labelTemplatesPreviewElementHost);
            resources.ApplyResources(this.labelTemplatesTabPage, "labelTemplatesTabPage");
            this.labelTemplatesTabPage.Name = "labelTemplatesTabPage";
            this.labelTemplatesTabPage.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = Color.Transparent;
            this.label1.Name = "label1";
            // 
            // categoryCmb
            // 
            resources.ApplyResources(this.categoryCmb, "categoryCmb");
            this.categoryCmb.DropDownStyle = WinForm.ComboBoxStyle.DropDownList;
            this.categoryCmb.FormattingEnabled = true;
            this.categoryCmb.Name = "categoryCmb";
            this.categoryCmb.SelectionChangeCommitted += new EventHandler(this.categoryCmb_SelectionChangeCommitted);
            // 
            // labelTemplatesPreviewElementHost
            // 
            resources.ApplyResources(this.labelTemplatesPreviewElementHost, "labelTemplatesPreviewElementHost");
            this.labelTemplatesPreviewElementHost.Name = "labelTemplatesPreviewElementHost";
            this.labelTemplatesPreviewElementHost.Child = this.labelTemplatesPreview;
            // 
            // mruLabelsTabPage
            // 
            this.mruLabelsTabPage.Controls.Add(this.mruLabelsPreviewElementHost);
            resources.ApplyResources(this.mruLabelsTabPage, "mruLabelsTabPage");
            this.mruLabelsTabPage.Name = "mruLabelsTabPage";
            this.mruLabelsTabPage.UseVisualStyleBackColor = true;
            // 
            // mruLabelsPreviewElementHost
            // 
            resources.ApplyResources(this.mruLabelsPreviewElementHost, "mruLabelsPreviewElementHost");
            this.mruLabelsPreviewElementHost.Name = "mruLabelsPreviewElementHost";
            this.mruLabelsPreviewElementHost.Child = this.mruLabelsPreview;
            // 
            // saveLabelsTabPage
            // 
            this.saveLabelsTabPage.Controls.Add(this.savedLabelsPreviewElementHost);
            resources.ApplyResources(this.saveLabelsTabPage, "saveLabelsTabPage");
            this.saveLabelsTabPage.Name = "saveLabelsTabPage";
            this.saveLabelsTabPage.UseVisualStyleBackColor = true;
            // 
            // savedLabelsPreviewElementHost
            // 
            resources.ApplyResources(this.savedLabelsPreviewElementHost, "savedLabelsPreviewElementHost");
            this.savedLabelsPreviewElementHost.Name = "savedLabelsPreviewElementHost";
            this.savedLabelsPreviewElementHost.Child = this.savedLabelsPreview;
            // 
            // openLabelFileDlg
            // 
            resources.ApplyResources(this.openLabelFileDlg, "openLabelFileDlg");
            // 
            // dymoTransparentGroupBox1
            // 
            resources.ApplyResources(this.dymoTransparentGroupBox1, "dymoTransparentGroupBox1");
            this.dymoTransparentGroupBox1.BackColor = Color.Transparent;
            this.dymoTransparentGroupBox1.Controls.Add(this.LabelPreviewsTabCtrl);
            this.dymoTransparentGroupBox1.Name = "dymoTransparentGroupBox1";
            this.dymoTransparentGroupBox1.TabStop = false;
            // 
            // dymoTransparentLabel1
            // 
            resources.ApplyResources(this.dymoTransparentLabel1, "dymoTransparentLabel1");
            this.dymoTransparentLabel1.BackColor = Color.Transparent;
            this.dymoTransparentLabel1.Name = "dymoTransparentLabel1";
            // 
            // labelFileEdit
            // 
            resources.ApplyResources(this.labelFileEdit, "labelFileEdit");
            this.labelFileEdit.Name = "labelFileEdit";
            this.labelFileEdit.Enter += new EventHandler(this.labelFileEdit_Enter);
            // 
            // SelectLabelDlg
            // 
            this.AcceptButton = this.OKBtn;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = WinForm.AutoScaleMode.Font;
            this.CancelButton = this.CancelBtn;
            this.Controls.Add(this.labelFileEdit);
            this.Controls.Add(this.dymoTransparentLabel1);
            this.Controls.Add(this.dymoTransparentGroupBox1);
            this.Controls.Add(this.BrowseForFileBtn);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.OKBtn);
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectLabelDlg";
            this.ShowInTaskbar = false;
            this.Paint += new WinForm.PaintEventHandler(this.SelectLabelDlg_Paint);
            this.Shown += new EventHandler(this.SelectLabelDlg_Shown);
            this.LabelPreviewsTabCtrl.ResumeLayout(false);
            this.labelTemplatesTabPage.ResumeLayout(false);
            this.labelTemplatesTabPage.PerformLayout();
            this.mruLabelsTabPage.ResumeLayout(false);
            this.saveLabelsTabPage.ResumeLayout(false);
            this.dymoTransparentGroupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        #region CategoryCmbItem
        /// <summary>
        /// A category combo entry: it wraps a category, or null for all labels, and ToString
        /// supplies the text the combo displays.
        /// </summary>
        internal class CategoryCmbItem
        {
            DYMO.DLS.LabelCategoryInfo _catInfo;

            public CategoryCmbItem(DYMO.DLS.LabelCategoryInfo catInfo)
            {
                _catInfo = catInfo;
            }

            public DYMO.DLS.LabelCategoryInfo CategoryInfo
            {
                get { return _catInfo; }
            }

            public override string ToString()
            {
                if (_catInfo != null)
                    return _catInfo.Name;
                return StringResources.AllLabels;
            }
        }
        #endregion
    }
}
