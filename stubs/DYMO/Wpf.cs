// Stand-ins for the WPF controls of the label software that the dialogs host: the label preview
// list box, the data format editor and the label template element. They derive from WPF types and
// keep the state their members are given; they are compiled here, not run (Mono has no WPF).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DYMO.DLS.Runtime;

namespace DYMO.DLS
{
    /// <summary>Lists labels (template infos or saved labels) and hands out the selected one.</summary>
    public class LabelPreviewListbox : ListBox
    {
        private IEnumerable _labels;
        private LabelCategoryInfo _filterByCategory;

        public LabelPreviewListbox()
        {
            MouseDoubleClick += (sender, e) =>
            {
                if (SelectedItem != null && ListBoxItemMouseDoubleClick != null)
                {
                    ListBoxItemMouseDoubleClick(this, e);
                }
            };
        }

        public event MouseButtonEventHandler ListBoxItemMouseDoubleClick;

        public Printers Printers { get; set; }

        public IEnumerable Labels
        {
            get { return _labels; }
            set { _labels = value; Fill(); }
        }

        /// <summary>Only the labels of this category are listed; null lists them all.</summary>
        public LabelCategoryInfo FilterByCategory
        {
            get { return _filterByCategory; }
            set { _filterByCategory = value; Fill(); }
        }

        public Runtime.Label GetSelectedLabel(ref string fileName, ref bool isBuiltIn, ref string templateName)
        {
            TemplateInfo template = SelectedItem as TemplateInfo;
            if (template != null)
            {
                fileName = template.FileName;
                isBuiltIn = template.IsBuiltIn;
                templateName = template.TemplateName;
                return template.LabelTemplate;
            }
            SavedLabelInfo saved = SelectedItem as SavedLabelInfo;
            if (saved != null)
            {
                fileName = saved.FileName;
                isBuiltIn = false;
                templateName = System.IO.Path.GetFileNameWithoutExtension(saved.FileName);
                return saved.Label;
            }
            return null;
        }

        private void Fill()
        {
            Items.Clear();
            if (_labels == null)
            {
                return;
            }
            foreach (object item in _labels)
            {
                TemplateInfo template = item as TemplateInfo;
                SavedLabelInfo saved = item as SavedLabelInfo;
                Runtime.Label label = template != null ? template.LabelTemplate : saved != null ? saved.Label : null;
                if (_filterByCategory == null || (label != null && label.Info.Categories.Contains(_filterByCategory.CategoryId)))
                {
                    Items.Add(item);
                }
            }
        }
    }

    /// <summary>Draws a label template for the best printer among Printers.</summary>
    public class SimpleLabelTemplateElement : FrameworkElement
    {
        private Runtime.Label _labelTemplate;

        public Printers Printers { get; set; }

        public Runtime.Label LabelTemplate
        {
            get { return _labelTemplate; }
            set { _labelTemplate = value; UpdateTemlateVisual(); }
        }

        public virtual void UpdateTemlateVisual()
        {
            InvalidateVisual();
        }

        /// <summary>The first printer that takes the template's paper, else the first printer.</summary>
        protected DlsPrinter GetBestPrinterForPreview()
        {
            if (Printers == null)
            {
                return null;
            }
            Printer printer = Printers.FirstOrDefault(p => _labelTemplate != null && p.IsLabelTypeSupported(_labelTemplate.Info))
                ?? Printers.FirstOrDefault();
            return printer == null ? null : new DlsPrinter(printer);
        }
    }

    public interface IDataMappingItem
    {
    }

    public interface IDataMappingTextItem : IDataMappingItem
    {
        TextBox Text { get; }
    }

    public interface IDataMappingFieldItem : IDataMappingItem
    {
        string FieldName { get; }
    }

    public interface IDataMappingNewLineItem : IDataMappingItem
    {
    }
}

namespace DYMO.DLS.AddinUI
{
    /// <summary>Edits a data format as a row of field, text and line-break items.</summary>
    public class DataFormatEditor : WrapPanel
    {
        private class TextItem : IDataMappingTextItem
        {
            public TextBox Text { get; set; }
        }

        private class FieldItem : IDataMappingFieldItem
        {
            public string FieldName { get; set; }
        }

        private class NewLineItem : IDataMappingNewLineItem
        {
        }

        private readonly List<IDataMappingItem> _items = new List<IDataMappingItem>();

        public IEnumerable<string> Fields { get; set; }

        public IEnumerable<IDataMappingItem> FormatItems { get { return _items; } }

        public bool IsEmpty { get { return _items.Count == 0; } }

        public void ClearDataFormatEdit()
        {
            _items.Clear();
            Children.Clear();
        }

        public void AddField(string fieldName)
        {
            _items.Add(new FieldItem { FieldName = fieldName });
            Children.Add(new TextBlock { Text = "<" + fieldName + ">" });
        }

        public void AddStaticText(string text)
        {
            TextBox box = new TextBox { Text = text };
            _items.Add(new TextItem { Text = box });
            Children.Add(box);
        }

        public void AddLineBreak()
        {
            _items.Add(new NewLineItem());
            Children.Add(new TextBlock { Text = "\u21B5" });
        }
    }
}
