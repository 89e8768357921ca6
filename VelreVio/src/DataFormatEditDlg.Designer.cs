using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VelreVio
{
    partial class DataFormatEditDlg
    {
        //Form overrides dispose to clean up the component list.
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //Required by the Windows Form Designer

        private System.ComponentModel.IContainer components;
        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        internal System.Windows.Forms.ComboBox dataFormatCmb;
        internal DymoWinFormsCtrls.DymoTransparentLabel label1;
        internal DymoWinFormsCtrls.DymoTransparentGroupBox groupBox1;
        internal System.Windows.Forms.Button OKBtn;
        internal System.Windows.Forms.Button CancelBtn;
        internal System.Windows.Forms.Integration.ElementHost dataFormatEditorHost;
        internal DYMO.DLS.AddinUI.DataFormatEditor dataFormatEditor;
        internal System.Windows.Forms.Button addBtn;
        internal System.Windows.Forms.Button deleteBtn;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataFormatEditDlg));
            this.dataFormatCmb = new System.Windows.Forms.ComboBox();
            this.label1 = new DymoWinFormsCtrls.DymoTransparentLabel();
            this.groupBox1 = new DymoWinFormsCtrls.DymoTransparentGroupBox();
            this.deleteBtn = new System.Windows.Forms.Button();
            this.addBtn = new System.Windows.Forms.Button();
            this.dataFormatEditorHost = new System.Windows.Forms.Integration.ElementHost();
            this.dataFormatEditor = new DYMO.DLS.AddinUI.DataFormatEditor();
            this.OKBtn = new System.Windows.Forms.Button();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            //
            //dataFormatCmb
            //
            resources.ApplyResources(this.dataFormatCmb, "dataFormatCmb");
            this.dataFormatCmb.FormattingEnabled = true;
            this.dataFormatCmb.Name = "dataFormatCmb";
            this.dataFormatCmb.Sorted = true;
            this.dataFormatCmb.SelectionChangeCommitted += new System.EventHandler(this.dataFormatCmb_SelectionChangeCommitted);
            this.dataFormatCmb.Leave += new System.EventHandler(this.dataFormatCmb_Leave);
            this.dataFormatCmb.Enter += new System.EventHandler(this.dataFormatCmb_Enter);
            this.dataFormatCmb.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.dataFormatCmb_KeyPress);
            //
            //label1
            //
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Name = "label1";
            //
            //groupBox1
            //
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackColor = System.Drawing.Color.Transparent;
            this.groupBox1.Controls.Add(this.deleteBtn);
            this.groupBox1.Controls.Add(this.addBtn);
            this.groupBox1.Controls.Add(this.dataFormatEditorHost);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            //
            //deleteBtn
            //
            resources.ApplyResources(this.deleteBtn, "deleteBtn");
            this.deleteBtn.Name = "deleteBtn";
            this.deleteBtn.UseVisualStyleBackColor = true;
            this.deleteBtn.Click += new System.EventHandler(this.deleteBtn_Click);
            //
            //addBtn
            //
            resources.ApplyResources(this.addBtn, "addBtn");
            this.addBtn.Name = "addBtn";
            this.addBtn.UseVisualStyleBackColor = true;
            this.addBtn.Click += new System.EventHandler(this.addBtn_Click);
            //
            //dataFormatEditorHost
            //
            resources.ApplyResources(this.dataFormatEditorHost, "dataFormatEditorHost");
            this.dataFormatEditorHost.Name = "dataFormatEditorHost";
            this.dataFormatEditorHost.Child = this.dataFormatEditor;
            //
            //OKBtn
            //
            resources.ApplyResources(this.OKBtn, "OKBtn");
            this.OKBtn.Name = "OKBtn";
            this.OKBtn.UseVisualStyleBackColor = true;
            this.OKBtn.Click += new System.EventHandler(this.OKBtn_Click);
            //
            //CancelBtn
            //
            resources.ApplyResources(this.CancelBtn, "CancelBtn");
            this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.UseVisualStyleBackColor = true;
            //
            //DataFormatEditDlg
            //
            this.AcceptButton = this.OKBtn;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CancelBtn;
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.OKBtn);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.dataFormatCmb);
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DataFormatEditDlg";
            this.ShowInTaskbar = false;
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.DataFormatEditDlg_Paint);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
