/*
 * A label preview control that lets the user pick label objects with the mouse or keyboard, and
 * keeps the picked set in a selection adorner drawn over the preview. Clicks hit-test the laid-out
 * object containers. Arrow keys cycle through the address, text and barcode objects in layout
 * order, and Space or a click toggles the focused object. Layout entries come from rendering the
 * template for the best preview printer, so each lookup lays the template out again. The adorner
 * holds both the selected entries and the focused entry, and SelectObject, DeselectObject and
 * DeselectAll refresh the visual after changing them.
 */
namespace VelreVio
{
    using DYMO.DLS;
    using DYMO.DLS.Runtime;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;

    internal class LabelObjectSelectionPreview : SimpleLabelTemplateElement
    {
        /// <summary>
        /// Owns both the list of selected layout entries (SelectedObjs) and the entry marked as
        /// focused (CurrentObj).
        /// </summary>
        private SelectionAdorner _selectionAdorner;
        /// <summary>
        /// Looked up lazily, because GetAdornerLayer returns null until an adorner decorator exists
        /// above this element in the visual tree.
        /// </summary>
        private AdornerLayer _adornerLayer;
        /// <summary>
        /// The keyboard-focused entry; null before the first focus, after a template change, or
        /// when navigation finds no match.
        /// </summary>
        private LayoutInfo _currentLayout;

        public LabelObjectSelectionPreview()
        {
            // Without this the control could not take keyboard focus, and the key handlers below
            // would never run.
            this.Focusable = true;
            _selectionAdorner = new SelectionAdorner(this);
        }

        /// <summary>
        /// Hides the base property so that a new template also resets the selection; assignments
        /// made through a base-typed reference skip this setter.
        /// </summary>
        public new DYMO.DLS.Runtime.Label LabelTemplate
        {
            get { return base.LabelTemplate; }
            set
            {
                base.LabelTemplate = value;
                if (_selectionAdorner != null)
                {
                    // Stored selections and the current object hold layout entries from the
                    // previous template, so they are dropped when the template changes.
                    _selectionAdorner.SelectedObjs.Clear();
                    _selectionAdorner.CurrentObj = _currentLayout = null;
                }
            }
        }

        public override void UpdateTemlateVisual()
        {
            base.UpdateTemlateVisual();

            // Attaching is retried on each update until a layer is found, and happens only once
            // after that, so the adorner is never added twice.
            if (_adornerLayer == null)
            {
                _adornerLayer = AdornerLayer.GetAdornerLayer(this);
                if (_adornerLayer != null)
                {
                    _adornerLayer.Add(_selectionAdorner);
                }
            }

            // Redraws the selection on top of the freshly updated template visual.
            _selectionAdorner.InvalidateVisual();
        }

        /// <summary>
        /// Keeps the last container that contains the point, so where containers overlap, the later
        /// entry in layout order wins; returns null without a printer or a hit.
        /// </summary>
        private LayoutInfo GetLayoutInfoAt(Point point)
        {
            LayoutInfo layoutInfo = null;

            DlsPrinter printer = GetBestPrinterForPreview();
            if (printer != null)
            {
                foreach (LayoutInfo li in GetAllLayoutInfo(printer, LabelTemplate))
                {
                    if (li.ContainerBounds.Contains(point))
                    {
                        layoutInfo = li;
                    }
                }
            }


            return layoutInfo;
        }

        /// <summary>
        /// With no current entry it returns the first address, text or barcode entry, whichever
        /// direction is asked. Otherwise it steps through that filtered list and wraps around. With
        /// [A, B, C], previous of A gives C and next of C gives A. If the current name is not in
        /// the list, it returns null.
        /// </summary>
        private LayoutInfo GetAdjacentLayout(Label label, LayoutInfo currentLayout, bool isPrevLayout)
        {
            LayoutInfo adjacentLayout = null;

            if (label != null)
            {
                DlsPrinter printer = GetBestPrinterForPreview();
                if (printer != null)
                {
                    if (currentLayout == null)
                    {
                        foreach (LayoutInfo li in GetAllLayoutInfo(printer, label))
                        {
                            if ((li.LabelObject is AddressObject) ||
                                (li.LabelObject is TextObject) ||
                                (li.LabelObject is BarcodeObject))
                            {
                                adjacentLayout = li;
                                break;
                            }
                        }
                    }
                    else
                    {
                        List<LayoutInfo> allLiList = new List<LayoutInfo>();
                        foreach (LayoutInfo li in GetAllLayoutInfo(printer, label))
                        {
                            if ((li.LabelObject is AddressObject) ||
                                (li.LabelObject is TextObject) ||
                                (li.LabelObject is BarcodeObject))
                            {
                                allLiList.Add(li);
                            }
                        }

                        // Matched by name rather than by reference, because GetAllLayoutInfo
                        // builds new LayoutInfo objects on every call.
                        int currentIdx = allLiList.FindIndex(li => { return li.LabelObject.Name == currentLayout.LabelObject.Name; });
                        if (currentIdx >= 0)
                        {
                            if (isPrevLayout)
                            {
                                if (currentIdx > 0)
                                {
                                    adjacentLayout = allLiList[currentIdx - 1];
                                }
                                else
                                {
                                    adjacentLayout = allLiList[allLiList.Count - 1];
                                }
                            }
                            else
                            {
                                if (currentIdx < allLiList.Count - 1)
                                {
                                    adjacentLayout = allLiList[currentIdx + 1];
                                }
                                else
                                {
                                    adjacentLayout = allLiList[0];
                                }
                            }
                        }
                    }
                }
            }

            return adjacentLayout;
        }

        private LayoutInfo GetPrevLayout(Label label, LayoutInfo currentLayout)
        {
            return GetAdjacentLayout(label, currentLayout, true);
        }

        private LayoutInfo GetNextLayout(Label label, LayoutInfo currentLayout)
        {
            return GetAdjacentLayout(label, currentLayout, false);
        }

        /// <summary>
        /// Shared by Space and mouse clicks so that both flip the same named object in or out of
        /// the selection.
        /// </summary>
        private void ToggleObjectSelection(string objName)
        {
            if (IsObjectSelected(objName))
            {
                DeselectObject(objName);
            }
            else
            {
                SelectObject(objName);
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // The first eligible object becomes current on first focus, so the keyboard has a
            // starting point without a click.
            if (_currentLayout == null)
            {
                _currentLayout = GetNextLayout(LabelTemplate, null);
            }
            _selectionAdorner.CurrentObj = _currentLayout;
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            // Only the adorner's marker is cleared; _currentLayout is kept so that regaining focus
            // resumes at the same object.
            _selectionAdorner.CurrentObj = null;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Left/Up and Right/Down map to previous and next, matching the wrap-around order of
            // GetAdjacentLayout.
            switch (e.Key)
            {
                case Key.Left:
                case Key.Up:
                    _currentLayout = GetPrevLayout(LabelTemplate, _currentLayout);
                    break;
                case Key.Right:
                case Key.Down:
                    _currentLayout = GetNextLayout(LabelTemplate, _currentLayout);
                    break;
                case Key.Space:
                    if (_currentLayout != null)
                    {
                        ToggleObjectSelection(_currentLayout.LabelObject.Name);
                    }
                    break;
                default:
                    // Other keys leave e.Handled unset and skip the adorner update, so they
                    // continue to routed-event handlers elsewhere.
                    return;
            }
            // Navigation can set _currentLayout to null when the current object is no longer
            // found, which also clears the marker.
            _selectionAdorner.CurrentObj = _currentLayout;
            e.Handled = true;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // A click on empty label area changes neither the selection nor the current entry.
            LayoutInfo layoutInfo = GetLayoutInfoAt(e.GetPosition(this));
            if (layoutInfo != null)
            {
                _currentLayout = layoutInfo;
                ToggleObjectSelection(layoutInfo.LabelObject.Name);
            }
            // Taking focus here runs OnGotKeyboardFocus, which picks a first entry only if none is
            // current yet.
            Focus();
            _selectionAdorner.CurrentObj = _currentLayout;
        }

        private LabelRenderParams GetLabelRenderParams(DlsPrinter printer, DYMO.DLS.Runtime.Label labelTemplate)
        {
            LabelRenderParams renderParams = null;

            // The drawing visual is thrown away; rendering into it only serves to obtain the
            // render parameters.
            DrawingVisual drawVisual = new DrawingVisual();
            using (DrawingContext drawContext = drawVisual.RenderOpen())
            {
                renderParams = LabelTemplateUtils.GetLabelTemplateRenderParams(labelTemplate, printer, drawContext, this.FlowDirection);
            }

            return renderParams;
        }

        /// <summary>
        /// Lazy iterator: layout work runs during enumeration, so a caller that breaks early skips
        /// the remaining entries.
        /// </summary>
        private IEnumerable<LayoutInfo> GetAllLayoutInfo(DlsPrinter printer, DYMO.DLS.Runtime.Label labelTemplate)
        {
            LabelRenderParams renderParams = this.GetLabelRenderParams(printer, labelTemplate);
            if (renderParams != null)
            {
                // Continuous
                ContinuousLabel.RenderParams containerParams = renderParams as ContinuousLabel.RenderParams;
                if (containerParams != null)
                {
                    ContinuousLabel continuousLabel = labelTemplate as ContinuousLabel;
                    // Continuous layouts are relative to the drawing area, so object and container
                    // bounds are both shifted by this offset into control coordinates.
                    Vector vecDrawObjsOffet = continuousLabel.GetDrawObjectsOffset(containerParams);
                    foreach (LayoutInfo layoutInfo in continuousLabel.Layout(containerParams))
                    {
                        yield return new LayoutInfo(layoutInfo.LabelObject, Rect.Offset(layoutInfo.ObjectBounds, vecDrawObjsOffet), Rect.Offset(layoutInfo.ContainerBounds, vecDrawObjsOffet));
                    }
                }
                else
                {
                    // Diecut
                    DieCutLabel diecutLabel = labelTemplate as DieCutLabel;
                    // Die-cut objects have fixed bounds, used as both object and container
                    // rectangle.
                    foreach (DieCutLabel.ObjectInfo obj in diecutLabel.ObjectInfos)
                    {
                        yield return new LayoutInfo(obj.LabelObject, obj.Bounds, obj.Bounds);
                    }
                }
            }
        }

        /// <summary>
        /// Compares LabelObject references, so it expects an object taken from the same template
        /// instance.
        /// </summary>
        private LayoutInfo GetLayoutInfo(DlsPrinter printer, Label labelTempalte, LabelObject labelObj)
        {
            LayoutInfo layoutInfo = null;

            foreach (LayoutInfo li in GetAllLayoutInfo(printer, labelTempalte))
            {
                if (li.LabelObject == labelObj)
                {
                    layoutInfo = li;
                    break;
                }
            }
            return layoutInfo;
        }

        /// <summary>
        /// Refreshes the visual even when nothing was selected.
        /// </summary>
        public void DeselectAll()
        {
            _selectionAdorner.SelectedObjs.Clear();
            this.UpdateTemlateVisual();
        }

        public bool IsObjectSelected(string objName)
        {
            return (_selectionAdorner.SelectedObjs.FindIndex(li => li.LabelObject.Name == objName) >= 0);
        }

        public void SelectObject(string objName)
        {
            Label label = this.LabelTemplate;
            if (label != null)
            {
                // An object that is already selected is not added again, so the list holds each
                // name at most once.
                LayoutInfo layoutInfo = _selectionAdorner.SelectedObjs.Find(li => li.LabelObject.Name == objName);
                if (layoutInfo == null)
                {
                    // Only the first object with the name is used; if no printer or layout entry
                    // exists, nothing is added but the visual is still refreshed.
                    foreach (LabelObject labelObject in label.LabelObjects)
                    {
                        if (labelObject.Name == objName)
                        {
                            DlsPrinter printer = this.GetBestPrinterForPreview();
                            if (printer == null)
                            {
                                break;
                            }

                            layoutInfo = this.GetLayoutInfo(printer, label, labelObject);
                            if (layoutInfo == null)
                            {
                                break;
                            }

                            _selectionAdorner.SelectedObjs.Add(layoutInfo);
                            break;
                        }
                    }
                }
                this.UpdateTemlateVisual();
            }

        }

        public void DeselectObject(string objName)
        {
            // Removes only the first entry with the name and refreshes only when something was
            // removed.
            int index = _selectionAdorner.SelectedObjs.FindIndex(li => li.LabelObject.Name == objName);
            if (index >= 0)
            {
                _selectionAdorner.SelectedObjs.RemoveAt(index);
                this.UpdateTemlateVisual();
            }
        }

        /// <summary>
        /// Returns Size.Empty when there is no template or printer, or when the template is neither
        /// die-cut nor continuous.
        /// </summary>
        protected Size GetLabelSize(DYMO.DLS.Runtime.Label labelTemplate)
        {
            Size labelSize = Size.Empty;
            if (labelTemplate != null)
            {
                DlsPrinter printer = this.GetBestPrinterForPreview();
                if (printer != null)
                {
                    DieCutLabel diecutLabel = labelTemplate as DieCutLabel;
                    ContinuousLabel continousLabel = labelTemplate as ContinuousLabel;

                    if (diecutLabel != null)
                    {
                        DieCutPaperInfo paperInfo = printer.Printer.DieCutPapers[diecutLabel.LabelInfo.PaperName];
                        // Portrait swaps the paper's dimensions, so paper sized 100 by 50 gives a
                        // label size of 50 wide and 100 high.
                        if (labelTemplate.PaperOrientation == DYMO.Common.PaperOrientation.Portrait)
                        {
                            labelSize = new Size(paperInfo.Size.Height, paperInfo.Size.Width);
                        }
                        else
                        {
                            labelSize = paperInfo.Size;
                        }
                    }
                    else if (continousLabel != null)
                    {
                        ContinuousPaperInfo paperInfo = printer.Printer.ContinuousPapers[continousLabel.LabelInfo.PaperName];
                        if (labelTemplate.PaperOrientation == DYMO.Common.PaperOrientation.Portrait)
                        {
                            // Continuous paper has no fixed length, so the length axis is 0;
                            // portrait puts the paper width on the height axis.
                            labelSize = new Size(0, paperInfo.Width);
                        }
                        else
                        {
                            labelSize = new Size(paperInfo.Width, 0);
                        }
                    }
                }
            }
            return labelSize;
        }

        /// <summary>
        /// Recomputed on each read from the current template and printer.
        /// </summary>
        public Size LabelSize
        {
            get
            {
                return this.GetLabelSize(this.LabelTemplate);
            }
        }

        /// <summary>
        /// Yields names in the order they were selected, reading the live list lazily.
        /// </summary>
        public IEnumerable<string> GetSelectedObjectNames()
        {
            foreach (LayoutInfo li in _selectionAdorner.SelectedObjs)
            {
                yield return li.LabelObject.Name;
            }
        }
    }
}
