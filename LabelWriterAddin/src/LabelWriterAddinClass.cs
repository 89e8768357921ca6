using System;
using System.Collections.Generic;
using VelreVio;

namespace DymoCOMActAddinLib
{
    /// <summary>
    /// The plug-in's bridge to the label UI library: keeps the host's contact fields and the
    /// records of one click, turns the records into addresses through the configured data format,
    /// and shows the library's print dialog with the history controls.
    /// </summary>
    public class LabelWriterAddinClass
    {
        /// <summary>
        /// The default data format: the host's standard contact fields by display name, one line
        /// each, then city, state and ZIP code on one line.
        /// </summary>
        private const string ctMailingAddressFormatName = "Mailing Address";
        private static readonly string[] ctMailingAddressLines = { "Contact", "Company", "Address 1", "Address 2", "Address 3" };

        private readonly global::VelreVio.VelreVio _addinUI = new global::VelreVio.VelreVio();
        // Field name to display name, in the order the host gave them.
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        // Each record holds its field values by field name.
        private readonly List<Dictionary<string, string>> _records = new List<Dictionary<string, string>>();

        public LabelWriterAddinClass()
        {
            _addinUI.OnGetAvailableFields += delegate(VelreVioConfiguration config)
            {
                foreach (KeyValuePair<string, string> field in _fields)
                {
                    config.AddDataFormatFieldName(field.Value);
                }
            };
            _addinUI.OnGetDefaultDataFormats += delegate(VelreVioConfiguration config)
            {
                DataFormat format = new DataFormat();
                format.FormatName = ctMailingAddressFormatName;
                foreach (string field in ctMailingAddressLines)
                {
                    format.Format.AddFormatElement(new FormatElement(FormatElementType.FieldNameElement, field));
                    format.Format.AddFormatElement(new FormatElement(FormatElementType.LineBreakElement, string.Empty));
                }
                format.Format.AddFormatElement(new FormatElement(FormatElementType.FieldNameElement, "City"));
                format.Format.AddFormatElement(new FormatElement(FormatElementType.StringLiteralElement, ", "));
                format.Format.AddFormatElement(new FormatElement(FormatElementType.FieldNameElement, "State"));
                format.Format.AddFormatElement(new FormatElement(FormatElementType.StringLiteralElement, " "));
                format.Format.AddFormatElement(new FormatElement(FormatElementType.FieldNameElement, "ZIP Code"));
                config.DataFormatList.AddDataFormat(format);
                if (config.DataFormat == null)
                {
                    config.DataFormat = config.DataFormatList.GetDataFormat(0);
                }
            };
            _addinUI.OnConfigurationDataFormatChanged += delegate(VelreVioConfiguration config)
            {
                FillAddressList(config.DataFormat);
            };
        }

        public bool Initialize(string addinName, string addinDisplayName)
        {
            VelreVioInitParams initParams = new VelreVioInitParams();
            initParams.useDataFormats = true;
            initParams.showPasteBtn = false;
            initParams.allowQuickPrintConfig = false;
            initParams.showNoPrinterError = true;
            return _addinUI.ActAddinInitialize(addinName, addinDisplayName, initParams);
        }

        public void Uninitialize()
        {
            _addinUI.Uninitialize();
        }

        /// <summary>Remembers a contact field once, however often the host offers it.</summary>
        public void AddAvailableContactField(string fieldName, string displayName)
        {
            if (!_fields.Exists(f => f.Key == fieldName))
            {
                _fields.Add(new KeyValuePair<string, string>(fieldName, displayName));
            }
        }

        public int AddContactRecord()
        {
            _records.Add(new Dictionary<string, string>());
            return _records.Count - 1;
        }

        public void AddContactFieldValue(int recordIndex, string fieldName, string value)
        {
            if (recordIndex >= 0 && recordIndex < _records.Count)
            {
                _records[recordIndex][fieldName] = value;
            }
        }

        public void ClearContactRecords()
        {
            _records.Clear();
            _addinUI.ClearAllAddressEntries();
        }

        /// <summary>
        /// Shows the print dialog centred on the host window with one address per record.
        /// isPrinted tells whether the history text is to be used.
        /// </summary>
        public bool ShowModal(int left, int top, int width, int height, out bool isPrinted, out string labelText)
        {
            FillAddressList(_addinUI.Configuration.DataFormat);
            return _addinUI.ActAddinShowModal(true, left, top, width, height, out isPrinted, out labelText);
        }

        private void FillAddressList(IDataFormat format)
        {
            _addinUI.ClearAllAddressEntries();
            if (format == null)
            {
                return;
            }
            foreach (Dictionary<string, string> record in _records)
            {
                string address = string.Empty;
                for (int i = 0; i < format.Format.Count; i++)
                {
                    IFormatElement element = format.Format.GetFormatElement(i);
                    switch (element.ElementType)
                    {
                        case FormatElementType.FieldNameElement:
                            address += FieldValue(record, element.ElementData);
                            break;
                        case FormatElementType.StringLiteralElement:
                            address += element.ElementData;
                            break;
                        case FormatElementType.LineBreakElement:
                            address += "\r\n";
                            break;
                    }
                }
                _addinUI.AddAddressEntry(address);
            }
        }

        private string FieldValue(Dictionary<string, string> record, string displayName)
        {
            foreach (KeyValuePair<string, string> field in _fields)
            {
                string value;
                if (field.Value == displayName && record.TryGetValue(field.Key, out value) && value != null)
                {
                    return value;
                }
            }
            return string.Empty;
        }
    }
}
