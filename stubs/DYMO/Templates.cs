// Stand-in for the label software's application files (DYMO.DLS): the recent templates, saved
// labels and template list are small XML files under <ApplicationData>/DYMO/DLS; the built-in
// templates and their list are resources of this assembly. The file also holds the label types and
// categories the printers take, a file watcher, the first run that creates the empty lists and
// the upgrade of older settings (none here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using DYMO.DLS.Runtime;

namespace DYMO.DLS
{
    public class ResourceInfo
    {
        internal ResourceInfo(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }

    public static class App
    {
        internal const string BuiltInTemplatesList = "LabelTemplates/LabelTemplates.xml";

        internal static string DataFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DYMO", "DLS"); }
        }

        public static string RecentTemplatesXmlPath { get { return Path.Combine(DataFolder, "RecentTemplates.xml"); } }
        public static string RecentTemplatesFolder { get { return Path.Combine(DataFolder, "RecentTemplates"); } }
        public static string LabelTemplatesXmlPath { get { return Path.Combine(DataFolder, "LabelTemplates.xml"); } }
        public static string SavedLabelsMruFileName { get { return Path.Combine(DataFolder, "SavedLabels.xml"); } }

        /// <summary>A built-in resource by its name, such as "LabelTemplates/Address.label".</summary>
        public static ResourceInfo GetResourceStream(string name)
        {
            Stream stream = typeof(App).Assembly.GetManifestResourceStream(name);
            if (stream == null)
            {
                throw new IOException("Resource not found: " + name);
            }
            return new ResourceInfo(stream);
        }
    }

    public class TemplateInfo
    {
        private Label _label;

        public string FileName { get; internal set; }
        public string TemplateName { get; internal set; }
        public MarketRegion MarketRegion { get; internal set; }
        internal bool IsBuiltIn { get; set; }

        /// <summary>The template's label, read from its file, or from the resources when built in.</summary>
        public Label LabelTemplate
        {
            get
            {
                if (_label == null)
                {
                    _label = IsBuiltIn ? Label.Load(App.GetResourceStream(FileName).Stream) : Label.Load(FileName);
                }
                return _label;
            }
        }

        internal static TemplateInfo Read(XmlElement elem, bool isBuiltIn)
        {
            string region = elem.GetAttribute("MarketRegion");
            return new TemplateInfo
            {
                FileName = elem.GetAttribute("FileName"),
                TemplateName = elem.GetAttribute("TemplateName"),
                MarketRegion = string.IsNullOrEmpty(region) ? MarketRegion.Worldwide : (MarketRegion)Enum.Parse(typeof(MarketRegion), region),
                IsBuiltIn = isBuiltIn,
            };
        }

        internal XmlElement Write(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("Template");
            elem.SetAttribute("FileName", FileName);
            elem.SetAttribute("TemplateName", TemplateName);
            elem.SetAttribute("MarketRegion", MarketRegion.ToString());
            return elem;
        }
    }

    /// <summary>The list of label templates: Template elements naming the built-in labels.</summary>
    public class LabelTemplates : IEnumerable<TemplateInfo>
    {
        private readonly List<TemplateInfo> _templates = new List<TemplateInfo>();

        public void Load(Stream stream)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(stream);
            _templates.Clear();
            foreach (XmlElement elem in doc.DocumentElement.GetElementsByTagName("Template"))
            {
                _templates.Add(TemplateInfo.Read(elem, true));
            }
        }

        public void Remove(TemplateInfo info) { _templates.Remove(info); }

        public IEnumerator<TemplateInfo> GetEnumerator() { return _templates.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The recently printed labels, newest first, each a label file of its own.</summary>
    public class RecentTemplates : IEnumerable<TemplateInfo>
    {
        private List<TemplateInfo> _templates = new List<TemplateInfo>();

        public void Load(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            _templates = new List<TemplateInfo>();
            foreach (XmlElement elem in doc.DocumentElement.GetElementsByTagName("Template"))
            {
                _templates.Add(TemplateInfo.Read(elem, false));
            }
        }

        public void Save(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("RecentTemplates");
            doc.AppendChild(root);
            foreach (TemplateInfo info in _templates)
            {
                root.AppendChild(info.Write(doc));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            doc.Save(fileName);
        }

        /// <summary>Saves the label at the path and puts it first; a path already listed moves up.</summary>
        public void Add(Label label, string fileName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            label.Save(fileName);
            _templates.RemoveAll(t => string.Equals(t.FileName, fileName, StringComparison.OrdinalIgnoreCase));
            _templates.Insert(0, new TemplateInfo
            {
                FileName = fileName,
                TemplateName = Path.GetFileNameWithoutExtension(fileName),
                MarketRegion = L10n.MarketRegion,
            });
        }

        /// <summary>Drops the entries whose file is gone or unreadable, or that no printer takes.</summary>
        public void RemoveBrokenAndUnsupported(Printers printers)
        {
            _templates.RemoveAll(t =>
            {
                try
                {
                    return !File.Exists(t.FileName) || !printers.IsLabelTypeSupported(t.LabelTemplate.Info);
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("Recent template {0} dropped: {1}", t.FileName, ex.Message);
                    return true;
                }
            });
        }

        public IEnumerator<TemplateInfo> GetEnumerator() { return _templates.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SavedLabelInfo
    {
        public string FileName { get; internal set; }

        /// <summary>The saved label, or null when its file is gone.</summary>
        public Label Label
        {
            get { return File.Exists(FileName) ? Label.Load(FileName) : null; }
        }
    }

    /// <summary>The labels the user saved, listed in an XML file of Label elements.</summary>
    public class SavedLabels : IEnumerable<SavedLabelInfo>
    {
        private readonly List<SavedLabelInfo> _labels = new List<SavedLabelInfo>();

        public void Load(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            _labels.Clear();
            foreach (XmlElement elem in doc.DocumentElement.GetElementsByTagName("Label"))
            {
                _labels.Add(new SavedLabelInfo { FileName = elem.GetAttribute("FileName") });
            }
        }

        public void Remove(SavedLabelInfo info) { _labels.Remove(info); }

        public IEnumerator<SavedLabelInfo> GetEnumerator() { return _labels.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class LabelCategoryInfo
    {
        public string CategoryId { get; internal set; }
        public string Name { get; internal set; }
    }

    public class LabelType
    {
        public LabelInfo LabelInfo { get; internal set; }
    }

    /// <summary>The label types (papers) the given printers take, and their categories.</summary>
    public class LabelTypes
    {
        public LabelTypes(Printers printers)
        {
            Types = printers
                .SelectMany(p => p.DieCutPapers.Cast<PaperInfo>().Concat(p.ContinuousPapers))
                .GroupBy(paper => paper.Name)
                .Select(g => new LabelType { LabelInfo = new LabelInfo(g.Key, g.First().Categories) })
                .ToList();
            Categories = Types.SelectMany(t => t.LabelInfo.Categories).Distinct()
                .Select(c => new LabelCategoryInfo { CategoryId = c, Name = c })
                .ToList();
        }

        public IEnumerable<LabelType> Types { get; private set; }
        public IEnumerable<LabelCategoryInfo> Categories { get; private set; }
    }

    /// <summary>Calls back when the watched file is created, changed or replaced.</summary>
    public class FileWatcher
    {
        private readonly FileSystemWatcher _watcher;
        private readonly Action _onChanged;

        public FileWatcher(string fileName, Action onChanged)
        {
            _onChanged = onChanged;
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            _watcher = new FileSystemWatcher(Path.GetDirectoryName(fileName), Path.GetFileName(fileName));
            _watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size;
            _watcher.Changed += OnEvent;
            _watcher.Created += OnEvent;
            _watcher.Renamed += OnEvent;
            Start();
        }

        public void Start() { _watcher.EnableRaisingEvents = true; }
        public void Stop() { _watcher.EnableRaisingEvents = false; }

        private void OnEvent(object sender, FileSystemEventArgs e)
        {
            try
            {
                _onChanged();
            }
            catch (Exception ex)
            {
                Trace.TraceError("FileWatcher callback for {0}: {1}", e.FullPath, ex.Message);
            }
        }
    }
}

namespace DYMO.DLS.Firstrun
{
    public static class DLSFirstrun
    {
        /// <summary>Creates the empty recent-template and saved-label lists that are missing.</summary>
        public static void InitMRUFiles(bool overwrite)
        {
            Directory.CreateDirectory(App.RecentTemplatesFolder);
            if (overwrite || !File.Exists(App.RecentTemplatesXmlPath))
            {
                File.WriteAllText(App.RecentTemplatesXmlPath, "<RecentTemplates />");
            }
            if (overwrite || !File.Exists(App.SavedLabelsMruFileName))
            {
                File.WriteAllText(App.SavedLabelsMruFileName, "<SavedLabels />");
            }
        }
    }
}

namespace DYMO.DLS.Common
{
    /// <summary>Moves settings of an older label software version; there is none here.</summary>
    public static class Dls8UpgradeManager
    {
        public static void Upgrade()
        {
            Trace.TraceInformation("No earlier label software settings to upgrade");
        }
    }
}
