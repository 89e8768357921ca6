/*
 * Draws selection frames over a WPF element: a thick solid frame in the system highlight color
 * around each object in SelectedObjs, and a thin dashed black frame around CurrentObj. Assigning
 * CurrentObj triggers a redraw. Changing the SelectedObjs list does not, so callers must
 * invalidate the adorner themselves after editing it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using DYMO.DLS.AddinUI;
using DYMO.DLS.Runtime;

namespace VelreVio
{
    class SelectionAdorner : Adorner
    {
        #region Member variables

        private LayoutInfo _currentObj = null;
        private List<LayoutInfo> _selectedObjs = new List<LayoutInfo>();

        #endregion

        #region Constructor

        public SelectionAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        #endregion

        #region Public methods and vars

        public LayoutInfo CurrentObj
        {
            get { return _currentObj; }
            set
            {
                _currentObj = value;
                InvalidateVisual();
            }
        }

        public List<LayoutInfo> SelectedObjs
        {
            // Returns the live list that OnRender reads.
            get { return _selectedObjs; }
        }

        #endregion

        #region Layout helpers

        private void RenderCurrentObjectFrame(DrawingContext dc, Rect bounds)
        {
            if (!bounds.IsEmpty)
            {
                // Inflating the Rect parameter changes only this copy, and the frame sits one unit
                // outside the object.
                bounds.Inflate(1.0, 1.0);
                Pen boundsPen = new Pen(new SolidColorBrush(Colors.Black), 1.0);
                boundsPen.DashStyle = DashStyles.Dash;
                dc.DrawRoundedRectangle(null, boundsPen, bounds, 2.0, 2.0);
            }
        }

        private void RenderSelectionFrame(DrawingContext dc, Rect bounds)
        {
            if (!bounds.IsEmpty)
            {
                // Grown by 5 on each side so the 4-wide pen, centred on the edge, stays clear of
                // the object.
                bounds.Inflate(5, 5);
                Pen boundsPen = new Pen(new SolidColorBrush(SystemColors.HighlightColor), 4.0);
                boundsPen.DashStyle = DashStyles.Solid;
                dc.DrawRoundedRectangle(null, boundsPen, bounds, 2.0, 2.0);
            }
        }


        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            foreach (LayoutInfo li in _selectedObjs)
            {
                RenderSelectionFrame(drawingContext, li.ObjectBounds);
            }
            // Drawn after the selection frames so the current-object frame lies on top.
            if (_currentObj != null)
            {
                RenderCurrentObjectFrame(drawingContext, _currentObj.ObjectBounds);
            }
        }
        
        #endregion
    }
}
