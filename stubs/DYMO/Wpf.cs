// Stand-ins for the WPF controls of the label software that the dialogs host: the label preview
// list box (the labels by name), the data format editor (a plain row of items with buttons to
// compose it) and the label template element (the label's outline and its objects' named bounds).
// They derive from WPF types and keep the state their members are given; they are compiled here,
// not run (Mono has no WPF).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DYMO.Common;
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

        /// <summary>Each entry shows the label's name.</summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            TemplateInfo template = item as TemplateInfo;
            ((ListBoxItem)element).Content = template != null ? template.TemplateName
                : System.IO.Path.GetFileNameWithoutExtension(((SavedLabelInfo)item).FileName);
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

    /// <summary>
    /// Draws a label template for the best printer among Printers: the label white with an outline,
    /// and each object's bounds with its name.
    /// </summary>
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
            InvalidateMeasure();
            InvalidateVisual();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Size size = Layout(new List<LayoutInfo>());
            return size.IsEmpty ? new Size() : size;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            List<LayoutInfo> layout = new List<LayoutInfo>();
            Size size = Layout(layout);
            if (size.IsEmpty)
            {
                return;
            }
            Pen pen = new Pen(Brushes.Gray, 1);
            drawingContext.DrawRectangle(Brushes.White, pen, new Rect(size));
            foreach (LayoutInfo li in layout)
            {
                drawingContext.DrawRectangle(null, pen, li.ObjectBounds);
                drawingContext.DrawText(new FormattedText(li.LabelObject.Name, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection,
                    new Typeface("Segoe UI"), 11, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip), li.ObjectBounds.TopLeft);
            }
        }

        /// <summary>
        /// Fills in the objects' bounds and returns the label's size for the preview printer, or an
        /// empty size when there is no template or no printer takes its paper. A continuous label
        /// runs as long as its objects, with the draw-objects offset at both ends.
        /// </summary>
        private Size Layout(List<LayoutInfo> layout)
        {
            DlsPrinter printer = GetBestPrinterForPreview();
            LabelRenderParams renderParams = _labelTemplate == null || printer == null ? null
                : LabelTemplateUtils.GetLabelTemplateRenderParams(_labelTemplate, printer, null, FlowDirection);
            if (renderParams == null)
            {
                return Size.Empty;
            }
            ContinuousLabel.RenderParams tape = renderParams as ContinuousLabel.RenderParams;
            if (tape != null)
            {
                ContinuousLabel continuous = (ContinuousLabel)_labelTemplate;
                Vector offset = continuous.GetDrawObjectsOffset(tape);
                layout.AddRange(continuous.Layout(tape).Select(li => new LayoutInfo(li.LabelObject, Rect.Offset(li.ObjectBounds, offset), Rect.Offset(li.ContainerBounds, offset))));
                return new Size(2 * offset.X + continuous.LabelObjects.Sum(o => o.Bounds.Width), tape.TapeWidth);
            }
            DieCutPaperInfo paper = printer.Printer.DieCutPapers[_labelTemplate.Info.PaperName];
            layout.AddRange(((DieCutLabel)_labelTemplate).ObjectInfos.Select(o => new LayoutInfo(o.LabelObject, o.Bounds, o.Bounds)));
            return _labelTemplate.PaperOrientation == PaperOrientation.Portrait ? new Size(paper.Size.Height, paper.Size.Width) : paper.Size;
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
    /// <summary>
    /// Edits a data format as a row of field, text and line-break items, after a row of tools that
    /// add the field chosen among Fields, a text or a line break, or remove the last item.
    /// </summary>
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
        private readonly ComboBox _fieldCmb = new ComboBox { MinWidth = 100 };

        public DataFormatEditor()
        {
            StackPanel tools = new StackPanel { Orientation = Orientation.Horizontal };
            tools.Children.Add(_fieldCmb);
            AddTool(tools, "Add field", () =>
            {
                if (_fieldCmb.SelectedItem != null)
                {
                    AddField((string)_fieldCmb.SelectedItem);
                }
            });
            AddTool(tools, "Add text", () => AddStaticText(string.Empty));
            AddTool(tools, "Add line break", AddLineBreak);
            AddTool(tools, "Remove last", () =>
            {
                if (_items.Count > 0)
                {
                    _items.RemoveAt(_items.Count - 1);
                    Children.RemoveAt(Children.Count - 1);
                }
            });
            Children.Add(tools);
        }

        public IEnumerable<string> Fields
        {
            get { return _fieldCmb.ItemsSource as IEnumerable<string>; }
            set { _fieldCmb.ItemsSource = value; }
        }

        public IEnumerable<IDataMappingItem> FormatItems { get { return _items; } }

        public bool IsEmpty { get { return _items.Count == 0; } }

        public void ClearDataFormatEdit()
        {
            _items.Clear();
            // The first child is the row of tools.
            Children.RemoveRange(1, Children.Count - 1);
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

        private static void AddTool(Panel tools, string text, System.Action click)
        {
            Button button = new Button { Content = text, Margin = new Thickness(2, 0, 2, 0) };
            button.Click += (sender, e) => click();
            tools.Children.Add(button);
        }
    }
}
