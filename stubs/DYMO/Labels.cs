// Stand-in for the label engine of the DYMO label software (DYMO.DLS.Runtime): a label file is XML
// holding the paper (die-cut or continuous), its orientation and categories, and the named objects
// (address, text, barcode, image) with their kind, variable flag, text and bounds in 1/96 inch.
// Load and Save round-trip that file; the layout is computed from the stored bounds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using DYMO.Common;

namespace DYMO.DLS.Runtime
{
    public class LabelInfo
    {
        internal LabelInfo(string paperName, IEnumerable<string> categories)
        {
            PaperName = paperName;
            Categories = new List<string>(categories);
        }

        /// <summary>A label type is known by its paper, so the id is the paper name.</summary>
        public string Id { get { return PaperName; } }
        public string PaperName { get; private set; }
        public List<string> Categories { get; private set; }
    }

    public abstract class LabelObject
    {
        public string Name { get; internal set; }
        public string Text { get; internal set; }
        public bool IsVariable { get; internal set; }
        public Rect Bounds { get; internal set; }

        internal abstract string Kind { get; }

        internal static LabelObject Create(string kind)
        {
            switch (kind)
            {
                case "Address": return new AddressObject();
                case "Text": return new TextObject();
                case "Barcode": return new BarcodeObject();
                case "Image": return new ImageObject();
            }
            throw new FormatException("Unknown label object kind: " + kind);
        }
    }

    public class TextObject : LabelObject
    {
        internal override string Kind { get { return "Text"; } }
    }

    public class AddressObject : TextObject
    {
        internal override string Kind { get { return "Address"; } }
    }

    public class BarcodeObject : LabelObject
    {
        internal override string Kind { get { return "Barcode"; } }
    }

    public class ImageObject : LabelObject
    {
        internal override string Kind { get { return "Image"; } }
    }

    public abstract class Label
    {
        private readonly List<LabelObject> _objects = new List<LabelObject>();

        public LabelInfo Info { get; private set; }
        public LabelInfo LabelInfo { get { return Info; } }
        public PaperOrientation PaperOrientation { get; private set; }
        public IList<LabelObject> LabelObjects { get { return _objects; } }

        internal abstract string Kind { get; }

        public static Label Load(string fileName)
        {
            using (FileStream fs = File.OpenRead(fileName))
            {
                return Load(fs);
            }
        }

        public static Label Load(Stream stream)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(stream);
            XmlElement root = doc.DocumentElement;
            if (root == null || root.Name != "Label")
            {
                throw new FormatException("Not a label file");
            }
            Label label;
            switch (root.GetAttribute("Kind"))
            {
                case "DieCut": label = new DieCutLabel(); break;
                case "Continuous": label = new ContinuousLabel(); break;
                default: throw new FormatException("Unknown label kind: " + root.GetAttribute("Kind"));
            }
            label.Info = new LabelInfo(root.GetAttribute("Paper"),
                root.GetAttribute("Categories").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            label.PaperOrientation = root.GetAttribute("Orientation") == "Portrait" ? PaperOrientation.Portrait : PaperOrientation.Landscape;
            foreach (XmlElement elem in root.GetElementsByTagName("Object"))
            {
                LabelObject obj = LabelObject.Create(elem.GetAttribute("Kind"));
                obj.Name = elem.GetAttribute("Name");
                obj.IsVariable = elem.GetAttribute("Variable") == "true";
                obj.Text = elem.InnerText;
                obj.Bounds = new Rect(Number(elem, "X"), Number(elem, "Y"), Number(elem, "Width"), Number(elem, "Height"));
                label._objects.Add(obj);
            }
            return label;
        }

        public void Save(string fileName)
        {
            using (FileStream fs = File.Create(fileName))
            {
                Save(fs);
            }
        }

        internal void Save(Stream stream)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Label");
            doc.AppendChild(root);
            root.SetAttribute("Kind", Kind);
            root.SetAttribute("Paper", Info.PaperName);
            root.SetAttribute("Orientation", PaperOrientation.ToString());
            root.SetAttribute("Categories", string.Join(";", Info.Categories));
            foreach (LabelObject obj in _objects)
            {
                XmlElement elem = doc.CreateElement("Object");
                elem.SetAttribute("Name", obj.Name);
                elem.SetAttribute("Kind", obj.Kind);
                elem.SetAttribute("Variable", obj.IsVariable ? "true" : "false");
                elem.SetAttribute("X", obj.Bounds.X.ToString(CultureInfo.InvariantCulture));
                elem.SetAttribute("Y", obj.Bounds.Y.ToString(CultureInfo.InvariantCulture));
                elem.SetAttribute("Width", obj.Bounds.Width.ToString(CultureInfo.InvariantCulture));
                elem.SetAttribute("Height", obj.Bounds.Height.ToString(CultureInfo.InvariantCulture));
                elem.InnerText = obj.Text ?? string.Empty;
                root.AppendChild(elem);
            }
            doc.Save(stream);
        }

        internal Label Clone()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                Save(ms);
                ms.Position = 0;
                return Load(ms);
            }
        }

        private static double Number(XmlElement elem, string name)
        {
            string value = elem.GetAttribute(name);
            return string.IsNullOrEmpty(value) ? 0 : double.Parse(value, CultureInfo.InvariantCulture);
        }
    }

    public class DieCutLabel : Label
    {
        internal override string Kind { get { return "DieCut"; } }

        public class ObjectInfo
        {
            internal ObjectInfo(LabelObject labelObject)
            {
                LabelObject = labelObject;
            }

            public LabelObject LabelObject { get; private set; }
            public Rect Bounds { get { return LabelObject.Bounds; } }
        }

        public IEnumerable<ObjectInfo> ObjectInfos
        {
            get { return LabelObjects.Select(o => new ObjectInfo(o)); }
        }
    }

    public class LabelRenderParams
    {
    }

    public class ContinuousLabel : Label
    {
        /// <summary>Blank margin before the first object on the tape, in 1/96 inch.</summary>
        private const double LeaderMargin = 12;

        internal override string Kind { get { return "Continuous"; } }

        public class RenderParams : LabelRenderParams
        {
            internal RenderParams(double tapeWidth)
            {
                TapeWidth = tapeWidth;
            }

            internal double TapeWidth { get; private set; }
        }

        public Vector GetDrawObjectsOffset(RenderParams renderParams)
        {
            return new Vector(LeaderMargin, 0);
        }

        /// <summary>
        /// Objects run one after another along the tape; each container spans the tape's width.
        /// </summary>
        public IEnumerable<LayoutInfo> Layout(RenderParams renderParams)
        {
            double x = 0;
            foreach (LabelObject obj in LabelObjects)
            {
                Rect container = new Rect(x, 0, obj.Bounds.Width, renderParams.TapeWidth);
                Rect objectBounds = new Rect(x, Math.Max(0, (renderParams.TapeWidth - obj.Bounds.Height) / 2), obj.Bounds.Width, Math.Min(obj.Bounds.Height, renderParams.TapeWidth));
                yield return new LayoutInfo(obj, objectBounds, container);
                x += obj.Bounds.Width;
            }
        }
    }

    public class LayoutInfo
    {
        public LayoutInfo(LabelObject labelObject, Rect objectBounds, Rect containerBounds)
        {
            LabelObject = labelObject;
            ObjectBounds = objectBounds;
            ContainerBounds = containerBounds;
        }

        public LabelObject LabelObject { get; private set; }
        public Rect ObjectBounds { get; private set; }
        public Rect ContainerBounds { get; private set; }
    }

    public static class LabelTemplateUtils
    {
        /// <summary>The objects that pasted text goes to: the address objects, else the variable text objects.</summary>
        public static IEnumerable<LabelObject> GetPasteTargets(Label label)
        {
            List<LabelObject> targets = label.LabelObjects.Where(o => o is AddressObject).ToList();
            if (targets.Count == 0)
            {
                targets = label.LabelObjects.Where(o => o is TextObject && o.IsVariable).ToList();
            }
            return targets;
        }

        public static LabelRenderParams GetLabelTemplateRenderParams(Label label, DlsPrinter printer, System.Windows.Media.DrawingContext drawingContext, FlowDirection flowDirection)
        {
            ContinuousLabel continuous = label as ContinuousLabel;
            if (continuous != null)
            {
                ContinuousPaperInfo paper = printer.Printer.ContinuousPapers[continuous.Info.PaperName];
                return paper == null ? null : new ContinuousLabel.RenderParams(paper.Width);
            }
            return printer.Printer.DieCutPapers[label.Info.PaperName] == null ? null : new LabelRenderParams();
        }
    }
}
