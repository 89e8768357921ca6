/*
 * Supplies WinForms controls: a TextBox that adds Ctrl+A select-all and shows scroll bars only
 * when its measured text overflows the client area, plus group box, check box, radio button and
 * label subclasses that start with a transparent background. The text box recomputes its scroll
 * bars when the text changes, when the client size changes and after its handle is created. Two
 * flags guard that work so it never runs before the window exists and never re-enters itself.
 */
using System;

namespace DymoWinFormsCtrls
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DymoTextBox : System.Windows.Forms.TextBox
    {
        private bool _windowCreated;
        private bool _updatingScrollBars;

        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData)
        {
            // Ctrl+A selects all the text, and returning true marks the key as handled so the base
            // class never sees it.
            if (keyData == (System.Windows.Forms.Keys.A | System.Windows.Forms.Keys.Control))
            {
                this.SelectAll();
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected void UpdateScrollBars()
        {
            // Skipped until the handle exists and CreateHandle has finished.
            if (!this.IsHandleCreated || !_windowCreated)
            {
                return;
            }
            // Changing ScrollBars can resize the client area and raise OnClientSizeChanged, which
            // calls back here; this flag stops that recursion.
            if (!_updatingScrollBars)
            {
                _updatingScrollBars = true;
                try
                {
                    System.Drawing.Size size = System.Windows.Forms.TextRenderer.MeasureText(this.Text, this.Font);
                    // Example: text measuring 300 by 20 pixels in a 200 by 50 client area turns on
                    // only the horizontal bar.
                    bool horScrollBar = size.Width > this.ClientSize.Width;
                    bool verScrollBar = size.Height > this.ClientSize.Height;

                    System.Windows.Forms.ScrollBars scrollBars;
                    if (horScrollBar && verScrollBar)
                        scrollBars = System.Windows.Forms.ScrollBars.Both;
                    else if (horScrollBar)
                        scrollBars = System.Windows.Forms.ScrollBars.Horizontal;
                    else if (verScrollBar)
                        scrollBars = System.Windows.Forms.ScrollBars.Vertical;
                    else
                        scrollBars = System.Windows.Forms.ScrollBars.None;

                    // Assigns only when the needed bars differ from the current ones.
                    if (this.ScrollBars != scrollBars)
                    {
                        this.ScrollBars = scrollBars;
                    }

                    // Keeps the caret in view after the bars change.
                    ScrollToCaret();
                }
                finally
                {
                    _updatingScrollBars = false;
                }
            }
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
            UpdateScrollBars();
        }

        protected override void OnClientSizeChanged(System.EventArgs e)
        {
            UpdateScrollBars();
            base.OnClientSizeChanged(e);
        }

        protected override void CreateHandle()
        {
            // The flag stays false while the base creates the window, so text and size events
            // raised meanwhile skip the update; the bars are computed once afterwards.
            _windowCreated = false;
            base.CreateHandle();
            _windowCreated = true;
            UpdateScrollBars();
        }

        protected override void DestroyHandle()
        {
            // Cleared first so no update runs against a handle being destroyed.
            _windowCreated = false;
            base.DestroyHandle();
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class DymoTransparentGroupBox : System.Windows.Forms.GroupBox
    {
        public DymoTransparentGroupBox()
            : base()
        {
            // The style must be enabled before a Transparent BackColor is accepted, and each
            // transparent subclass below repeats this pair of steps.
            this.SetStyle(System.Windows.Forms.ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = System.Drawing.Color.Transparent;
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class DymoTransparentCheckBox : System.Windows.Forms.CheckBox
    {
        public DymoTransparentCheckBox()
            : base()
        {
            this.SetStyle(System.Windows.Forms.ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = System.Drawing.Color.Transparent;
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class DymoTransparentRadioButton : System.Windows.Forms.RadioButton
    {
        public DymoTransparentRadioButton()
            : base()
        {
            this.SetStyle(System.Windows.Forms.ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = System.Drawing.Color.Transparent;
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class DymoTransparentLabel : System.Windows.Forms.Label
    {
        public DymoTransparentLabel()
            : base()
        {
            this.SetStyle(System.Windows.Forms.ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = System.Drawing.Color.Transparent;
        }
    }
}
