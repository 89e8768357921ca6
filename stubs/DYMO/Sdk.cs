// Stand-in for the DYMO label SDK (DYMO.DLS.SDK) over the label engine and printer stand-ins.
// Printing binds each data source to its object: label i takes item i of every source, the whole
// run repeats for each copy, and the job is written as a text file into the folder that the environment
// variable DYMO_PRINT_FOLDER names (default: DYMO/PrintJobs under the local application data).
// An offline printer, or one that does not take the label's paper, fails the job.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DYMO.DLS;
using DYMO.DLS.Runtime;

namespace DYMO.DLS.SDK
{
    public enum DLSPrinterType
    {
        DLSPrinterLabelWriter,
        DLSPrinterTape,
    }

    public enum DLSPrinterTray
    {
        eAutoSelect = 0,
        Continuous = 0,
        eTwinTurboLeft = 1,
        LeftTray = 1,
        eTwinTurboRight = 2,
        RightTray = 2,
    }

    public enum DLSLabelObjectType
    {
        eText = 0,
        DLSLabelObjectTypeText = 0,
        DLSLabelObjectTypeBarcode = 1,
        DLSLabelObjectTypeImage = 2,
        DLSLabelObjectTypeStockImage = 3,
    }

    public interface IDLSPrinter
    {
        string Name { get; }
        string DriverName { get; }
        bool IsLocal { get; }
        bool IsOnline { get; }
        DLSPrinterType Type { get; }
    }

    internal class DLSPrinter : IDLSPrinter
    {
        internal DLSPrinter(Printer printer)
        {
            Printer = printer;
        }

        internal Printer Printer { get; private set; }
        public string Name { get { return Printer.Name; } }
        public string DriverName { get { return Printer.Definition.DriverName; } }
        public bool IsLocal { get { return Printer.Definition.IsLocal; } }
        public bool IsOnline { get { return Printer.IsConnected; } }
        public DLSPrinterType Type { get { return Printer is LabelWriterPrinter ? DLSPrinterType.DLSPrinterLabelWriter : DLSPrinterType.DLSPrinterTape; } }
    }

    public class DLSPrinterList
    {
        private List<DLSPrinter> _printers;

        public DLSPrinterList()
        {
            Refresh();
        }

        /// <summary>One runtime printer per installed printer.</summary>
        public static IEnumerable<Printer> Printers
        {
            get { return PrinterFile.CreatePrinters(false); }
        }

        public int Count { get { return _printers.Count; } }

        public IDLSPrinter Printer(int index)
        {
            return index >= 0 && index < _printers.Count ? _printers[index] : null;
        }

        public IDLSPrinter PrinterByName(string name)
        {
            return _printers.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public void Refresh()
        {
            _printers = Printers.Select(p => new DLSPrinter(p)).ToList();
        }
    }

    public interface IDLSTextDataList
    {
        int Count { get; }
        string GetTextData(int index);
        void SetTextData(int index, string text);
        void AddTextData(string text);
        void Clear();
    }

    public class DLSTextDataList : IDLSTextDataList
    {
        private readonly List<string> _records = new List<string>();

        public int Count { get { return _records.Count; } }
        public IEnumerable<string> Records { get { return _records.ToList(); } }

        /// <summary>An index out of range reads as an empty string.</summary>
        public string GetTextData(int index)
        {
            return index >= 0 && index < _records.Count ? _records[index] : string.Empty;
        }

        public void SetTextData(int index, string text)
        {
            if (index >= 0 && index < _records.Count)
            {
                _records[index] = text;
            }
        }

        public void AddTextData(string text) { _records.Add(text); }
        public void Clear() { _records.Clear(); }
    }

    public interface IDLSLabelObject
    {
        string Name { get; }
        DLSLabelObjectType Type { get; }
        bool IsVariable { get; }
        string TextData { get; set; }
    }

    public interface IDLSLabelObjectList
    {
        int Count { get; }
        IDLSLabelObject LabelObject(int index);
        IDLSLabelObject LabelObjectByName(string name);
    }

    public interface IDLSLabel
    {
        IDLSLabelObjectList LabelObjectList { get; }
        string LabelID { get; }
        bool IsSupportedByPrinter(IDLSPrinter printer);
        void ClearDataSources();
        void AddTextDataSource(IDLSLabelObject labelObject, IDLSTextDataList dataList);
        bool PrintOnTray(string jobTitle, IDLSPrinter printer, DLSPrinterTray tray, int copies, bool isRightToLeft);
    }

    internal class DLSLabelObject : IDLSLabelObject
    {
        internal DLSLabelObject(LabelObject labelObject)
        {
            Object = labelObject;
        }

        internal LabelObject Object { get; private set; }
        public string Name { get { return Object.Name; } }
        public bool IsVariable { get { return Object.IsVariable; } }
        public string TextData { get { return Object.Text; } set { Object.Text = value; } }

        public DLSLabelObjectType Type
        {
            get
            {
                if (Object is TextObject) return DLSLabelObjectType.eText;
                if (Object is BarcodeObject) return DLSLabelObjectType.DLSLabelObjectTypeBarcode;
                return DLSLabelObjectType.DLSLabelObjectTypeImage;
            }
        }
    }

    internal class DLSLabel : IDLSLabel, IDLSLabelObjectList
    {
        private readonly Label _label;
        private readonly List<DLSLabelObject> _objects;
        private readonly List<KeyValuePair<DLSLabelObject, IDLSTextDataList>> _sources = new List<KeyValuePair<DLSLabelObject, IDLSTextDataList>>();

        internal DLSLabel(Label label)
        {
            _label = label;
            _objects = label.LabelObjects.Select(o => new DLSLabelObject(o)).ToList();
        }

        public IDLSLabelObjectList LabelObjectList { get { return this; } }
        public string LabelID { get { return _label.Info.Id; } }
        public int Count { get { return _objects.Count; } }

        public IDLSLabelObject LabelObject(int index)
        {
            return index >= 0 && index < _objects.Count ? _objects[index] : null;
        }

        public IDLSLabelObject LabelObjectByName(string name)
        {
            return _objects.FirstOrDefault(o => o.Name == name);
        }

        public bool IsSupportedByPrinter(IDLSPrinter printer)
        {
            DLSPrinter p = printer as DLSPrinter;
            return p != null && p.Printer.IsLabelTypeSupported(_label.Info);
        }

        public void ClearDataSources() { _sources.Clear(); }

        public void AddTextDataSource(IDLSLabelObject labelObject, IDLSTextDataList dataList)
        {
            _sources.Add(new KeyValuePair<DLSLabelObject, IDLSTextDataList>((DLSLabelObject)labelObject, dataList));
        }

        public bool PrintOnTray(string jobTitle, IDLSPrinter printer, DLSPrinterTray tray, int copies, bool isRightToLeft)
        {
            // In this stub nothing is sent to a printer: the job is only written to a text file
            // under JobFolder, while the DYMO SDK prints the labels on the printer.
            if (printer == null || !printer.IsOnline || !IsSupportedByPrinter(printer) || copies < 1)
            {
                return false;
            }
            int labelCount = _sources.Count == 0 ? 1 : _sources.Max(s => s.Value.Count);
            StringBuilder job = new StringBuilder();
            job.AppendLine("Title: " + jobTitle);
            job.AppendLine("Printer: " + printer.Name);
            job.AppendLine("Tray: " + (tray == DLSPrinterTray.LeftTray ? "Left" : tray == DLSPrinterTray.RightTray ? "Right" : "Auto"));
            job.AppendLine("Copies: " + copies);
            job.AppendLine("Paper: " + _label.Info.PaperName);
            for (int copy = 1; copy <= copies; copy++)
            {
                for (int i = 0; i < labelCount; i++)
                {
                    job.AppendLine(string.Format("Copy {0}, label {1}", copy, i + 1));
                    foreach (DLSLabelObject obj in _objects)
                    {
                        string text = obj.TextData ?? string.Empty;
                        foreach (KeyValuePair<DLSLabelObject, IDLSTextDataList> source in _sources.Where(s => s.Key == obj))
                        {
                            text = source.Value.GetTextData(i);
                        }
                        job.AppendLine("  " + obj.Name + ":");
                        foreach (string line in DYMO.Common.Tools.SeparateStringToLines(text))
                        {
                            job.AppendLine("    " + line);
                        }
                    }
                }
            }
            Directory.CreateDirectory(JobFolder);
            string fileName = Path.Combine(JobFolder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".txt");
            File.WriteAllText(fileName, job.ToString());
            return true;
        }

        internal static string JobFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("DYMO_PRINT_FOLDER");
                return string.IsNullOrEmpty(folder)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DYMO", "PrintJobs")
                    : folder;
            }
        }
    }

    public static class DLSSDKClassFactory
    {
        public static IDLSLabel LoadDLSSDKLabel(string fileName)
        {
            return new DLSLabel(Label.Load(fileName));
        }

        /// <summary>The SDK label works on its own copy, so its data never reaches the given label.</summary>
        public static IDLSLabel LoadDLSSDKLabel(Label label)
        {
            return new DLSLabel(label.Clone());
        }
    }

    /// <summary>The built-in label templates as SDK labels.</summary>
    public class DLSLabelList
    {
        private readonly List<IDLSLabel> _labels;

        public DLSLabelList()
        {
            _labels = LabelTemplates.Select(t => (IDLSLabel)new DLSLabel(t.LabelTemplate)).ToList();
        }

        public static IEnumerable<TemplateInfo> LabelTemplates
        {
            get
            {
                DYMO.DLS.LabelTemplates templates = new DYMO.DLS.LabelTemplates();
                templates.Load(App.GetResourceStream(App.BuiltInTemplatesList).Stream);
                return templates;
            }
        }

        public int Count { get { return _labels.Count; } }

        public IDLSLabel Label(int index)
        {
            return index >= 0 && index < _labels.Count ? _labels[index] : null;
        }
    }
}
