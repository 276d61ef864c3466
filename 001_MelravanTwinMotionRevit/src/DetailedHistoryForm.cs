/*
 * Shows the elements of a Revit document that were added, modified or deleted, each set in its own
 * read-only tab. The constructor builds the controls, gets the three id lists from EventManager
 * and passes each list to FillTextBox. FillTextBox writes one line per id with a handle built from
 * that id, plus the element's name and category when the document still resolves the id. Pressing
 * Esc closes the form.
 */
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using ObjectHandles;

#region Namespaces
using Autodesk.Revit.UI;

#endregion

namespace Melravan.TwinMotion.Revit
{
    public class DetailedHistoryForm : Form
    {
        private IContainer components;
        private TabControl tabControl1;
        private TabPage AddedtabPage;
        private TextBox AddedtextBox;
        private TabPage ModifiedtabPage;
        private TextBox ModifiedBox;
        private TabPage DeletedtabPage;
        private TextBox DeletedBox;


        public DetailedHistoryForm(Document Document)
        {    
            // InitializeComponent must run first, because it creates the text boxes that
            // FillTextBox writes into.
            InitializeComponent();

            List<int> addedIds = EventManager.GetAddedElements(Document);
            List<int> modifiedIds = EventManager.GetModifiedElements(Document);
            List<int> deletedIds = EventManager.GetDeletedElements(Document);


            FillTextBox(Document, AddedtextBox, addedIds);
            FillTextBox(Document, ModifiedBox,  modifiedIds);
            FillTextBox(Document, DeletedBox,   deletedIds);
        }


        // *********************************************************************************
        /// <summary>
        ///   Press 'Esc' to close form. 
        ///   This also applies to windows that disable system menu, hence have no close button.
        /// </summary>
        // *********************************************************************************
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                Close();
                return true;
            }
            // Every key other than Esc keeps the base form's command-key handling.
            return base.ProcessCmdKey(ref msg, keyData);
        }


        private void FillTextBox(Document document, TextBox textBox, List<int> elementIds)
        {
            StringBuilder sb = new StringBuilder();

            foreach (int idValue in elementIds)
            {
                ElementId elementId = new ElementId(idValue);
                // The handle is built from the raw id value whether or not the element still
                // exists, so lines for deleted ids still show one.
                long guid = GuidFactory.GetInstance().BuildMeshHandle(idValue);
                     

                // GetElement gives null for an id the document no longer holds, which is expected
                // for deleted elements; such ids fall through to the "#missing??" line.
                Element element = document.GetElement(elementId);
                if (element != null)
                {
                    string name = element.Name;
                    // A null or empty name is replaced so that each line still starts with a
                    // label; the leading spaces are part of that label.
                    if (string.IsNullOrEmpty(name))
                        name = "   #no name";

                    // Some elements have no category, and their lines then omit the trailing ":
                    // category" part.
                    if (element.Category != null)
                        sb.AppendLine(name + " [ElmtID=" + elementId + "  /  GUID=" + guid + "] : " + element.Category.Name);
                    else
                        sb.AppendLine(name + " [ElmtID=" + elementId + "  /  GUID=" + guid + "]");
                    continue;
                }
                sb.AppendLine("#missing?? [ElmtID=" + elementId + "  /  GUID=" + guid + "]");
            }
            // The text is assigned once, after the loop, so an empty id list leaves the box blank.
            textBox.Text = sb.ToString();
        }


        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on an explicit Dispose call, not when this
            // runs from the finalizer.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }


        // *********************************************************************************
        // ///    Required method for Designer support - do not modify
        // *********************************************************************************
        private void InitializeComponent()
        {
            tabControl1      = new TabControl();
            AddedtextBox     = new TextBox();
            ModifiedBox      = new TextBox();
            DeletedBox  = new TextBox();
            AddedtabPage     = new TabPage();
            ModifiedtabPage  = new TabPage();
            DeletedtabPage  = new TabPage();
            tabControl1.SuspendLayout();
            AddedtabPage.SuspendLayout();
            ModifiedtabPage.SuspendLayout();
            DeletedtabPage.SuspendLayout();
            SuspendLayout();
            tabControl1.Controls.Add(AddedtabPage);
            tabControl1.Controls.Add(ModifiedtabPage);
            tabControl1.Controls.Add(DeletedtabPage);
            tabControl1.Dock        = DockStyle.Fill;
            tabControl1.Location    = new Point(0, 0);
            tabControl1.Name        = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size        = new Size(461, 328);
            tabControl1.TabIndex    = 0;

            AddedtabPage.Controls.Add(AddedtextBox);
            AddedtabPage.Location   = new Point(4, 22);
            AddedtabPage.Name       = "AddedtabPage";
            AddedtabPage.Padding    = new Padding(3);
            AddedtabPage.Size       = new Size(453, 302);
            AddedtabPage.TabIndex   = 0;
            AddedtabPage.Text       = "Added";
            AddedtabPage.UseVisualStyleBackColor = true;

            ModifiedtabPage.Controls.Add(ModifiedBox);
            ModifiedtabPage.Location = new Point(4, 22);
            ModifiedtabPage.Name     = "ModifiedtabPage";
            ModifiedtabPage.Padding  = new Padding(3);
            ModifiedtabPage.Size     = new Size(453, 302);
            ModifiedtabPage.TabIndex = 1;
            ModifiedtabPage.Text = "Modified";
            ModifiedtabPage.UseVisualStyleBackColor = true;

            DeletedtabPage.Controls.Add(DeletedBox);
            DeletedtabPage.Location = new Point(4, 22);
            DeletedtabPage.Name     = "DeletedtabPage";
            DeletedtabPage.Size     = new Size(453, 302);
            DeletedtabPage.TabIndex = 2;
            DeletedtabPage.Text     = "Deleted";
            DeletedtabPage.UseVisualStyleBackColor = true;

            AddedtextBox.Dock       = DockStyle.Fill;
            AddedtextBox.Location   = new Point(3, 3);
            AddedtextBox.Multiline  = true;
            AddedtextBox.Name       = "AddedtextBox";
            AddedtextBox.ReadOnly   = true;
            AddedtextBox.ScrollBars = ScrollBars.Vertical;
            AddedtextBox.Size       = new Size(447, 296);
            AddedtextBox.TabIndex   = 0;

            ModifiedBox.Dock       = DockStyle.Fill;
            ModifiedBox.Location   = new Point(3, 3);
            ModifiedBox.Multiline  = true;
            ModifiedBox.Name       = "ModifiedtextBox";
            ModifiedBox.ReadOnly   = true;
            ModifiedBox.ScrollBars = ScrollBars.Vertical;
            ModifiedBox.Size       = new Size(447, 296);
            ModifiedBox.TabIndex   = 1;

            DeletedBox.Location   = new Point(0, 0);
            DeletedBox.Multiline  = true;
            DeletedBox.Name       = "DeletedtextBox";
            DeletedBox.ReadOnly   = true;
            DeletedBox.ScrollBars = ScrollBars.Vertical;
            DeletedBox.Size       = new Size(453, 302);
            DeletedBox.TabIndex   = 1;
            DeletedBox.Dock       = DockStyle.Fill;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode       = AutoScaleMode.Font;
            ClientSize          = new Size(461, 328);
            Controls.Add(tabControl1);
            Name = "DetailedHistoryForm";
            Text = "DetailedHistoryForm";

            tabControl1.ResumeLayout(false);
            AddedtabPage.ResumeLayout(false);
            AddedtabPage.PerformLayout();
            ModifiedtabPage.ResumeLayout(false);
            ModifiedtabPage.PerformLayout();
            DeletedtabPage.ResumeLayout(false);
            DeletedtabPage.PerformLayout();
            ResumeLayout(false);
        }
   }
}
