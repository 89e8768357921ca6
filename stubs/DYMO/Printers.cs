// Stand-in for the DYMO label printers (a device): the installed printers are read from an XML
// printers file, printers.xml beside this assembly unless the environment variable
// DYMO_PRINTERS_FILE names another. Each printer has a name, driver, kind (LabelWriter with one
// roll, TwinLabelWriter with two, Tape), local and online flags and the papers it takes. The file
// also holds the printer settings (per printer and roll, the label last inserted, kept in
// PrinterSettings.xml under <ApplicationData>/DYMO/DLS) and the printer selection for a label.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using DYMO.DLS.Runtime;

namespace DYMO.DLS.Runtime
{
    public class PaperInfo
    {
        internal string Name { get; set; }
        internal List<string> Categories { get; set; }
    }

    public class DieCutPaperInfo : PaperInfo
    {
        public Size Size { get; internal set; }
    }

    public class ContinuousPaperInfo : PaperInfo
    {
        public double Width { get; internal set; }
    }

    public class PaperCollection<T> : IEnumerable<T> where T : PaperInfo
    {
        private readonly List<T> _papers;

        internal PaperCollection(IEnumerable<T> papers)
        {
            _papers = papers.ToList();
        }

        /// <summary>The paper of that name, or null when the printer does not take it.</summary>
        public T this[string name]
        {
            get { return _papers.FirstOrDefault(p => p.Name == name); }
        }

        public IEnumerator<T> GetEnumerator() { return _papers.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>One printer, or one roll of a two-roll printer.</summary>
    public class Printer : IDlsPrinter
    {
        internal Printer(PrinterFile.Definition definition, RollSelection roll)
        {
            Definition = definition;
            Roll = roll;
            DieCutPapers = new PaperCollection<DieCutPaperInfo>(definition.Papers.OfType<DieCutPaperInfo>());
            ContinuousPapers = new PaperCollection<ContinuousPaperInfo>(definition.Papers.OfType<ContinuousPaperInfo>());
        }

        internal PrinterFile.Definition Definition { get; private set; }

        public string Name { get { return Definition.Name; } }
        public bool IsConnected { get { return Definition.IsOnline; } }
        public PaperCollection<DieCutPaperInfo> DieCutPapers { get; private set; }
        public PaperCollection<ContinuousPaperInfo> ContinuousPapers { get; private set; }

        public RollSelection Roll { get; private set; }
        public string InsertedLabelInfoId { get; set; }
        public bool IsCurrent { get; set; }
        public bool UseAutoRoll { get; set; }

        /// <summary>A printer takes a label when it takes the label's paper.</summary>
        public bool IsLabelTypeSupported(LabelInfo labelInfo)
        {
            return labelInfo != null && Definition.Papers.Any(p => p.Name == labelInfo.PaperName);
        }
    }

    public class LabelWriterPrinter : Printer
    {
        internal LabelWriterPrinter(PrinterFile.Definition definition, RollSelection roll)
            : base(definition, roll)
        {
        }

        public bool IsRollSwitchingSupported { get { return Definition.Kind == "TwinLabelWriter"; } }
    }

    /// <summary>Reads the printers file afresh on every call.</summary>
    internal static class PrinterFile
    {
        internal class Definition
        {
            public string Name;
            public string DriverName;
            public string Kind;
            public bool IsLocal;
            public bool IsOnline;
            public List<PaperInfo> Papers = new List<PaperInfo>();
        }

        public static string FileName
        {
            get
            {
                string fileName = Environment.GetEnvironmentVariable("DYMO_PRINTERS_FILE");
                if (string.IsNullOrEmpty(fileName))
                {
                    // CodeBase rather than Location: a host that shadow-copies assemblies leaves the file behind.
                    fileName = Path.Combine(Path.GetDirectoryName(new Uri(typeof(PrinterFile).Assembly.CodeBase).LocalPath), "printers.xml");
                }
                return fileName;
            }
        }

        public static List<Definition> Load()
        {
            List<Definition> result = new List<Definition>();
            // When the printers file is missing, this stub returns no printers at all; the DYMO
            // runtime instead lists the DYMO printers that are installed in Windows.
            if (!File.Exists(FileName))
            {
                return result;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(FileName);
            Dictionary<string, PaperInfo> papers = new Dictionary<string, PaperInfo>();
            foreach (XmlElement elem in doc.DocumentElement.GetElementsByTagName("Paper"))
            {
                PaperInfo paper;
                if (elem.GetAttribute("Kind") == "Continuous")
                {
                    paper = new ContinuousPaperInfo { Width = Inches(elem, "Width") };
                }
                else
                {
                    paper = new DieCutPaperInfo { Size = new Size(Inches(elem, "Width"), Inches(elem, "Height")) };
                }
                paper.Name = elem.GetAttribute("Name");
                paper.Categories = elem.GetAttribute("Categories").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                papers[paper.Name] = paper;
            }
            foreach (XmlElement elem in doc.DocumentElement.GetElementsByTagName("Printer"))
            {
                Definition definition = new Definition
                {
                    Name = elem.GetAttribute("Name"),
                    DriverName = elem.GetAttribute("Driver"),
                    Kind = elem.GetAttribute("Kind"),
                    IsLocal = elem.GetAttribute("Local") == "true",
                    IsOnline = elem.GetAttribute("Online") == "true",
                };
                foreach (string name in elem.GetAttribute("Papers").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (papers.ContainsKey(name))
                    {
                        definition.Papers.Add(papers[name]);
                    }
                }
                result.Add(definition);
            }
            return result;
        }

        /// <summary>One runtime printer per printer, or per roll when perRoll and it has two rolls.</summary>
        public static List<Printer> CreatePrinters(bool perRoll)
        {
            List<Printer> printers = new List<Printer>();
            foreach (Definition definition in Load())
            {
                if (definition.Kind == "Tape")
                {
                    printers.Add(new Printer(definition, RollSelection.Left));
                }
                else if (definition.Kind == "TwinLabelWriter" && perRoll)
                {
                    printers.Add(new LabelWriterPrinter(definition, RollSelection.Left));
                    printers.Add(new LabelWriterPrinter(definition, RollSelection.Right));
                }
                else
                {
                    printers.Add(new LabelWriterPrinter(definition, RollSelection.Left));
                }
            }
            return printers;
        }

        private static double Inches(XmlElement elem, string name)
        {
            return double.Parse(elem.GetAttribute(name), CultureInfo.InvariantCulture) * 96;
        }
    }
}

namespace DYMO.DLS
{
    public enum RollSelection
    {
        Left,
        Right,
        AutoSwitchWholeJob,
    }

    public interface IDlsPrinter
    {
        string Name { get; }
        RollSelection Roll { get; }
        bool UseAutoRoll { get; set; }
        bool IsCurrent { get; set; }
        string InsertedLabelInfoId { get; set; }
        bool IsLabelTypeSupported(LabelInfo labelInfo);
    }

    /// <summary>The installed printers, one entry per printer and roll.</summary>
    public class Printers : IEnumerable<Printer>
    {
        private readonly List<Printer> _printers = PrinterFile.CreatePrinters(true);

        public Printer CurrentPrinter
        {
            get { return _printers.FirstOrDefault(p => p.IsCurrent); }
            set
            {
                foreach (Printer p in _printers)
                {
                    p.IsCurrent = p == value;
                }
            }
        }

        public bool IsLabelTypeSupported(LabelInfo labelInfo)
        {
            return _printers.Any(p => p.IsLabelTypeSupported(labelInfo));
        }

        public IEnumerator<Printer> GetEnumerator() { return _printers.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The printer a preview draws for, with the papers it takes.</summary>
    public class DlsPrinter
    {
        internal DlsPrinter(Printer printer)
        {
            Printer = printer;
        }

        public Printer Printer { get; private set; }
    }

    public class PrinterSettingInfo
    {
        public string PrinterName { get; internal set; }
        public RollSelection Roll { get; internal set; }
        public string InsertedLabelInfoId { get; internal set; }
    }

    /// <summary>Per printer and roll, the id of the label last inserted, kept in an XML file.</summary>
    public class PrinterSettings
    {
        private readonly List<PrinterSettingInfo> _infos = new List<PrinterSettingInfo>();

        public static string SettingsFileName
        {
            get { return Path.Combine(App.DataFolder, "PrinterSettings.xml"); }
        }

        public PrinterSettings()
        {
            if (File.Exists(SettingsFileName))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(SettingsFileName);
                foreach (XmlElement elem in doc.DocumentElement.GetElementsByTagName("Printer"))
                {
                    _infos.Add(new PrinterSettingInfo
                    {
                        PrinterName = elem.GetAttribute("Name"),
                        Roll = (RollSelection)Enum.Parse(typeof(RollSelection), elem.GetAttribute("Roll")),
                        InsertedLabelInfoId = elem.GetAttribute("InsertedLabel"),
                    });
                }
            }
        }

        public PrinterSettings(IEnumerable<IDlsPrinter> printers)
        {
            foreach (IDlsPrinter p in printers)
            {
                _infos.Add(new PrinterSettingInfo { PrinterName = p.Name, Roll = p.Roll, InsertedLabelInfoId = p.InsertedLabelInfoId });
            }
        }

        public IEnumerable<PrinterSettingInfo> Infos { get { return _infos; } }

        public void Save()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("PrinterSettings");
            doc.AppendChild(root);
            foreach (PrinterSettingInfo info in _infos)
            {
                XmlElement elem = doc.CreateElement("Printer");
                elem.SetAttribute("Name", info.PrinterName);
                elem.SetAttribute("Roll", info.Roll.ToString());
                elem.SetAttribute("InsertedLabel", info.InsertedLabelInfoId ?? string.Empty);
                root.AppendChild(elem);
            }
            Directory.CreateDirectory(App.DataFolder);
            doc.Save(SettingsFileName);
        }
    }

    /// <summary>Chooses the printer entry for a label.</summary>
    public class PrinterSelection
    {
        private readonly List<IDlsPrinter> _printers;
        private readonly IDlsPrinter _currentPrinter;
        private readonly LabelInfo _labelInfo;

        public PrinterSelection(IEnumerable<IDlsPrinter> printers, IDlsPrinter currentPrinter, LabelInfo labelInfo)
        {
            _printers = printers.ToList();
            _currentPrinter = currentPrinter;
            _labelInfo = labelInfo;
        }

        /// <summary>
        /// Among the entries that take the label: the current one, else the one whose inserted label
        /// is this label, else the first. With none, the callback is not called.
        /// </summary>
        public void ChangePrinter(bool silent, Action<IDlsPrinter> changePrinter)
        {
            List<IDlsPrinter> supporting = _printers.Where(p => p.IsLabelTypeSupported(_labelInfo)).ToList();
            IDlsPrinter best = supporting.FirstOrDefault(p => p == _currentPrinter)
                ?? supporting.FirstOrDefault(p => p.InsertedLabelInfoId == _labelInfo.Id)
                ?? supporting.FirstOrDefault();
            if (best != null)
            {
                changePrinter(best);
            }
        }
    }
}
