/*
 * Runs a modal dialog for creating, renaming, editing and deleting named address formats, each an
 * ordered list of field, literal text and line break elements. InitDialog must be called first: it
 * copies the caller's formats into a private list, fills the sorted combo box and loads the chosen
 * format into the hosted WPF editor. _currentFormat is the format on screen, and UpdateDataFormat
 * writes the combo text and the editor's items back into it. The OK, add, Enter-key and selection
 * handlers call UpdateDataFormat before they act. Callers read the results through DataFormatList
 * and CurrentDataFormat.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Globalization;

namespace VelreVio
{
    internal partial class DataFormatEditDlg : Form
    {
        /// <summary>
        /// Used as the caption of the help message box; empty when no add-in name was given.
        /// </summary>
        private string _addinName = string.Empty;
        /// <summary>
        /// The format shown in the editor. A DataFormat with an empty FormatName is one the user is
        /// still composing and is not yet in _dataFormatList.
        /// </summary>
        private IDataFormat _currentFormat = null;
        /// <summary>
        /// Placeholder shown in the combo box for an unnamed format. For a new format,
        /// UpdateDataFormat treats combo text equal to it as no name.
        /// </summary>
        private string _dataFormatHintText = StringResources.EnterNewName;
        /// <summary>
        /// Working copy of the formats, filled by InitDialog and edited in place by the handlers.
        /// </summary>
        private DataFormatList _dataFormatList = new DataFormatList();
        /// <summary>
        /// Help callback set by InitDialog; while it is null the help button does nothing.
        /// </summary>
        private AddinUIHelpDelegate _onHelp;

        public DataFormatEditDlg(string addinName)
        {
            // Set before InitializeComponent so the controls added there inherit the right-to-left
            // setting.
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }

            InitializeComponent();

            // Locks the minimum width to the width the designer resources gave the form and keeps
            // the existing minimum height, so the dialog can grow but never get narrower.
            MinimumSize = new Size(Width, MinimumSize.Height);
            _addinName = addinName;
            if (string.IsNullOrEmpty(addinName))
            {
                Text = "DYMO Label - " + StringResources.AddressFormats;
            }
            else
            {
                Text = addinName + " - " + StringResources.AddressFormats;
            }
        }

        public IDataFormat CurrentDataFormat
        {
            get { return _currentFormat; }
        }

        public IDataFormatList DataFormatList
        {
            get { return _dataFormatList; }
        }

        protected override void OnHelpButtonClicked(CancelEventArgs e)
        {
            // Cancelling stops the default help-button processing, so help appears only through
            // the callback below.
            e.Cancel = true;
            if (_onHelp != null)
            {
                // The callback fills helpId: a positive value opens that topic, zero shows a
                // no-topic message, and a negative value shows nothing.
                int helpId = 0;
                _onHelp(AddinUIHelpEventSource.EditDataFormatDialog, ref helpId);
                if (helpId > 0)
                {
                    DYMO.DLS.DlsHelp.Show(helpId);
                    return;
                }
                if (helpId == 0)
                {
                    MessageBox.Show(this, StringResources.NoHelpTopic, _addinName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        public void InitDialog(IEnumerable<string> availabelFieldNames, IDataFormatList dataFormatList, string dataFormatName, AddinUIHelpDelegate onHelp)
        {
            try
            {
                _onHelp = onHelp;

                // setup list of available fileds
                dataFormatEditor.Fields = availabelFieldNames;

                // build local data format list and add and copy 
                // the data format objects from the primary format list
                _dataFormatList.Clear();
                // Each format and each element is rebuilt as a new object, so edits in this dialog
                // change only these copies. A null list leaves the working list empty.
                if (dataFormatList != null)
                {
                    for (int i = 0; i < dataFormatList.Count; ++i)
                    {
                        IDataFormat dataFormat = dataFormatList.GetDataFormat(i);
                        DataFormat localDataFormat = new DataFormat();
                        localDataFormat.FormatName = dataFormat.FormatName;
                        
                        for (int fi = 0; fi < dataFormat.Format.Count; ++fi)
                        {
                            IFormatElement formatElement = dataFormat.Format.GetFormatElement(fi);
                            localDataFormat.Format.AddFormatElement(new FormatElement(formatElement.ElementType, formatElement.ElementData));
                        }

                        _dataFormatList.AddDataFormat(localDataFormat);
                    }
                }

                ConfigDlg.DataFormatCmbItem selectedItem = null;
                _currentFormat = null;

                dataFormatCmb.Items.Clear();
                for (int i = 0; i < _dataFormatList.Count; ++i)
                {
                    ConfigDlg.DataFormatCmbItem cmbItem = new ConfigDlg.DataFormatCmbItem(_dataFormatList.GetDataFormat(i));
                    dataFormatCmb.Items.Add(cmbItem);

                    // The name match ignores case, and if several formats match, the last one
                    // wins. Example: "home" selects a format named "Home".
                    if (cmbItem.DataFormat.FormatName.ToLower() == dataFormatName.ToLower())
                    {
                        selectedItem = cmbItem;
                        _currentFormat = cmbItem.DataFormat;
                    }
                }

                dataFormatCmb.SelectedItem = selectedItem;
                // No match: a blank unnamed format starts and the placeholder is shown so the user
                // can type a name.
                if (_currentFormat == null)
                {
                    _currentFormat = new DataFormat();
                    dataFormatCmb.Text = _dataFormatHintText;
                }

                UpdateDataFormatEditor(_currentFormat);
                dataFormatCmb.Focus();
            }
            catch (Exception exc)
            {
                // The error is traced and then passed on to the caller.
                Trace.TraceError(exc.ToString());
                throw exc;
            }
        }

        private void UpdateDataFormatEditor(IDataFormat dataFormat)
        {
            // Clearing first makes the editor show exactly this format's elements in order.
            // Element types other than the three below are skipped.
            dataFormatEditor.ClearDataFormatEdit();
            for (int i = 0; i < dataFormat.Format.Count; ++i)
            {
                IFormatElement formatElement = dataFormat.Format.GetFormatElement(i);
                switch (formatElement.ElementType)
                {
                    case FormatElementType.FieldNameElement:
                        dataFormatEditor.AddField(formatElement.ElementData);
                        break;
                    case FormatElementType.StringLiteralElement:
                        dataFormatEditor.AddStaticText(formatElement.ElementData);
                        break;
                    case FormatElementType.LineBreakElement:
                        dataFormatEditor.AddLineBreak();
                        break;
                }
            }
        }

        /// <summary>
        /// Returns false and changes nothing when no usable name exists. Otherwise it names the
        /// format, refreshes its combo entry and replaces its elements with the editor's current
        /// items.
        /// </summary>
        private bool UpdateDataFormat(IDataFormat dataFormat)
        {
            // invoked when a new format is initiated or an existing format
            // is changed or deleted

            bool newDataFormat = string.IsNullOrEmpty(dataFormat.FormatName);
            string dataFormatName = string.Empty;

            // An existing format always takes the trimmed combo text, even if that equals the
            // placeholder; a new format ignores the placeholder. Example: a new format with combo
            // text "  Home " is named "Home".
            if (!newDataFormat || dataFormatCmb.Text != _dataFormatHintText)
            {
                dataFormatName = dataFormatCmb.Text.Trim();
            }

            if (string.IsNullOrEmpty(dataFormatName))
            {
                return false;
            }
            else
            {
                // remove the item in the combo box (it is gonna be re-added soon)
                if (!string.IsNullOrEmpty(dataFormat.FormatName))
                {
                    // The entry is found by reference, not by name, because the combo text may
                    // already hold the new name.
                    for (int i = 0; i < dataFormatCmb.Items.Count; ++i)
                    {
                        ConfigDlg.DataFormatCmbItem itm = dataFormatCmb.Items[i] as ConfigDlg.DataFormatCmbItem;
                        if (itm != null && itm.DataFormat == dataFormat)
                        {
                            dataFormatCmb.Items.RemoveAt(i);
                            break;
                        }
                    }
                }
                else
                {
                    // A new format joins the working list only here, on its first successful save,
                    // so a blank format that is abandoned is never listed.
                    _dataFormatList.AddDataFormat(dataFormat);
                }

                dataFormat.FormatName = dataFormatName;
                // Re-adding the entry lets the sorted combo box place the renamed item in order.
                dataFormatCmb.Items.Add(new ConfigDlg.DataFormatCmbItem(dataFormat));
                // The elements are rebuilt from the editor's items, and item types other than
                // text, field and new line are dropped.
                dataFormat.Format.Clear();
                foreach (DYMO.DLS.IDataMappingItem itm in dataFormatEditor.FormatItems)
                {
                    if (itm is DYMO.DLS.IDataMappingTextItem)
                    {
                        dataFormat.Format.AddFormatElement(new FormatElement(FormatElementType.StringLiteralElement, (itm as DYMO.DLS.IDataMappingTextItem).Text.Text));
                    }
                    else if (itm is DYMO.DLS.IDataMappingFieldItem)
                    {
                        dataFormat.Format.AddFormatElement(new FormatElement(FormatElementType.FieldNameElement, (itm as DYMO.DLS.IDataMappingFieldItem).FieldName));
                    }
                    else if (itm is DYMO.DLS.IDataMappingNewLineItem)
                    {
                        // A line break stores the two-character text backslash-n as its data, and
                        // UpdateDataFormatEditor ignores the data for this type.
                        dataFormat.Format.AddFormatElement(new FormatElement(FormatElementType.LineBreakElement, "\\n"));
                    }
                }
            }
            return true;
        }


        #region Event handlers

        private void OKBtn_Click(System.Object sender, System.EventArgs e)
        {
            // The dialog closes only if the format was saved or the editor is empty. An empty
            // unnamed format can be dismissed, but unnamed content keeps the dialog open with
            // focus on the name box.
            if (!UpdateDataFormat(_currentFormat) && !dataFormatEditor.IsEmpty)
            {
                dataFormatCmb.Focus();
                return;
            }
            // Setting DialogResult on a modal form closes it.
            DialogResult = DialogResult.OK;
        }

        private void addBtn_Click(System.Object sender, System.EventArgs e)
        {
            // The current format must be saved before a new one starts, so a missing name keeps
            // the user on the current format.
            if (!UpdateDataFormat(_currentFormat))
            {
                dataFormatCmb.Focus();
                return;
            }

            // This blank format enters the list only once UpdateDataFormat has given it a name.
            _currentFormat = new DataFormat();
            dataFormatCmb.Text = _dataFormatHintText;
            UpdateDataFormatEditor(_currentFormat);

            dataFormatCmb.Focus();
        }

        /// <summary>
        /// Only a named format is removed from the combo box and the list. An unnamed one is simply
        /// reset. The list entry and the combo entry are both looked up by name.
        /// </summary>
        private void deleteBtn_Click(System.Object sender, System.EventArgs e)
        {
            int newSelectedIndex = -1;
            // An unnamed format is in neither the combo box nor the list, so for it only the reset
            // below applies.
            if (!string.IsNullOrEmpty(_currentFormat.FormatName))
            {
                // remove item from combo box
                newSelectedIndex = dataFormatCmb.FindStringExact(_currentFormat.FormatName);
                // FindStringExact matches the entries' displayed text against the name.
                dataFormatCmb.Items.RemoveAt(newSelectedIndex);
                // The position is kept but clamped to the new last entry. Example: deleting index
                // 2 of 3 entries gives index 1, and deleting the only entry gives -1 and a blank
                // format.
                if (newSelectedIndex >= dataFormatCmb.Items.Count)
                {
                    newSelectedIndex = dataFormatCmb.Items.Count - 1;
                }
                // The list entry is looked up separately by name, since the sorted combo order and
                // the list order can differ.
                _dataFormatList.RemoveDataFormat(_dataFormatList.IndexOfDataFormat(_currentFormat.FormatName));
            }

            if (newSelectedIndex >= 0)
            {
                dataFormatCmb.SelectedIndex = newSelectedIndex;
                ConfigDlg.DataFormatCmbItem item = dataFormatCmb.SelectedItem as ConfigDlg.DataFormatCmbItem;
                if (item != null)
                {
                    _currentFormat = item.DataFormat;
                }
                else
                {
                    // Falls through to the blank-format reset below.
                    newSelectedIndex = -1;
                }
            }

            if (newSelectedIndex < 0)
            {
                _currentFormat = new DataFormat();
                dataFormatCmb.Text = _dataFormatHintText;
            }

            UpdateDataFormatEditor(_currentFormat);
            dataFormatCmb.Focus();
        }

        private void dataFormatCmb_SelectionChangeCommitted(System.Object sender, System.EventArgs e)
        {
            // Saves the format being left before switching. The result is ignored, so a new format
            // with no name is dropped rather than blocking the switch.
            UpdateDataFormat(_currentFormat);
            ConfigDlg.DataFormatCmbItem item = dataFormatCmb.SelectedItem as ConfigDlg.DataFormatCmbItem;
            if (item != null)
            {
                _currentFormat = item.DataFormat;
                UpdateDataFormatEditor(_currentFormat);
                dataFormatCmb.Focus();
            }
            else
            {
                // No item is selected, so the selection goes back to the current format's entry,
                // if it has one.
                foreach (ConfigDlg.DataFormatCmbItem itm in dataFormatCmb.Items)
                {
                    if (itm.DataFormat == _currentFormat)
                    {
                        dataFormatCmb.SelectedItem = itm;
                        break;
                    }
                }
            }
        }

        private void dataFormatCmb_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter in the name box commits the name without closing the dialog.
            if (e.KeyChar == '\r')
            {
                UpdateDataFormat(_currentFormat);
                dataFormatCmb.Focus();
            }
        }

        private void dataFormatCmb_Enter(object sender, System.EventArgs e)
        {
            // While the name box has focus, Enter must not press OK; the KeyPress handler commits
            // the name instead.
            AcceptButton = null;
        }

        private void dataFormatCmb_Leave(object sender, System.EventArgs e)
        {
            // OK becomes the default button again once focus leaves the name box.
            AcceptButton = OKBtn;
        }

        private void DataFormatEditDlg_Paint(object sender, PaintEventArgs e)
        {
            // Fills the whole form bounds with a vertical gradient from the light control color to
            // a dark control color at alpha 50.
            Rectangle rect = new Rectangle(0, 0, Width, Height);
            using (System.Drawing.Drawing2D.LinearGradientBrush br = new System.Drawing.Drawing2D.LinearGradientBrush(rect, SystemColors.ControlLightLight, Color.FromArgb(50, SystemColors.ControlDark), System.Drawing.Drawing2D.LinearGradientMode.Vertical))
            {
                e.Graphics.FillRectangle(br, rect);
            }
        }

        #endregion
    }
}
