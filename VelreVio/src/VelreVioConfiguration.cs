/*
 * Keeps an add-in's print settings in memory and reads and writes them as one XML file in a
 * per-add-in folder under the local application data directory. The settings are printer, tray,
 * label file, template name, label object names, named data formats and user-defined key/value
 * pairs. The constructor fixes the folder and file path; ReadConfig (or Load) fills the fields
 * from that file, and SaveConfig (or Save) rewrites the whole file from the fields. The small list
 * classes wrap List<T> and treat an out-of-range index as "return null" or "do nothing" instead of
 * throwing. A file is read only if its root element name matches the one built from the add-in
 * name on save.
 */
using DYMO.DLS.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
namespace VelreVio
{
	/// <summary>
	/// Ordered list of label object names; duplicates and nulls are accepted as given, and
	/// SaveConfig writes them out in this order.
	/// </summary>
	class LabelObjectNameList : ILabelObjectNameList
	{
		public int Count
		{
			get
			{
				return _list.Count;
			}
		}
		/// <summary>
		/// Returns null for any index outside 0..Count-1, e.g. index 3 on a three-item list, so
		/// callers must check the result.
		/// </summary>
		public string ObjectName(int index)
		{
			if (index >= 0 && index < _list.Count)
			{
				return _list[index];
			}
			else
			{
				return null;
			}
		}
		public void AddObjectName(string name)
		{
			_list.Add(name);
		}
		/// <summary>
		/// An out-of-range index is ignored; otherwise later names shift down by one.
		/// </summary>
		public void RemoveObjectName(int index)
		{
			if (index >= 0 && index < _list.Count)
			{
				_list.RemoveAt(index);
			}
		}
		public void Clear()
		{
			_list.Clear();
		}
		private List<string> _list = new List<string>();
	}

	/// <summary>
	/// One piece of a data format: ElementData holds a field name or literal text, and is empty for
	/// a line break. The parameterless constructor yields an empty string literal.
	/// </summary>
	[Guid("25CB0947-96DD-4c31-982F-8803EAFBDB50")]
	public class FormatElement : IFormatElement
	{
		public FormatElement()
		{
			_type = FormatElementType.StringLiteralElement;
			_data = string.Empty;
		}
		public FormatElement(FormatElementType elementType, string elementData)
		{
			_type = elementType;
			_data = elementData;
		}
		public FormatElementType ElementType
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}
		public string ElementData
		{
			get
			{
				return _data;
			}
			set
			{
				_data = value;
			}
		}
		private FormatElementType _type;
		private string _data;
	}

	/// <summary>
	/// Add and Set ignore null elements, so entries only arrive through checks that reject null.
	/// SaveConfig reads ElementType of every entry without a null check.
	/// </summary>
	class FormatElementList : IFormatElementList
	{
		public int Count
		{
			get
			{
				return _list.Count;
			}
		}
		public IFormatElement GetFormatElement(int index)
		{
			if (index >= 0 && index < _list.Count)
			{
				return _list[index];
			}
			else
			{
				return null;
			}
		}
		/// <summary>
		/// Only replaces an existing slot and cannot grow the list; a bad index or a null element
		/// leaves the list unchanged.
		/// </summary>
		public void SetFormatElement(int index, IFormatElement element)
		{
			if (index >= 0 && index < _list.Count && element != null)
			{
				_list[index] = element;
			}
		}
		public void AddFormatElement(IFormatElement element)
		{
			if (element != null)
			{
				_list.Add(element);
			}
		}
		public void RemoveFormatElement(int index)
		{
			if (index >= 0 && index < _list.Count)
			{
				_list.RemoveAt(index);
			}
		}
		public void Clear()
		{
			_list.Clear();
		}
		private List<IFormatElement> _list = new List<IFormatElement>();
	}

	/// <summary>
	/// A named sequence of format elements. The element list is created with the object and exposed
	/// only through a getter, so callers edit its contents rather than replace it.
	/// </summary>
	[Guid("356CE722-3286-4622-9C78-F7406A6377CF")]
	public class DataFormat : IDataFormat
	{
		private string _name;

		public string FormatName
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}
		public IFormatElementList Format
		{
			get
			{
				return _list;
			}
		}
		private FormatElementList _list = new FormatElementList();
	}

	class DataFormatList : IDataFormatList
	{
		public int Count
		{
			get
			{
				return _list.Count;
			}
		}
		public IDataFormat GetDataFormat(int index)
		{
			if (index >= 0 && index < _list.Count)
			{
				return _list[index];
			}
			else
			{
				return null;
			}
		}
		public void SetDataFormat(int index, IDataFormat format)
		{
			if (index >= 0 && index < _list.Count && format != null)
			{
				_list[index] = format;
			}
		}
		/// <summary>
		/// Case-insensitive lookup of the first format with this name, or -1 if none; e.g. for
		/// ["Address", "Short"], "address" gives 0. Entries that are not the concrete DataFormat
		/// class are skipped.
		/// </summary>
		public int IndexOfDataFormat(string name)
		{
			int res = -1;
			for (int i = 0; i < _list.Count; ++i)
			{
				DataFormat df = _list[i] as DataFormat;
				if (df != null && df.FormatName.ToLower() == name.ToLower())
				{
					res = i;
					break;
				}
			}
			return res;
		}
		public void AddDataFormat(IDataFormat format)
		{
			if (format != null)
			{
				_list.Add(format);
			}
		}
		public void RemoveDataFormat(int index)
		{
			if (index >= 0 && index < _list.Count)
			{
				_list.RemoveAt(index);
			}
		}
		public void Clear()
		{
			_list.Clear();
		}
		private List<IDataFormat> _list = new List<IDataFormat>();
	}

	/// <summary>
	/// Class for storing and preserving the Addin UI configuration data.
	/// It handles writing to and reading from the file
	/// that holds the config data.
	/// </summary>
	[ComVisible(false)]
	public class VelreVioConfiguration : IVelreVioConfiguration
	{
		private string _configFolder = string.Empty;
		private string _addinName = string.Empty;
		private string _configFileName = string.Empty;
		private string _printerName = string.Empty;
		/// <summary>
		/// Left tray is the starting value and also the fallback for unrecognised tray text on read
		/// and unrecognised values on write.
		/// </summary>
		private LabelWriterTwinTurboTray _twinTurboTray = LabelWriterTwinTurboTray.TwinTurboLeftTray;
		private string _labelFileName = string.Empty;
		private string _templateName = string.Empty;
		private LabelObjectNameList _objectNameList = new LabelObjectNameList();
		private DataFormatList _dataFormatList = new DataFormatList();
		/// <summary>
		/// The selected format; ReadConfig points it at an entry of _dataFormatList found by name,
		/// so both refer to the same object.
		/// </summary>
		private IDataFormat _dataFormat = null;
		/// <summary>
		/// Not written to the config file; filled only through AddDataFormatFieldName.
		/// </summary>
		private List<string> _availableFieldNameList = new List<string>();
		/// <summary>
		/// On save each key becomes part of an XML element name, after the "_user_defined_" prefix.
		/// </summary>
		private Dictionary<string, string> _userDefinedData = new Dictionary<string, string>();
		private bool _enableQuickPrint = false;

		/// <summary>
		/// Characters invalid in paths are replaced by '_' in the add-in name. The cleaned name is
		/// used both for the folder and for the XML root element name, and the folder is created
		/// here at construction time.
		/// </summary>
		public VelreVioConfiguration(string addinName)
		{
			_addinName = addinName;
			char[] invalidChars = Path.GetInvalidPathChars();
			for (int i = 0; i < invalidChars.Length; ++i)
			{
				_addinName = _addinName.Replace(invalidChars[i], '_');
			}
			_configFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
			   "DYMO\\Addins\\" + _addinName);
			if (!Directory.Exists(_configFolder))
			{
				Directory.CreateDirectory(_configFolder);
			}
			_configFileName = Path.Combine(_configFolder, "config.xml");
		}

		/// <summary>
		/// Returns false, leaving every field unchanged, when the file is missing or its root
		/// element name differs. For add-in "My Addin" the expected root is
		/// "my_addin_configuration".
		/// </summary>
		public bool ReadConfig()
		{
			bool res = false;
			if (File.Exists(_configFileName))
			{
				XmlDocument doc = new XmlDocument();
				string addinRootElement = _addinName.Replace(' ', '_').ToLower() + "_configuration";
				DYMO.Common.Tools.LoadXmlFromFile(doc, _configFileName);
				// Only the first child node is tested as the root; if it is not an element the
				// cast gives null and the method returns false.
				XmlElement rootElement = doc.FirstChild as XmlElement;
				if (rootElement != null && rootElement.Name == addinRootElement)
				{
					_printerName = XmlGetChildText(rootElement, @"printer");
					// A missing tray element reads as empty text, which falls to the left-tray
					// default.
					string strTray = XmlGetChildText(rootElement, @"tray").Trim().ToLower();
					if (strTray == "left")
					{
						_twinTurboTray = LabelWriterTwinTurboTray.TwinTurboLeftTray;
					}
					else if (strTray == "right")
					{
						_twinTurboTray = LabelWriterTwinTurboTray.TwinTurboRightTray;
					}
					else if (strTray == "continuous")
					{
						_twinTurboTray = LabelWriterTwinTurboTray.TwinTurboContinuous;
					}
					else
					{
						_twinTurboTray = LabelWriterTwinTurboTray.TwinTurboLeftTray;
					}
					_labelFileName = XmlGetChildText(rootElement, "label");
					_templateName = XmlGetChildText(rootElement, "template_name");
					// Object names are always cleared, so a missing list element yields an empty
					// list. Formats below are replaced only when their list element exists, and
					// the selected format changes only on a name match.
					_objectNameList.Clear();
					XmlElement objElement = XmlGetChild(rootElement, "label_object_list");
					if (objElement != null)
					{
						foreach (XmlElement elem in objElement)
						{
							if (elem.Name == @"object_name")
							{
								_objectNameList.AddObjectName(elem.InnerText);
							}
						}
					}
					objElement = XmlGetChild(rootElement, "data_format_list");
					if (objElement != null)
					{
						_dataFormatList.Clear();
						foreach (XmlElement format in objElement.ChildNodes)
						{
							if (format.Name == @"data_format")
							{
								DataFormat newFormat = new DataFormat();
								newFormat.FormatName = format.GetAttribute("name");
								// A data_format with no format child is dropped entirely, because
								// AddDataFormat sits inside this check.
								XmlElement formatItemsElement = XmlGetChild(format, "format");
								if (formatItemsElement != null)
								{
									foreach (XmlElement item in formatItemsElement.ChildNodes)
									{
										if (item.Name == @"format_item")
										{
											string itemData = item.InnerText;
											FormatElement newElement = null;
											// Items with an unknown or missing element_type create
											// no element and are skipped.
											string itemType = item.GetAttribute("element_type");
											if (itemType == "field_name")
											{
												newElement = new FormatElement(FormatElementType.FieldNameElement, itemData);
											}
											else if (itemType == "string_literal")
											{
												string strLiteral = itemData;
												// Undoes the '^' prefix SaveConfig puts on literals:
												// "^, " reads as ", " and "^" alone reads as an
												// empty literal. Empty item text becomes a single
												// space.
												if (!string.IsNullOrEmpty(itemData))
												{
													if (itemData[0] == '^')
													{
														strLiteral = itemData.Remove(0, 1);
													}
												}
												else
												{
													strLiteral = " ";
												}
												newElement = new FormatElement(FormatElementType.StringLiteralElement, strLiteral);
											}
											else if (itemType == "line_break")
											{
												newElement = new FormatElement(FormatElementType.LineBreakElement, string.Empty);
											}
											if (newElement != null)
											{
												newFormat.Format.AddFormatElement(newElement);
											}
										}
									}
									_dataFormatList.AddDataFormat(newFormat);
								}
							}
						}
						// The selected format is matched case-insensitively by name. A missing
						// data_format element gives an empty name, which matches only a format
						// whose name is empty.
						string strDataFormatName = XmlGetChildText(rootElement, "data_format");
						for (int i = 0; i < _dataFormatList.Count; ++i)
						{
							IDataFormat dataFormat = _dataFormatList.GetDataFormat(i);
							if (dataFormat.FormatName.ToLower() == strDataFormatName.ToLower())
							{
								_dataFormat = dataFormat;
								break;
							}
						}
					}
					_userDefinedData.Clear();
					objElement = XmlGetChild(rootElement, "user_defined_data");
					if (objElement != null)
					{					
						foreach (XmlElement elem in objElement)
						{
							string key = elem.Name;
							if (key.StartsWith("_user_defined_"))
							{
								// 14 is the length of "_user_defined_", so "_user_defined_Dept"
								// yields key "Dept"; other child names are ignored.
								key = key.Substring(14);
								SetUserDefinedData(key, elem.InnerText);
							}
						}
					}
					// Only the text "true", in any case and with surrounding spaces allowed,
					// enables quick print; anything else, including a missing element, disables
					// it.
					_enableQuickPrint = XmlGetChildText(rootElement, "enable_quickprint").Trim().ToLower() == "true";
					res = true;
				}
			}
			return res;
		}
		
		/// <summary>
		/// Builds a new document from the current fields and overwrites the file. The root name
		/// matches what ReadConfig expects. It returns true whenever Save does not throw, and
		/// exceptions from writing propagate to the caller.
		/// </summary>
		public bool SaveConfig()
		{
			XmlDocument doc = new XmlDocument();
			string addinRootElement = _addinName.Replace(' ', '_').ToLower() + "_configuration";
			XmlElement rootElement = doc.CreateElement(addinRootElement);
			doc.AppendChild(rootElement);
			XmlAppendChild(rootElement, "printer", _printerName);
			switch (_twinTurboTray)
			{
				case LabelWriterTwinTurboTray.TwinTurboLeftTray:
					XmlAppendChild(rootElement, "tray", "left");
					break;
				case LabelWriterTwinTurboTray.TwinTurboRightTray:
					XmlAppendChild(rootElement, "tray", "right");
					break;
				case LabelWriterTwinTurboTray.TwinTurboContinuous:
					XmlAppendChild(rootElement, "tray", "continuous");
					break;
				default:
					XmlAppendChild(rootElement, "tray", "left");
					break;
			}
			XmlAppendChild(rootElement, "label", _labelFileName);
			XmlAppendChild(rootElement, "template_name", _templateName);			
			XmlElement elem = XmlAppendChild(rootElement, "label_object_list", string.Empty);
			for (int i = 0; i < _objectNameList.Count; ++i)
			{
				XmlAppendChild(elem, "object_name", _objectNameList.ObjectName(i));
			}
			// The selected format name is written only when one is set, so a later read leaves the
			// selection as it was.
			if (_dataFormat != null)
			{
				XmlAppendChild(rootElement, "data_format", _dataFormat.FormatName);
			}
			if (_dataFormatList != null)
			{
				elem = XmlAppendChild(rootElement, "data_format_list", string.Empty);
				for (int i = 0; i < _dataFormatList.Count; ++i)
				{					
					IDataFormat format = _dataFormatList.GetDataFormat(i);
					if (format.Format != null)
					{
						XmlElement formatElem = XmlAppendChild(elem, "data_format", string.Empty);
						formatElem.SetAttribute("name", format.FormatName);
						XmlElement formatItemsElement = XmlAppendChild(formatElem, "format", string.Empty);
						for (int n = 0; n < format.Format.Count; ++n)
						{
							IFormatElement formatItem = format.Format.GetFormatElement(n);
							XmlElement formatItemElem;
							// Line breaks are written with empty text. Literals get a '^' prefix,
							// so that an empty literal is stored as "^" rather than as empty text,
							// which ReadConfig would turn into a space.
							if (formatItem.ElementType == FormatElementType.LineBreakElement)
							{
								formatItemElem = XmlAppendChild(formatItemsElement, "format_item", string.Empty);
							}
							else if (formatItem.ElementType == FormatElementType.StringLiteralElement)
							{
								formatItemElem = XmlAppendChild(formatItemsElement, "format_item", "^" + formatItem.ElementData);
							}
							else
							{
								formatItemElem = XmlAppendChild(formatItemsElement, "format_item", formatItem.ElementData);
							}
							// The type attribute is set in a separate pass, and ReadConfig uses it
							// to decide how to interpret the item text.
							switch (formatItem.ElementType)
							{
								case FormatElementType.FieldNameElement:
									formatItemElem.SetAttribute("element_type", "field_name");
									break;
								case FormatElementType.StringLiteralElement:
									formatItemElem.SetAttribute("element_type", "string_literal");
									break;
								case FormatElementType.LineBreakElement:
									formatItemElem.SetAttribute("element_type", "line_break");
									break;
							}
						}
					}
				}
			}
			elem = XmlAppendChild(rootElement, "user_defined_data", string.Empty);
			foreach (KeyValuePair<string, string > pair in _userDefinedData)
			{
				// CreateElement throws XmlException if prefix plus key is not a valid XML name,
				// e.g. a key containing a space.
				XmlAppendChild(elem, "_user_defined_" + pair.Key, pair.Value);
			}
			if (_enableQuickPrint)
			{
				XmlAppendChild(rootElement, "enable_quickprint", "true");
			}
			else
			{
				XmlAppendChild(rootElement, "enable_quickprint", "false");
			}
			doc.Save(_configFileName);
			return true;
		}
		/// <summary>
		/// Always writes to config.label in the config folder, overwriting any earlier copy. It
		/// updates the file name and trimmed template name in memory but does not call SaveConfig.
		/// </summary>
		public void SaveLabelAsFile(Label label, string templateName)
		{
			if (label != null)
			{
				_labelFileName = Path.Combine(_configFolder, "config.label");
				_templateName = templateName.Trim();
				label.Save(_labelFileName);
			}
		}
		public string PrinterName
		{
			get { return _printerName; }
			set { _printerName = value; }
		}
		public LabelWriterTwinTurboTray TwinTurboTray
		{
			get { return _twinTurboTray; }
			set { _twinTurboTray = value; }
		}
		public string LabelFileName
		{
			get { return _labelFileName; }
			set { _labelFileName = value; }
		}
		/// <summary>
		/// Display name maps to the template name; non-empty values are trimmed, and null or empty
		/// values are stored as given.
		/// </summary>
		public string LabelFileDisplayName
		{
			get { return this._templateName; }
			set 
			{ 
				this._templateName = value;
				if (!string.IsNullOrEmpty(this._templateName))
				{
					this._templateName = this._templateName.Trim();
				}
			}
		}
		public ILabelObjectNameList ObjectNameList
		{
			get
			{
				return _objectNameList;
			}
		}
		public IDataFormat DataFormat
		{
			get { return _dataFormat; }
			set { _dataFormat = value; }
		}
		public IDataFormatList DataFormatList
		{
			get
			{
				return _dataFormatList;
			}
		}
		/// <summary>
		/// Duplicate check ignores case and the first spelling is kept: adding "Name" then "NAME"
		/// leaves only "Name".
		/// </summary>
		public void AddDataFormatFieldName(string FieldName)
		{
			int index = _availableFieldNameList.FindIndex(delegate(string name) { return (FieldName.ToUpper() == name.ToUpper()); });
			if (index < 0)
			{
				_availableFieldNameList.Add(FieldName);
			}
		}
		public IEnumerable<String> AvailabelFieldNames
		{		
			get 
			{
				return _availableFieldNameList;
			}
		}
		/// <summary>
		/// Inserts the key or overwrites its existing value.
		/// </summary>
		public void SetUserDefinedData(string key, string data)
		{
			if (_userDefinedData.ContainsKey(key))
			{
				_userDefinedData[key] = data;
			}
			else
			{
				_userDefinedData.Add(key, data);
			}
		}
		/// <summary>
		/// A missing key returns false and sets data to an empty string, never null.
		/// </summary>
		public bool GetUserDefinedData(string key, out string data)
		{
			if (_userDefinedData.ContainsKey(key))
			{
				data = _userDefinedData[key];
				return true;
			}
			data = string.Empty;
			return false;
		}
		public bool EnableQuickPrint
		{
			get { return _enableQuickPrint; }
			set { _enableQuickPrint = value; }
		}
		/// <summary>
		/// Load and Save are thin aliases for ReadConfig and SaveConfig.
		/// </summary>
		public bool Load()
		{
			return ReadConfig();
		}
		public bool Save()
		{
			return SaveConfig();
		}
		/// <summary>
		/// Returns the first direct child whose name matches exactly, case-sensitive, or null if
		/// none; deeper descendants are not searched.
		/// </summary>
		private XmlElement XmlGetChild(XmlNode parent, string elemName)
		{
			XmlElement result = null;
			XmlNodeList nodes = parent.ChildNodes;
			foreach (XmlElement elem in nodes)
			{
				if (elem.Name == elemName)
				{
					result = elem;
					break;
				}
			}
			return result;
		}
		/// <summary>
		/// Setting InnerText escapes markup characters in the value, and an empty value produces an
		/// empty element.
		/// </summary>
		private XmlElement XmlAppendChild(XmlNode parent, string elemName, string value)
		{
			XmlElement elem = parent.OwnerDocument.CreateElement(elemName);
			elem.InnerText = value;
			parent.AppendChild(elem);
			return elem;
		}

		/// <summary>
		/// A missing element gives String.Empty rather than null, so callers such as the tray and
		/// quick-print reads can call Trim directly.
		/// </summary>
		private string XmlGetChildText(XmlNode parent, string elemName)
		{
			XmlElement elem = XmlGetChild(parent, elemName);
			if (elem != null)
			{
				return elem.InnerText;
			}
			return String.Empty;
		}
	}
}
