/*
 * Presents a modal options dialog where the user picks a printer, a roll for twin-roll printers, a
 * label layout and the objects on it to fill, an optional data format and a quick-print flag.
 * InitDialog must run before the dialog is shown. It copies the shared configuration into the
 * controls, compacts the layout for hidden controls, fills the printer list and loads a label into
 * a WPF preview hosted in an ElementHost. While the dialog is open, the printer handler and the
 * label button keep printer, tray and label consistent, and they prompt when the printer cannot
 * print the label. OK writes the controls back through UpdateSettings and saves the configuration.
 * Cancel restores the data format list captured by InitDialog.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Interop;
using DYMO.DLS.Runtime;
using DYMO.DLS.SDK;
using DymoWinFormsCtrls;
using DYMO.AddressFixer;
using DYMO.DLS;
using Label = DYMO.DLS.Runtime.Label;

namespace VelreVio
{
	/// <summary>
	/// Summary description for ConfigDlg.
	/// </summary>
	internal class ConfigDlg : System.Windows.Forms.Form
	{
		/// <summary>
		/// Key for the last folder browsed in the label picker, kept in the configuration's
		/// user-defined data; ChangeLabelSelection reads it before showing the picker and writes it
		/// back after OK.
		/// </summary>
		public const string ctLastBrowseFolderFieldName = "SelectLabelDlg.LastBrowseFolder";

		/// <summary>
		/// Set by InitDialog and dereferenced by most handlers, so InitDialog must be called before
		/// the dialog is shown.
		/// </summary>
		private VelreVioConfiguration _config;
		/// <summary>
		/// Printer item that was selected before the latest user change; the printer handler falls
		/// back to it when the user backs out of a switch.
		/// </summary>
		private PrinterCmbItem _currentPrinterCmbItem;
		/// <summary>
		/// Host callback, invoked only when the data format editor is first created, before the
		/// editor reads the available field names from the configuration.
		/// </summary>
		private GetAvailableFieldsDelegate _getAvailableFields;
		private System.Windows.Controls.Grid _previewPanel;
		private LabelObjectSelectionPreview _labelPreview;
		private AddinUIHelpDelegate _onHelp;
		private AddinConfigUIShownDelegate _onShown;
		private AddinConfigUIClosedDelegate _onClosed;
		/// <summary>
		/// True when the current label is a built-in template rather than a file; UpdateSettings
		/// then saves the template as a file instead of storing a path.
		/// </summary>
		private bool _isSelectedLabelBuiltIn;
		/// <summary>
		/// Child dialogs are created on first use and reused for later openings.
		/// </summary>
		private SelectLabelDlg _selectLabelDlg;
		private DataFormatEditDlg _editDataFormatDlg;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ComboBox printerCmb;
		private System.Windows.Forms.ComboBox trayCmb;
		private DymoTransparentGroupBox labelSetupGrb;
		private System.Windows.Forms.ComboBox dataFormatCmb;
		private System.Windows.Forms.Button seletLabelFileBtn;
		private System.Windows.Forms.Button okBtn;
		private System.Windows.Forms.Button cancelBtn;
		private DymoTransparentLabel label1;
		private DymoTransparentLabel TrayCmbLabel;
		private System.Windows.Forms.Integration.ElementHost previewElementHost;
		private DymoTransparentLabel dataFormatLbl;
		private System.Windows.Forms.Button editDataFormatBtn;
		private DymoTransparentCheckBox EnableQuickPrintChk;

		/// <summary>
		/// Caption for message boxes and child dialogs.
		/// </summary>
		private string _addinName = string.Empty;
		/// <summary>
		/// These starting values are replaced in the constructor by the positions Items.Add
		/// returns; the undefined value -1 clears the tray selection.
		/// </summary>
		private int _ctLeftTrayIndex = 0;
		private int _ctRightTrayIndex = 1;
		private int _ctBothTraysIndex = 2;
		private int _ctUndefinedTrayIndex = -1;
		/// <summary>
		/// Empty whenever a built-in template is selected, since such a label has no file yet.
		/// </summary>
		private string _selectedLabelFileName = string.Empty;
		private string _selectedLabelTemplateName = string.Empty;
		/// <summary>
		/// Copy of the configuration's format list taken in InitDialog; the format editor changes
		/// the live list directly, so Cancel needs this to undo it.
		/// </summary>
		private DataFormatList _originalDataFormatList = new DataFormatList();
		/// <summary>
		/// Pairs an SDK printer with the runtime Printer whose name matches case-insensitively;
		/// that runtime object answers label-support and connection checks and stays null when no
		/// name matches.
		/// </summary>
		internal class PrinterCmbItem
		{
			private IDLSPrinter _printer;
			private Printer _dlsPrinter;

			public PrinterCmbItem(IDLSPrinter printer)
			{
				_printer = printer;
				foreach (Printer dlsPrinter in DLSPrinterList.Printers)
				{
					// Both names are upper-cased so only case differences are ignored; the first
					// match wins.
					if (printer.Name.ToUpper() == dlsPrinter.Name.ToUpper())
					{
						_dlsPrinter = dlsPrinter;
						break;
					}
				}
			}

			public IDLSPrinter Printer
			{
				get { return _printer; }
			}

			public Printer DLSPrinter
			{
				get { return _dlsPrinter; }
			}

			/// <summary>
			/// The combo displays this text, and the owner-draw handler reuses it.
			/// </summary>
			public override string ToString()
			{
				if (_printer != null)
				{
					return _printer.Name;
				}
				return base.ToString();
			}
		}

		/// <summary>
		/// Wraps a data format for the format combo; the combo shows FormatName, or "(null)" for a
		/// missing format.
		/// </summary>
		internal class DataFormatCmbItem
		{
			private IDataFormat _dataFormat;

			public DataFormatCmbItem(IDataFormat dataFormat)
			{
				_dataFormat = dataFormat;
			}

			public IDataFormat DataFormat
			{
				get { return _dataFormat; }
			}

			public override string ToString()
			{
				if (_dataFormat != null)
				{
					return _dataFormat.FormatName;
				}
				return "(null)";
			}
		}

		/// <summary>
		/// The layout is mirrored for right-to-left UI cultures before the controls are built, and
		/// the caption uses a fixed prefix when no add-in name is given.
		/// </summary>
		public ConfigDlg(string addinName)
		{
			if (System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
			{
				this.RightToLeft = RightToLeft.Yes;
				this.RightToLeftLayout = true;
			}

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Fixes the designer width as the minimum width; the minimum height is adjusted later
			// by InitDialog and UpdateLabelPreview.
			this.MinimumSize = new System.Drawing.Size(this.Width, MinimumSize.Height);

			_addinName = addinName;
			if (string.IsNullOrEmpty(addinName))
				Text = "Label Printing - " + StringResources.Options;
			else
				this.Text = addinName + " - " + StringResources.Options;

			// Keeps the indexes Add returns so that the tray mapping in UpdateSettings and
			// UpdateTrayCmbState follows the actual item positions.
			_ctLeftTrayIndex = trayCmb.Items.Add(StringResources.LeftRoll);
			_ctRightTrayIndex = trayCmb.Items.Add(StringResources.RightRoll);
			_ctBothTraysIndex = trayCmb.Items.Add(StringResources.BothRolls);
		}

		/// <summary>
		/// The default help behaviour is cancelled and the host supplies a topic through the ref
		/// argument. A positive topic opens help, zero reports that no topic exists, and a negative
		/// topic shows nothing. Without a host callback the button does nothing.
		/// </summary>
		protected override void OnHelpButtonClicked(System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = true;

			if (_onHelp != null)
			{
				int helpTopic = 0;
				_onHelp(AddinUIHelpEventSource.ConfigurationDialog, ref helpTopic);
				if (helpTopic > 0)
				{
					DlsHelp.Show(helpTopic);
				}
				else if (helpTopic == 0)
				{
					MessageBox.Show(this, StringResources.NoHelpTopic, _addinName, MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				// else, do nothing as host application has chosen not to show help
			}
		}

		/// <summary>
		/// Loads the configuration into the controls and picks the printer and label; the preview
		/// panel and preview control are created only on the first call.
		/// </summary>
		public void InitDialog(VelreVioConfiguration config,
			bool showDataFormatCtrls, 
			bool allowQuickPrintConfig,
			GetAvailableFieldsDelegate getAvailableFields,
			AddinUIHelpDelegate onHelp,
			AddinConfigUIShownDelegate onConfigUIShown,
			AddinConfigUIClosedDelegate onConfigUIClosed)
		{
			try
			{
				_config = config;
				_getAvailableFields = getAvailableFields;
				_onHelp = onHelp;
				_onShown = onConfigUIShown;
				_onClosed = onConfigUIClosed;

				// Starts from the configuration's label file and display name, which are treated
				// as a file label until the fallback below picks a built-in template.
				_selectedLabelFileName = _config.LabelFileName;
				_isSelectedLabelBuiltIn = false;
                _selectedLabelTemplateName = _config.LabelFileDisplayName;

				// The snapshot copies the format references before any editor can change the live
				// list.
				_originalDataFormatList.Clear();
				for (int i = 0; i < _config.DataFormatList.Count; i++)
				{
					_originalDataFormatList.AddDataFormat(_config.DataFormatList.GetDataFormat(i));
				}

				EnableQuickPrintChk.Visible = allowQuickPrintConfig;

				// delta becomes the top for the label group box. It lies 16 px below the format
				// combo when the format row is shown, or 4 px below the hidden label's top
				// otherwise. It then moves 13 px below the quick-print box when that box is shown.
				int delta = 0;
				if (showDataFormatCtrls)
				{
					dataFormatCmb.Visible = true;
					dataFormatLbl.Visible = true;
					editDataFormatBtn.Visible = true;
					UpdateDataFormatCmb(_config.DataFormatList, _config.DataFormat);

					delta = dataFormatCmb.Top + dataFormatCmb.Height + 16;
				}
				else
				{
					dataFormatCmb.Visible = false;
					dataFormatLbl.Visible = false;
					editDataFormatBtn.Visible = false;

					delta = dataFormatLbl.Top + 4;
				}

				if (allowQuickPrintConfig)
				{
					EnableQuickPrintChk.Top = delta;
					delta = EnableQuickPrintChk.Top + EnableQuickPrintChk.Height + 13;
				}

				// Example: box top 120, delta 90, so heightChange is 30. The box moves to 90 and
				// grows by 30, which leaves its bottom in place. The form then shrinks by 30 while
				// the box is anchored top and bottom, so the box loses those 30 px again. Net
				// effect: the box keeps its height and sits 30 px higher in a form 30 px shorter.
				// A negative value grows the form instead.
				int heightChange = labelSetupGrb.Top - delta;
				if (heightChange != 0)
				{
					labelSetupGrb.Anchor = AnchorStyles.None;
					labelSetupGrb.Top = labelSetupGrb.Top - heightChange;
					labelSetupGrb.Height = labelSetupGrb.Height + heightChange;
					labelSetupGrb.Anchor = (AnchorStyles.Top) | (AnchorStyles.Bottom);
					this.MinimumSize = new System.Drawing.Size(this.MinimumSize.Width, Math.Max(0, this.MinimumSize.Height - heightChange));
					this.Height = this.Height - heightChange;
					labelSetupGrb.Anchor = (AnchorStyles.Top) | (AnchorStyles.Bottom) | (AnchorStyles.Left) | (AnchorStyles.Right);
				}

				EnableQuickPrintChk.Checked = _config.EnableQuickPrint;

				// The WPF Grid is the ElementHost's child and is created only once.
				if (_previewPanel == null)
				{
					_previewPanel = new System.Windows.Controls.Grid();
					previewElementHost.Child = _previewPanel;
				}

				// fill the printers combobox
				bool showTraysCmb = false;
				PrinterCmbItem selectedItem = null;
				printerCmb.Items.Clear();
				DLSPrinterList sdkPrinters = new DLSPrinterList();
				for (int i = 0; i < sdkPrinters.Count; i++)
				{
					IDLSPrinter printer = sdkPrinters.Printer(i);
					if (printer != null)
					{
						if (printer.Type == DLSPrinterType.DLSPrinterLabelWriter)
							showTraysCmb = true;

						PrinterCmbItem cmbItem = new PrinterCmbItem(printer);
						printerCmb.Items.Add(cmbItem);

						// Exact, case-sensitive name match; if two printers share the name, the
						// later one wins.
						if (_config.PrinterName == printer.Name)
							selectedItem = cmbItem;
					}
				}
				printerCmb.SelectedItem = selectedItem;

				// Fallback order: the saved printer, then the first online printer, then the first
				// item. The combo is sorted, so "first" means first by name.
				if (printerCmb.SelectedIndex < 0)
				{
					foreach (PrinterCmbItem cmbItem in printerCmb.Items)
					{
						if (cmbItem.Printer.IsOnline)
						{
							printerCmb.SelectedItem = cmbItem;
							break;
						}
					}
				}

				// Fill the label preview
				Printer selectedDLSPrinter = null;

				if (printerCmb.SelectedItem == null) // if no printer was selected, change it to the first one
				{
					if (printerCmb.Items.Count > 0)
					{
						printerCmb.SelectedItem = printerCmb.Items[0];
					}
				}

				// UpdateTrayCmbState reads _config, which was assigned at the top of this method.
				selectedItem = printerCmb.SelectedItem as PrinterCmbItem;
				if (selectedItem != null)
				{
					selectedDLSPrinter = selectedItem.DLSPrinter;
					UpdateTrayCmbState(selectedItem);
					_currentPrinterCmbItem = selectedItem;
				}

				TrayCmbLabel.Visible = trayCmb.Visible = showTraysCmb;

				// The preview control is added to the panel once; its printer set is refreshed on
				// every call.
				if (_labelPreview == null)
				{
					_labelPreview = new LabelObjectSelectionPreview();

					_labelPreview.Printers = new Printers();

					_labelPreview.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
					_labelPreview.VerticalAlignment = System.Windows.VerticalAlignment.Center;
					_previewPanel.Children.Add(_labelPreview);
				}
				else
				{
					_labelPreview.Printers = new Printers();
				}

				// A saved label the selected printer cannot print is dropped but stays in the
				// configuration; a file that fails to load is also cleared from the configuration.
				Label selectedLabel = null;
				if (!string.IsNullOrEmpty(_config.LabelFileName))
				{
					try
					{
						selectedLabel = Label.Load(_config.LabelFileName);
						if (selectedDLSPrinter != null && !selectedDLSPrinter.IsLabelTypeSupported(selectedLabel.Info))
						{
							selectedLabel = null;
						}
					}
					catch
					{
						_config.LabelFileName = string.Empty;
						selectedLabel = null;
					}
				}

				// Fallback: the first built-in template in an included market region that the
				// printer supports and that contains an address object. It is marked built-in so
				// UpdateSettings saves it as a file.
				if (selectedLabel == null && selectedDLSPrinter != null)
				{
					foreach (TemplateInfo templateInfo in DLSLabelList.LabelTemplates)
					{
						if (L10n.IsIncluded(templateInfo.MarketRegion))
						{
							if (selectedDLSPrinter.IsLabelTypeSupported(templateInfo.LabelTemplate.Info))
							{
								foreach (LabelObject labelObject in templateInfo.LabelTemplate.LabelObjects)
								{
									if (labelObject is AddressObject)
									{
										selectedLabel = templateInfo.LabelTemplate;
										_selectedLabelFileName = string.Empty;
										_selectedLabelTemplateName = templateInfo.TemplateName;
										_isSelectedLabelBuiltIn = true;
										break;
									}
								}
							}
						}

						// The inner break leaves only the object loop; this check ends the
						// template loop.
						if (selectedLabel != null)
						{
							break;
						}
					}
				}
			
				if (selectedLabel != null)
				{
					_labelPreview.LabelTemplate = selectedLabel;
					
					// Saved object names are reselected and the form resized. Without saved names
					// the defaults are chosen, and that path resizes only when at least one
					// default exists.
					if (_config.ObjectNameList.Count > 0)
					{
						for (int i = 0; i < _config.ObjectNameList.Count; i++)
						{
							_labelPreview.SelectObject(_config.ObjectNameList.ObjectName(i));
						}
						
						UpdateLabelPreview(selectedLabel);
					}
					else
					{
						SelectDefaultLabelObjects(selectedLabel, _labelPreview);
					}
				}
			}
			catch(Exception ex)
			{
				// Logged to trace and thrown on to the caller.
				Trace.TraceError(ex.ToString());
				throw ex;
			}
		}

		/// <summary>
		/// Copies the control state into the given configuration. With no printer selected, the
		/// printer name and tray are left as they are.
		/// </summary>
		private void UpdateSettings(VelreVioConfiguration config)
		{
			try
			{
				PrinterCmbItem selectedItem = printerCmb.SelectedItem as PrinterCmbItem;
				if (selectedItem != null)
				{
					config.PrinterName = selectedItem.Printer.Name;

					// Continuous is kept when the tray combo is disabled. When it is enabled, an
					// unknown or cleared index (-1) maps to the left roll.
					config.TwinTurboTray = LabelWriterTwinTurboTray.TwinTurboContinuous;
					if (trayCmb.Enabled)
					{
						if (trayCmb.SelectedIndex == _ctLeftTrayIndex)
						{
							config.TwinTurboTray = LabelWriterTwinTurboTray.TwinTurboLeftTray;
						}
						else if (trayCmb.SelectedIndex == _ctRightTrayIndex)
						{
							config.TwinTurboTray = LabelWriterTwinTurboTray.TwinTurboRightTray;
						}
						else if (trayCmb.SelectedIndex == _ctBothTraysIndex)
						{
							config.TwinTurboTray = LabelWriterTwinTurboTray.TwinTurboContinuous;
						}
						else
						{
							config.TwinTurboTray = LabelWriterTwinTurboTray.TwinTurboLeftTray;
						}
					}
				}

				// A built-in template is saved through the configuration, and a file label stores
				// its path and display name. If neither applies, the label fields stay as they
				// are.
				if (_isSelectedLabelBuiltIn)
				{
					config.SaveLabelAsFile(this._labelPreview.LabelTemplate, this._selectedLabelTemplateName);
				}
				else if (!string.IsNullOrEmpty(_selectedLabelFileName))
				{
					config.LabelFileName = _selectedLabelFileName;
                    config.LabelFileDisplayName = _selectedLabelTemplateName;
				}

				// The object list is replaced with whatever the preview has selected now.
				config.ObjectNameList.Clear();
				if (_labelPreview != null)
				{
					IEnumerable<string> objNames = _labelPreview.GetSelectedObjectNames();
					foreach(string objName in objNames)
					{
						config.ObjectNameList.AddObjectName(objName);
					}					
				}

				// The format is written only when its controls are visible and an item is
				// selected.
				if (dataFormatCmb.Visible)
				{
					DataFormatCmbItem dataFormatItem = dataFormatCmb.SelectedItem as DataFormatCmbItem;
					if (dataFormatItem != null)
					{
						config.DataFormat = dataFormatItem.DataFormat;
					}
				}

				config.EnableQuickPrint = EnableQuickPrintChk.Checked;
			}
			catch(Exception ex)
			{
				Trace.TraceError(ex.ToString());
				throw ex;
			}
		}

		/// <summary>
		/// Lets a caller read the choices InitDialog made, such as the fallback printer, label and
		/// default objects, into a configuration without showing the dialog.
		/// </summary>
		public void GetDefaultSettings(VelreVioConfiguration config)
		{
			UpdateSettings(config);
		}

		/// <summary>
		/// The first pass classifies the label and the second pass collects names. Any text object
		/// selects all text objects. Otherwise, any variable image selects all image objects.
		/// Otherwise stock images are chosen, and otherwise any images. Example: one text object
		/// plus one variable image gives only the text object. A null argument leaves the list
		/// untouched.
		/// </summary>
		public static void PickDefaultLabelObjects(IDLSLabel label, List<string> objNames)
		{
			if (label != null && objNames != null)
			{
				objNames.Clear();
				
				bool isAddressLabel = false;
				bool isBarcodeLabel = false;
				bool isShippingLabel = false;
				bool hasText = false;
				for (int i = 0; i < label.LabelObjectList.Count; i++)
				{
					IDLSLabelObject labelObject = label.LabelObjectList.LabelObject(i);
					if (labelObject.Type == DLSLabelObjectType.DLSLabelObjectTypeText)
					{
						isAddressLabel = true;
					}
					else if (labelObject.Type == DLSLabelObjectType.DLSLabelObjectTypeImage)
					{
						hasText = true;
						if (labelObject.IsVariable)
						{
							isBarcodeLabel = true;
						}
					}
					else if (labelObject.Type == DLSLabelObjectType.DLSLabelObjectTypeStockImage)
					{
						isShippingLabel = true;
					}
				}
				
				for (int i = 0; i < label.LabelObjectList.Count; i++)
				{
					IDLSLabelObject labelObject = label.LabelObjectList.LabelObject(i);
					if (isAddressLabel)
					{
						if (labelObject.Type == DLSLabelObjectType.DLSLabelObjectTypeText)
						{
							objNames.Add(labelObject.Name);
						}
					}
					else if (isBarcodeLabel)
					{
						if (labelObject.Type == DLSLabelObjectType.DLSLabelObjectTypeImage)
						{
							objNames.Add(labelObject.Name);
						}
					}
					else if (isShippingLabel)
					{
						if (labelObject.Type == DLSLabelObjectType.DLSLabelObjectTypeStockImage)
						{
							objNames.Add(labelObject.Name);
						}																
					}
					else if (hasText)
					{
						if (labelObject.Type == DLSLabelObjectType.DLSLabelObjectTypeImage)
						{
							objNames.Add(labelObject.Name);
						}
					}
				}
			}
		}
		
        /// <summary>
        /// The runtime overload takes every object LabelTemplateUtils.GetPasteTargets returns, in
        /// that order, replacing the list contents.
        /// </summary>
        public static void PickDefaultLabelObjects(Label label, List<string> objNames)
        {
            if (label != null && objNames != null)
            {
                objNames.Clear();

                foreach (LabelObject labelObject in LabelTemplateUtils.GetPasteTargets(label))
                {
                    objNames.Add(labelObject.Name);
                }
            }
        }

		/// <summary>
		/// When no default names come back, the current selection and form size are left alone.
		/// </summary>
		private void SelectDefaultLabelObjects(Label label, LabelObjectSelectionPreview labelPreview)
		{
			List<string> names = new List<string>();

            PickDefaultLabelObjects(label, names);

			// Select default label objects
			if (names.Count > 0)
			{
				labelPreview.DeselectAll();

				foreach (string labelObjName in names)
				{
					labelPreview.SelectObject(labelObjName);
				}

				UpdateLabelPreview(label);
			}
		}

		/// <summary>
		/// Grows the form and its minimum size so the label fits the preview host; it never shrinks
		/// them. Example: label width 300 against a host of 250 gives deltaWidth (300 - 250 + 10) =
		/// 60. The cast truncates fractions.
		/// </summary>
		private void UpdateLabelPreview(Label label)
		{
			if (_labelPreview != null)
			{
				if (_labelPreview.LabelTemplate != label)
				{
					_labelPreview.LabelTemplate = label;
				}

				System.Windows.Size labelSize = _labelPreview.LabelSize;
				int deltaWidth = 0;
				int deltaHeight = 0;
				if (labelSize.Width > previewElementHost.Width)
				{
					deltaWidth = (int)(labelSize.Width - previewElementHost.Width + 10);
				}
				if (labelSize.Height > previewElementHost.Height)
				{
					deltaHeight = (int)(labelSize.Height - previewElementHost.Height + 10);
				}
				this.Width += deltaWidth;
				this.Height += deltaHeight;
				this.MinimumSize = new System.Drawing.Size(this.MinimumSize.Width + deltaWidth, this.MinimumSize.Height + deltaHeight);
			}
		}

		/// <summary>
		/// The combo is enabled only for LabelWriter printers. For the saved printer it restores
		/// the saved tray, and for any other printer it starts on the left roll. When disabled,
		/// index -1 clears it.
		/// </summary>
		private void UpdateTrayCmbState(PrinterCmbItem item)
		{
			if (item != null)
			{
				trayCmb.Enabled = item.Printer.Type == DLSPrinterType.DLSPrinterLabelWriter;
			}
			else
			{
				trayCmb.Enabled = false;
			}

			// Setting up tray
			if (trayCmb.Enabled)
			{
				// Requires _config, so this runs only after InitDialog has assigned it.
				if (item.Printer.Name == _config.PrinterName)
				{
					switch (_config.TwinTurboTray)
					{
						case LabelWriterTwinTurboTray.TwinTurboLeftTray:
							trayCmb.SelectedIndex = _ctLeftTrayIndex;
							break;
						case LabelWriterTwinTurboTray.TwinTurboRightTray:
							trayCmb.SelectedIndex = _ctRightTrayIndex;
							break;
						case LabelWriterTwinTurboTray.TwinTurboContinuous:
							trayCmb.SelectedIndex = _ctBothTraysIndex;
							break;
						default:
							trayCmb.SelectedIndex = _ctLeftTrayIndex;
							break;
					}
				}
				else
				{
					trayCmb.SelectedIndex = _ctLeftTrayIndex;
				}
			}
			else
			{
				trayCmb.SelectedIndex = _ctUndefinedTrayIndex;
			}
		}

		/// <summary>
		/// Returns the first template the printer supports that contains an address object.
		/// templateName is written through ref only on success, and null comes back when nothing
		/// matches. Unlike the fallback in InitDialog, this search does not filter by market
		/// region.
		/// </summary>
		private Label GetDefaultLabelTemplate(Printer printer, ref string templateName)
		{
			try
			{
				foreach (TemplateInfo templateInfo in DLSLabelList.LabelTemplates)
				{
					if (printer.IsLabelTypeSupported(templateInfo.LabelTemplate.Info))
					{
						foreach (LabelObject obj in templateInfo.LabelTemplate.LabelObjects)
						{
							if (obj is AddressObject)	// address label
							{
								templateName = templateInfo.TemplateName;
								return templateInfo.LabelTemplate;
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				Trace.TraceError(ex.ToString());
				throw ex;
			}
			return null;
		}

		/// <summary>
		/// The ref argument updates _selectedLabelTemplateName directly. Errors are logged and
		/// swallowed, so the previous label stays in place, and the cursor is restored in finally.
		/// </summary>
		private void SelectDefaultLabelTemplate(Printer dlsPrinter)
		{
			Cursor oldCursor = this.Cursor;
			try
			{
				this.Cursor = Cursors.WaitCursor;
				Label label = GetDefaultLabelTemplate(dlsPrinter, ref _selectedLabelTemplateName);
				if (label != null)
				{
					_isSelectedLabelBuiltIn = true;
					_selectedLabelFileName = string.Empty;
					
					_labelPreview.LabelTemplate = label;
					
					SelectDefaultLabelObjects(label, _labelPreview);
				}
			}
			catch(Exception ex)
			{
				Trace.TraceError(ex.ToString());
			}
			finally
			{
				this.Cursor = oldCursor;
			}
		}

		/// <summary>
		/// Runs only for user changes; the programmatic SelectedItem assignments here do not raise
		/// this event again. If the new printer cannot print the current label, Yes opens the label
		/// picker and No loads the printer's default template. Cancel, or a picker closed without a
		/// label, reverts to the previous printer.
		/// </summary>
		private void printerCmb_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			PrinterCmbItem selItem = printerCmb.SelectedItem as PrinterCmbItem;
			if (selItem != null && _labelPreview.LabelTemplate != null)
			{
				// Unlike PrinterCmbItem, this lookup compares names case-sensitively.
				foreach(Printer dlsPrinter in DLSPrinterList.Printers)
				{
					if (dlsPrinter.Name == selItem.Printer.Name)
					{
						if (!dlsPrinter.IsLabelTypeSupported(_labelPreview.LabelTemplate.Info))
						{
							DialogResult result = MessageBox.Show(this, StringResources.SelectAnotherPrinter, this.Text, 
								MessageBoxButtons.YesNoCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);

							if (result == DialogResult.Yes) // change label
							{
								if (!ChangeLabelSelection())
								{
									printerCmb.SelectedItem = _currentPrinterCmbItem;
								}
							}
							else if (result == DialogResult.No) // select default label
							{									
								SelectDefaultLabelTemplate(dlsPrinter);
							}
							else
							{
								printerCmb.SelectedItem = _currentPrinterCmbItem;
							}							
						}
					}
				}								
			}

			// Read after any revert, so a cancelled switch keeps the previous item and its tray
			// state.
			_currentPrinterCmbItem = printerCmb.SelectedItem as PrinterCmbItem;
			UpdateTrayCmbState(_currentPrinterCmbItem);
		}

		/// <summary>
		/// The button's DialogResult closes the dialog after the settings are written and saved.
		/// </summary>
		private void okBtn_Click(object sender, System.EventArgs e)
		{
			// populate fields in the config here...
			UpdateSettings(_config);
			_config.SaveConfig();
		}

		/// <summary>
		/// Returns true only when the user confirms a label in the picker. The picker is limited to
		/// the selected printer, and the method returns false without showing it if no printer is
		/// selected. The browse folder is stored on OK even when no label comes back.
		/// </summary>
		private bool ChangeLabelSelection()
		{
			bool result = false;
			Cursor oldCursor = this.Cursor;
			try
			{
				this.Cursor = Cursors.WaitCursor;
				if (_selectLabelDlg == null)
				{
					_selectLabelDlg = new SelectLabelDlg(_addinName);
					_selectLabelDlg.StartPosition = FormStartPosition.CenterParent;
				}

				PrinterCmbItem selPrinterCmb = printerCmb.SelectedItem as PrinterCmbItem;
				if (selPrinterCmb != null)
				{
					List<Printer> selectedPrinters = new List<Printer>();
					selectedPrinters.Add(selPrinterCmb.DLSPrinter);
					
					string lastBrowseFolder = string.Empty;
					_config.GetUserDefinedData(ctLastBrowseFolderFieldName, out lastBrowseFolder);
					_selectLabelDlg.InitDialog(selectedPrinters, _isSelectedLabelBuiltIn, _selectedLabelFileName, _onHelp, lastBrowseFolder);
					if (_selectLabelDlg.ShowDialog(this) == DialogResult.OK)
					{
						_config.SetUserDefinedData(ctLastBrowseFolderFieldName, _selectLabelDlg.LastBrowseFolder);

						if (_selectLabelDlg.SelectedLabel != null)
						{
							_labelPreview.LabelTemplate = _selectLabelDlg.SelectedLabel;

							// A newly picked label always starts from the default object
							// selection.
							SelectDefaultLabelObjects(_selectLabelDlg.SelectedLabel, _labelPreview);

							_selectedLabelFileName = _selectLabelDlg.SelectedLabelFileName;

							_isSelectedLabelBuiltIn = _selectLabelDlg.IsSelectedLabelBuiltIn;
							_selectedLabelTemplateName = _selectLabelDlg.SelectedLabelTemplateName;
							result = true;
						}
					}
				}
			}
			finally
			{
				this.Cursor = oldCursor;
			}
			return result;
		}

		private void seletLabelFileBtn_Click(object sender, System.EventArgs e)
		{
			ChangeLabelSelection();
		}

		/// <summary>
		/// Rebuilds the combo and selects the item whose format is the same reference as
		/// dataFormat. With no match nothing is selected. Items appear in name order because the
		/// combo is sorted.
		/// </summary>
		private void UpdateDataFormatCmb(IDataFormatList formatList, IDataFormat dataFormat)
		{
			DataFormatCmbItem selectedFormatItem = null;
			dataFormatCmb.Text = string.Empty;
			dataFormatCmb.Items.Clear();
			for(int i = 0; i < formatList.Count; i++)
			{
				DataFormatCmbItem formatItem = new DataFormatCmbItem(formatList.GetDataFormat(i));
				dataFormatCmb.Items.Add(formatItem);
				if (formatItem.DataFormat == dataFormat)
				{
					selectedFormatItem = formatItem;
				}
			}
			dataFormatCmb.SelectedItem = selectedFormatItem;
		}

		private void editDataFormatBtn_Click(object sender, System.EventArgs e)
		{
			if (_editDataFormatDlg == null)
			{
				_editDataFormatDlg = new DataFormatEditDlg(this._addinName);
				_editDataFormatDlg.StartPosition = FormStartPosition.CenterParent;
			
				if (_getAvailableFields != null)
				{
					_getAvailableFields();
				}
			}

			// An empty name is passed when nothing is selected in the combo.
			string selectedFormatName = string.Empty;
			DataFormatCmbItem selectedItem = dataFormatCmb.SelectedItem as DataFormatCmbItem;
			if (selectedItem != null)
			{
				selectedFormatName = selectedItem.DataFormat.FormatName;
			}

			_editDataFormatDlg.InitDialog(_config.AvailabelFieldNames, _config.DataFormatList, selectedFormatName, _onHelp);
			if (_editDataFormatDlg.ShowDialog(this) == DialogResult.OK)
			{
				// On OK the editor's list replaces the live configuration list at once; Cancel on
				// this dialog undoes that from the snapshot.
				_config.DataFormatList.Clear();
				for(int i = 0; i < _editDataFormatDlg.DataFormatList.Count; i++)
				{
					_config.DataFormatList.AddDataFormat(_editDataFormatDlg.DataFormatList.GetDataFormat(i));
				}
				UpdateDataFormatCmb(_config.DataFormatList, _editDataFormatDlg.CurrentDataFormat);
			}
		}

		/// <summary>
		/// Only the format list needs undoing here; printer, tray, label, object and quick-print
		/// choices reach the configuration only through UpdateSettings.
		/// </summary>
		private void cancelBtn_Click(object sender, System.EventArgs e)
		{
			_config.DataFormatList.Clear();
			for (int i = 0; i < _originalDataFormatList.Count; i++)
			{
				_config.DataFormatList.AddDataFormat(_originalDataFormatList.GetDataFormat(i));
			}
		}

        /// <summary>
        /// Fills the whole form with a vertical gradient from ControlLightLight down to ControlDark
        /// at alpha 50.
        /// </summary>
        private void ConfigDlg_Paint(object sender, PaintEventArgs e)
        {
            Rectangle r = new Rectangle(0, 0, this.Width, this.Height);
            Color color = Color.FromArgb(50, SystemColors.ControlDark);

            using (LinearGradientBrush backgroundBrush = new LinearGradientBrush(r, SystemColors.ControlLightLight,
                color, LinearGradientMode.Vertical))
            {
                e.Graphics.FillRectangle(backgroundBrush, r);
            }
        }

		/// <summary>
		/// This event is fired after the configuration dialog has been shown.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void ConfigDlg_Shown(object sender, System.EventArgs e)
		{
			// Exceptions from the host callback are swallowed so they cannot disturb showing the
			// dialog.
			if (_onShown != null)
			{
				try
				{
					_onShown(this);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Host callback errors are swallowed here as well, so closing always completes.
		/// </summary>
		private void ConfigDlg_FormClosed(object sender, FormClosedEventArgs e)
		{
			if (_onClosed != null)
			{
				try
				{
					_onClosed(this);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Printers that cannot print the current label, or that are not connected, are drawn in
		/// gray. Disconnected printers also get an offline note after their name. The selected row
		/// uses highlight text, overriding the gray. The focus rectangle is drawn even for index
		/// -1.
		/// </summary>
		private void printerCmb_DrawItem(object sender, DrawItemEventArgs e)
		{
			if (e.Index >= 0 && e.Index < printerCmb.Items.Count)
			{
				PrinterCmbItem printerItem = (PrinterCmbItem)printerCmb.Items[e.Index];

				e.DrawBackground();

				Brush brush = SystemBrushes.ControlText;
				Font f = e.Font;
				string text = printerItem.ToString();
				
				if (printerItem.DLSPrinter != null)
				{
					if (_labelPreview.LabelTemplate != null
						&& !printerItem.DLSPrinter.IsLabelTypeSupported(_labelPreview.LabelTemplate.Info))
					{
						brush = SystemBrushes.GrayText;
					}
				
					if (!printerItem.DLSPrinter.IsConnected)
					{
						brush = SystemBrushes.GrayText;
						text += " " + StringResources.OfflinePrinterStatus;
					}
				}
				
				if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
				{
					brush = SystemBrushes.HighlightText;
				}
				
				e.Graphics.DrawString(text, f, brush, e.Bounds);
			}

			e.DrawFocusRectangle();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigDlg));
			this.printerCmb = new System.Windows.Forms.ComboBox();
			this.trayCmb = new System.Windows.Forms.ComboBox();
			this.labelSetupGrb = new DymoWinFormsCtrls.DymoTransparentGroupBox();
			this.previewElementHost = new System.Windows.Forms.Integration.ElementHost();
			this.seletLabelFileBtn = new System.Windows.Forms.Button();
			this.dataFormatCmb = new System.Windows.Forms.ComboBox();
			this.okBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.label1 = new DymoWinFormsCtrls.DymoTransparentLabel();
			this.TrayCmbLabel = new DymoWinFormsCtrls.DymoTransparentLabel();
			this.dataFormatLbl = new DymoWinFormsCtrls.DymoTransparentLabel();
			this.editDataFormatBtn = new System.Windows.Forms.Button();
			this.EnableQuickPrintChk = new DymoWinFormsCtrls.DymoTransparentCheckBox();
			this.labelSetupGrb.SuspendLayout();
			this.SuspendLayout();
			// 
			// printerCmb
			// 
			resources.ApplyResources(this.printerCmb, "printerCmb");
			this.printerCmb.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.printerCmb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.printerCmb.FormattingEnabled = true;
			this.printerCmb.Name = "printerCmb";
			this.printerCmb.Sorted = true;
			this.printerCmb.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.printerCmb_DrawItem);
			this.printerCmb.SelectionChangeCommitted += new System.EventHandler(this.printerCmb_SelectionChangeCommitted);
			// 
			// trayCmb
			// 
			resources.ApplyResources(this.trayCmb, "trayCmb");
			this.trayCmb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.trayCmb.FormattingEnabled = true;
			this.trayCmb.Name = "trayCmb";
			// 
			// labelSetupGrb
			// 
			resources.ApplyResources(this.labelSetupGrb, "labelSetupGrb");
			this.labelSetupGrb.BackColor = System.Drawing.Color.Transparent;
			this.labelSetupGrb.Controls.Add(this.previewElementHost);
			this.labelSetupGrb.Controls.Add(this.seletLabelFileBtn);
			this.labelSetupGrb.Name = "labelSetupGrb";
			this.labelSetupGrb.TabStop = false;
			// 
			// previewElementHost
			// 
			resources.ApplyResources(this.previewElementHost, "previewElementHost");
			this.previewElementHost.BackColorTransparent = true;
			this.previewElementHost.Name = "previewElementHost";
			this.previewElementHost.Child = null;
			// 
			// seletLabelFileBtn
			// 
			resources.ApplyResources(this.seletLabelFileBtn, "seletLabelFileBtn");
			this.seletLabelFileBtn.Name = "seletLabelFileBtn";
			this.seletLabelFileBtn.UseVisualStyleBackColor = true;
			this.seletLabelFileBtn.Click += new System.EventHandler(this.seletLabelFileBtn_Click);
			// 
			// dataFormatCmb
			// 
			resources.ApplyResources(this.dataFormatCmb, "dataFormatCmb");
			this.dataFormatCmb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.dataFormatCmb.FormattingEnabled = true;
			this.dataFormatCmb.Name = "dataFormatCmb";
			this.dataFormatCmb.Sorted = true;
			// 
			// okBtn
			// 
			resources.ApplyResources(this.okBtn, "okBtn");
			this.okBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okBtn.Name = "okBtn";
			this.okBtn.UseVisualStyleBackColor = true;
			this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
			// 
			// cancelBtn
			// 
			resources.ApplyResources(this.cancelBtn, "cancelBtn");
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.UseVisualStyleBackColor = true;
			this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Name = "label1";
			// 
			// TrayCmbLabel
			// 
			resources.ApplyResources(this.TrayCmbLabel, "TrayCmbLabel");
			this.TrayCmbLabel.BackColor = System.Drawing.Color.Transparent;
			this.TrayCmbLabel.Name = "TrayCmbLabel";
			// 
			// dataFormatLbl
			// 
			resources.ApplyResources(this.dataFormatLbl, "dataFormatLbl");
			this.dataFormatLbl.BackColor = System.Drawing.Color.Transparent;
			this.dataFormatLbl.Name = "dataFormatLbl";
			// 
			// editDataFormatBtn
			// 
			resources.ApplyResources(this.editDataFormatBtn, "editDataFormatBtn");
			this.editDataFormatBtn.Name = "editDataFormatBtn";
			this.editDataFormatBtn.UseVisualStyleBackColor = true;
			this.editDataFormatBtn.Click += new System.EventHandler(this.editDataFormatBtn_Click);
			// 
			// EnableQuickPrintChk
			// 
			resources.ApplyResources(this.EnableQuickPrintChk, "EnableQuickPrintChk");
			this.EnableQuickPrintChk.BackColor = System.Drawing.Color.Transparent;
			this.EnableQuickPrintChk.Name = "EnableQuickPrintChk";
			this.EnableQuickPrintChk.UseVisualStyleBackColor = true;
			// 
			// ConfigDlg
			// 
			this.AcceptButton = this.okBtn;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelBtn;
			this.Controls.Add(this.EnableQuickPrintChk);
			this.Controls.Add(this.editDataFormatBtn);
			this.Controls.Add(this.dataFormatLbl);
			this.Controls.Add(this.TrayCmbLabel);
			this.Controls.Add(this.dataFormatCmb);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.cancelBtn);
			this.Controls.Add(this.okBtn);
			this.Controls.Add(this.labelSetupGrb);
			this.Controls.Add(this.trayCmb);
			this.Controls.Add(this.printerCmb);
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConfigDlg";
			this.ShowInTaskbar = false;
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.ConfigDlg_Paint);
			this.Shown += new System.EventHandler(this.ConfigDlg_Shown);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ConfigDlg_FormClosed);
			this.labelSetupGrb.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
