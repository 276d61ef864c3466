/*
 * A settings dialog inside Revit collects export options, stores them as the default settings,
 * asks for a target file and starts the export through an exporter object. GetExportSettings
 * copies the stored defaults into the controls, and ExportButton_Click copies them back before
 * saving. ExportButton_Click then optionally raises the active view's detail level in a
 * transaction. It hands the export to a short-lived thread that only waits and marshals the work
 * back to the UI thread. The result of the export chooses one of three message boxes. Progress
 * arrives through UpdateProgress, which also runs on the UI thread.
 */
#region Namespaces
using System;
using System.Threading;
using Autodesk.Revit.DB;
using System.Windows.Forms;
using System.Diagnostics;
using Autodesk.Revit.UI;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.CompilerServices;
using Autodesk.Revit.ApplicationServices;
using Diagnostics2;
using Localization;
using Export;
#endregion

namespace Melravan.TwinMotion.Revit
{
    public partial class ExportSettingsDialog : System.Windows.Forms.Form
    {
        #region Controls

        private Button ExportButton;
        private ProgressBar progressBar;
        public System.Windows.Forms.ComboBox ExportContent;
        public System.Windows.Forms.ComboBox ExportTextures;
        private CheckBox IncludeLinkedFiles;
        private System.Windows.Forms.TextBox MinimalSize;
        public System.Windows.Forms.ComboBox CollapseMode;
        private System.Windows.Forms.Label versionLabel;
        private CheckBox exportVegetation;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        /// <summary>
        /// Created anew on each export; it only delays and then invokes the export back onto the
        /// form's thread.
        /// </summary>
        private Thread workThread;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel3;
        private LinkLabel onlineHelplinkLabel;
        public System.Windows.Forms.ComboBox ExportDetail;
        private System.Windows.Forms.Label label8;
        private CheckBox ExcludeMEPcheckBox;

        #endregion

        /// <summary>
        /// Only fills and translates the controls; it neither loads the stored settings nor sets an
        /// exporter or document, so m_exporter stays null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExportSettingsDialog()
        {
            this.InitializeComponent();
            this.ApplyResources(true);
        }
		
		#region Fields and properties

        /// <summary>
        /// Target file path chosen in the save dialog; it is reset to empty before the dialog opens
        /// and read by ExportParallelSequential.
        /// </summary>
        string m_tempFBX;
        /// <summary>
        /// The document is taken from the exporter, so both fields refer to the same UIDocument.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExportSettingsDialog(ITwinMotionExporter exporter)
        {
            this.InitializeComponent();
            this.ApplyResources(true);
            this.GetExportSettings();

            this.m_exporter = exporter;
            this.m_uiDocument = this.m_exporter.UIDocument;
        }
        /// <summary>
        /// The exporter is built with this dialog, giving it a form it can report back to.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExportSettingsDialog(UIDocument uiDocument)
        {
            this.InitializeComponent();
            this.ApplyResources(true);
            this.GetExportSettings();
            
            m_uiDocument = uiDocument;
            m_exporter = new TwinmotionExporter(this, uiDocument);
        }
        internal string OutputPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.m_tempFBX; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.m_tempFBX = value; }
        }
        /// <summary>
        /// Set only by the two non-default constructors; ExportButton_Click and
        /// ExportParallelSequential dereference it.
        /// </summary>
        private ITwinMotionExporter m_exporter;
	    private UIDocument m_uiDocument;
        /// <summary>
        /// Holds only the detail-level change made just before an export, and it is committed
        /// within the same click.
        /// </summary>
        private Transaction exportlodTransaction;

        #endregion

        #region Private methods

        /// <summary>
        /// Must run after ApplyResources, because SelectedIndex needs the lists to be filled
        /// already. Any exception is logged, leaving the remaining controls at their designer
        /// values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetExportSettings()
        {
            try
            {
                this.versionLabel.Text = ExporterApp.GetCurrentVersion();
                ExportSettings settings = ExportSettingsStore.GetDefaultSettings();
                this.progressBar.Value = 0;
                this.progressBar.Visible = false;

                // Enum values are used directly as list positions, so the item order in
                // ApplyResources must match the enum order.
                this.ExportContent.SelectedIndex = (int)(settings.ExportContent);
                this.ExportTextures.SelectedIndex = (int)(settings.ExportTextures);
                //Export details
                int index = ((int)settings.CollapseMode) - 1;
                // The stored collapse option counts from 1 while the list counts from 0. A stored
                // 3 selects index 2, and a stored 0 would give -1 and is clamped to the first
                // entry.
                if (index < 0)
                {
                    index = 0;
                }
                this.CollapseMode.SelectedIndex = index;
                this.ExportDetail.SelectedIndex = (int)(settings.ExportDetail);
                this.CollapseMode.Enabled = true;
                this.ExportDetail.Enabled = true;
                this.ExportTextures.Enabled = true;
                this.ExcludeMEPcheckBox.Checked = settings.GetExcludeMEP();

                this.IncludeLinkedFiles.Checked = settings.GetIncludeLinkedFiles();
                this.exportVegetation.Checked = settings.GetExportVegetation();
                try
                {
                    // The stored size is turned into text, commas become dots, and the result is
                    // parsed invariantly. For example "2,5" becomes 2.5 and is shown again through
                    // the current culture. A failure leaves the text box unchanged.
                    this.MinimalSize.Text = ("" + Convert.ToSingle(settings.GetMinimalSize().ToString().Replace(",", "."),
                              CultureInfo.InvariantCulture));
                }
                catch (Exception)
                {
                }
            }
            catch (Exception exception)
            {
                Logger.LogException("ExportSettingsDialog", exception);
            }
        }

        /// <summary>
        /// Fills the lists with their localized entries (in the order of the settings' values)
        /// and, when asked, translates the texts of the controls that carry a key in their tag.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyResources(bool translate)
        {
            // Each list receives its entries in the order of its enum's values, because both
            // directions of the settings copy cast between index and enum.
            FillList(this.ExportContent, "DLG_EXPORT_CONTENT_ALL", "DLG_EXPORT_CONTENT_SELECTION");
            FillList(this.ExportTextures, "DLG_EXPORT_TEXTURES_NONE", "DLG_EXPORT_TEXTURES_RELATIVE", "DLG_EXPORT_TEXTURES_ABSOLUTE", "DLG_EXPORT_TEXTURES_EMBEDDED");
            FillList(this.CollapseMode, CollapseKeys);
            FillList(this.ExportDetail, "DLG_EXPORT_DETAIL_LOW", "DLG_EXPORT_DETAIL_MEDIUM", "DLG_EXPORT_DETAIL_HIGH", "DLG_EXPORT_DETAIL_MINIMAL");
            if (translate)
            {
                // This needs each control's Tag to hold a localization key. The form's own Tag is
                // set to one in InitializeComponent, so this.Tag is not null here.
                SynchSettingsForm.translateControls(this);
                this.Text = Localizer.GetLocalizedString(this.Tag.ToString());
            }
        }

        // The collapse modes from 1 on, as both dialogs list them.
        internal static readonly string[] CollapseKeys = { "DLG_COLLAPSE_BY_MATERIAL", "DLG_COLLAPSE_BY_OBJECT", "DLG_COLLAPSE_BY_ELEMENT", "DLG_COLLAPSE_NONE" };

        /// <summary>
        /// Clearing first keeps repeated calls from appending duplicates. An empty key array leaves
        /// the list empty.
        /// </summary>
        internal static void FillList(ComboBox list, params string[] keys)
        {
            list.Items.Clear();
            foreach (string key in keys)
            {
                list.Items.Add(Localizer.GetLocalizedString(key));
            }
        }

        /// <summary>
        /// Escape closes the dialog, and returning true marks the key as handled so it is not
        /// processed further.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        { 
            if(keyData == Keys.Escape)
            {
                this.Close();
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }
        #endregion
        /// <summary>
        /// A failure to open the localized help target is only logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void onlineHelpListLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(Localizer.GetLocalizedString("HELPLINK"));
            }
            catch (Exception ex)
            {
                Logger.LogException("onlineHelplinkLabel", ex);
            }
        }

        /// <summary>
        /// Opens a fixed help web address with the system's default handler and logs any failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void twinMotionlinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start("https://twinmotionhelp.epicgames.com");
            }
            catch (Exception ex)
            {
                Logger.LogException("twinMotionlinkLabel", ex);
            }
        }
        
        /// <summary>
        /// Settings are written into the object from the store, saved, and then read back through
        /// GetDefaultSettings by the export. Saving comes after the try, so fields set before an
        /// exception are still saved.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExportButton_Click(object sender, EventArgs e)
        {
            ExportSettings General = ExportSettingsStore.GetDefaultSettings();
            try
            {
                // A selection index of -1 would be cast as-is, because no check guards it.
                General.ExportContent = (ExportSettings.ExportContentMode)this.ExportContent.SelectedIndex;
                General.SetIncludeLinkedFiles(this.IncludeLinkedFiles.Checked);
                General.SetExcludeMEP(this.ExcludeMEPcheckBox.Checked);

                // The text is first parsed with a dot as the separator. If that fails, the raw
                // text is tried with the current culture. If both fail, the stored minimal size
                // stays as it was, yet ExcludeSmallObjects is still set to true.
                string size = this.MinimalSize.Text.Replace(",", ".");
                General.ExcludeSmallObjects = true;
                float cm;
                if (float.TryParse(size, NumberStyles.Float, CultureInfo.InvariantCulture, out cm))
                {
                    General.SetMinimalSize(cm);
                }
                else if (float.TryParse(MinimalSize.Text, out cm))
                {
                    General.SetMinimalSize(cm);
                }
               
                General.ExportDetail = (ExportSettings.DetailLevel)this.ExportDetail.SelectedIndex;
                General.SetExportVegetation(this.exportVegetation.Checked);
                General.ExportTextures = (ExportSettings.TextureExportMode)this.ExportTextures.SelectedIndex;

                General.SetBimInfo(false);
                General.SetSyncTMMaterial(false);
                // This reverses the minus one in GetExportSettings. Index 0 is saved as option 1,
                // so a stored 0 comes back as 1 after one round trip.
                General.CollapseMode = (ExportSettings.CollapseOption)((this.CollapseMode.SelectedIndex + 1));
            }
            catch (Exception exception)
            {
                Logger.LogException("ExportButton", exception);
            }
            ExportSettingsStore.SaveDefaultSettings();
            this.OutputPath = string.Empty;

            // The fixed filter is a fallback for when the scene name or the localized strings
            // throw. The first failure skips the remaining assignments.
            SaveFileDialog fileDlg = new SaveFileDialog();
            fileDlg.Filter =  "Twinmotion file|*.fbx";
            try
            {
                fileDlg.FileName = this.m_exporter.GetSceneName();             
                fileDlg.Title = Localizer.GetLocalizedString("DLG_SAVEFILE_TITLE");
                fileDlg.Filter = Localizer.GetLocalizedString("DLG_SAVEFILE_FILTER");
            }
            catch (Exception)
            {
                //Keep going
            }
            DialogResult dlgResult = fileDlg.ShowDialog();
            this.OutputPath = fileDlg.FileName;

            // A cancelled or empty choice returns early with the button still enabled and no
            // export started.
            if (dlgResult != DialogResult.OK || this.OutputPath == string.Empty)
            {
                return;
            }

            // Disabling the button blocks a second export until ExportParallelUIThread re-enables
            // it.
            ExportButton.Enabled = false;
            this.progressBar.Visible = true;
            // The view is raised to Fine detail only when MEP elements are not excluded.
            if (!General.GetExcludeMEP())
            {
                exportlodTransaction = new Transaction(m_uiDocument.Document);
                exportlodTransaction.Start("Export-LOD");
                // The template of the active view is unpinned if needed and set to Fine. This
                // happens only when the template is a plan view that has a detail level.
                ViewPlan viewPlan = this.m_uiDocument.Document.GetElement(this.m_uiDocument.ActiveView.ViewTemplateId) as ViewPlan;
                if (viewPlan != null && viewPlan.HasDetailLevel())
                {
                    if (viewPlan.DetailLevel != ViewDetailLevel.Fine)
                    {
                        if (viewPlan.Pinned)
                        {
                            viewPlan.Pinned = false;
                        }
                        viewPlan.DetailLevel = ViewDetailLevel.Fine;
                    }
                }
                // The active view itself is changed only when the view allows it and is not
                // already Fine.
                if (this.m_uiDocument.ActiveView.CanModifyDetailLevel() && this.m_uiDocument.ActiveView.DetailLevel != ViewDetailLevel.Fine)
                {
                    this.m_uiDocument.ActiveView.DetailLevel = ViewDetailLevel.Fine;
                }
                // The commit happens before the thread starts, so the export sees the changed
                // detail level.
                exportlodTransaction.Commit();
            }

            workThread = new Thread(ExportParallel);

            workThread.Start();
        }
        /// <summary>
        /// Values above 100 are ignored, and an unchanged value skips the redraw. For example, 45
        /// with the bar at 40 updates and repaints, while 101 does nothing.
        /// </summary>
        private void progress_onExportProgress(int value)
        {
            if (this.progressBar.Value != value)
            {
                if (value > 100)
                    return;

                this.progressBar.Value = value;
                this.Invalidate();
                this.Refresh();
            }
        }

        /// <summary>
        /// The 100 ms pause lets ExportButton_Click return before Invoke queues the export on the
        /// form's thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExportParallel()
        {
            Thread.Sleep(100);
            this.Invoke(new Action(ExportParallelSequential));
        }

        /// <summary>
        /// Runs on the UI thread by way of Invoke, so the UI is not redrawn by the message loop
        /// during the export itself. Progress repaints come from the explicit Refresh.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExportParallelSequential()
        {
            ExportSettings exportSettings = ExportSettingsStore.GetDefaultSettings();
            ExportResult exportResult = this.m_exporter.StartExport(this.OutputPath, exportSettings);

            ExportParallelUIThread(exportResult);
        }

        /// <summary>
        /// Restores the button and hides the bar before any message, whatever the result.
        /// NothingDone and every result other than AllDone show error-style boxes. Only the success
        /// box is owned by this form.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExportParallelUIThread(ExportResult exportResult)
        {
            // restore UI operations
            this.progressBar.Visible = false;
            ExportButton.Enabled = true;

            if (exportResult == ExportResult.NothingDone)
            {
                System.Windows.Forms.MessageBox.Show(Localizer.GetLocalizedString("DLG_RESULTS_NOTHING"), Localizer.GetLocalizedString("DLG_RESULTS_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            else if (exportResult != ExportResult.AllDone)
            {
                System.Windows.Forms.MessageBox.Show(Localizer.GetLocalizedString("DLG_RESULTS_ERROR"), Localizer.GetLocalizedString("DLG_RESULTS_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(this, Localizer.GetLocalizedString("DLG_RESULTS_SUCCESS"), Localizer.GetLocalizedString("DLG_RESULTS_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
        }
        /// <summary>
        /// Invoke makes this callable from any thread. When called on the form's thread, it runs
        /// the update directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void UpdateProgress(int value)
        {
            this.Invoke(new Action(() =>
            {
                this.progress_onExportProgress(value);
            }));
        }

        #region Initialize form

        /// <summary>
        /// Designer setup. The progress bar's starting value of 90 is overridden by
        /// GetExportSettings, and Tags set here are the localization keys used by ApplyResources.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportSettingsDialog));
            this.ExportButton = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.ExportContent = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.ExportTextures = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.IncludeLinkedFiles = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.MinimalSize = new System.Windows.Forms.TextBox();
            this.CollapseMode = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.exportVegetation = new System.Windows.Forms.CheckBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.onlineHelplinkLabel = new System.Windows.Forms.LinkLabel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.versionLabel = new System.Windows.Forms.Label();
            this.ExportDetail = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.ExcludeMEPcheckBox = new System.Windows.Forms.CheckBox();
            this.panel3.SuspendLayout();
            this.SuspendLayout();

            // 
            // ExportButton
            // 
            resources.ApplyResources(this.ExportButton, "ExportButton");
            this.ExportButton.Name = "ExportButton";
            this.ExportButton.Tag = "DLG_EXPORT_BUTTON";
            this.ExportButton.UseVisualStyleBackColor = true;
            this.ExportButton.Click += new System.EventHandler(this.ExportButton_Click);
            // 
            // progressBar
            // 
            resources.ApplyResources(this.progressBar, "ProgressBar");
            this.progressBar.Name = "ProgressBar";
            this.progressBar.Value = 90;
            // 
            // ExportContent
            // 
            this.ExportContent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ExportContent.DropDownWidth = 160;
            this.ExportContent.FormattingEnabled = true;
            resources.ApplyResources(this.ExportContent, "ExportContent");
            this.ExportContent.Name = "ExportContent";
            // 
            // label4
            // 
            this.label4.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            this.label4.Tag = "DLG_EXPORT_LABEL";
            // 
            // ExportTextures
            // 
            this.ExportTextures.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ExportTextures.DropDownWidth = 160;
            this.ExportTextures.FormattingEnabled = true;
            resources.ApplyResources(this.ExportTextures, "ExportTextures");
            this.ExportTextures.Name = "ExportTextures";
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.label1.Tag = "DLG_EXPORT_TEXTURES";
            // 
            // IncludeLinkedFiles
            // 
            this.IncludeLinkedFiles.BackColor = System.Drawing.Color.Transparent;
            this.IncludeLinkedFiles.Checked = true;
            this.IncludeLinkedFiles.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.IncludeLinkedFiles, "IncludeLinkedFiles");
            this.IncludeLinkedFiles.Name = "IncludeLinkedFiles";
            this.IncludeLinkedFiles.Tag = "DLG_EXPORT_INCLUDE_LINKS";
            this.IncludeLinkedFiles.UseVisualStyleBackColor = false;
            // 
            // label5
            // 
            this.label5.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            this.label5.Tag = "DLG_EXPORT_EXCLUDE_SIZE";
            // 
            // MinimalSize
            // 
            resources.ApplyResources(this.MinimalSize, "MinimalSize");
            this.MinimalSize.Name = "MinimalSize";
            // 
            // CollapseMode
            // 
            this.CollapseMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CollapseMode.DropDownWidth = 160;
            this.CollapseMode.FormattingEnabled = true;
            resources.ApplyResources(this.CollapseMode, "CollapseMode");
            this.CollapseMode.Name = "CollapseMode";
            // 
            // label6
            // 
            this.label6.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            this.label6.Tag = "DLG_EXPORT_COLLAPSE";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Name = "label3";
            // 
            // exportVegetation
            // 
            this.exportVegetation.BackColor = System.Drawing.Color.Transparent;
            this.exportVegetation.Checked = true;
            this.exportVegetation.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.exportVegetation, "exportVegetation");
            this.exportVegetation.Name = "exportVegetation";
            this.exportVegetation.Tag = "DLG_EXPORT_VEGETATION";
            this.exportVegetation.UseVisualStyleBackColor = false;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.panel2, "LinePanel01");
            this.panel2.Name = "LinePanel01";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // onlineHelplinkLabel
            // 
            this.onlineHelplinkLabel.LinkColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.onlineHelplinkLabel, "onlineHelplinkLabel");
            this.onlineHelplinkLabel.Name = "onlineHelplinkLabel";
            this.onlineHelplinkLabel.TabStop = true;
            this.onlineHelplinkLabel.Tag = "DLG_EXPORT_ONLINE_HELP";
            this.onlineHelplinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.onlineHelpListLabel_LinkClicked);
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.panel3, "LogoPanel");
            this.panel3.Controls.Add(this.versionLabel);
            this.panel3.Name = "LogoPanel";
            // 
            // versionLabel
            // 
            this.versionLabel.BackColor = System.Drawing.Color.Transparent;
            this.versionLabel.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.versionLabel, "versionLabel");
            this.versionLabel.Name = "versionLabel";
            // 
            // ExportDetail
            // 
            this.ExportDetail.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ExportDetail.DropDownWidth = 160;
            this.ExportDetail.FormattingEnabled = true;
            resources.ApplyResources(this.ExportDetail, "ExportDetail");
            this.ExportDetail.Name = "ExportDetail";
            // 
            // label8
            // 
            this.label8.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            this.label8.Tag = "DLG_EXPORT_MESH";
            // 
            // ExcludeMEPcheckBox
            // 
            resources.ApplyResources(this.ExcludeMEPcheckBox, "ExcludeMEPcheckBox");
            this.ExcludeMEPcheckBox.Name = "ExcludeMEPcheckBox";
            this.ExcludeMEPcheckBox.Tag = "DLG_EXPORT_EXCLUDEMEPCHECKBOX";
            this.ExcludeMEPcheckBox.UseVisualStyleBackColor = true;
            // 
            // ExportSettingsDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.ExcludeMEPcheckBox);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.onlineHelplinkLabel);
            this.Controls.Add(this.ExportDetail);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.exportVegetation);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.CollapseMode);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.MinimalSize);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.IncludeLinkedFiles);
            this.Controls.Add(this.ExportTextures);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ExportContent);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.ExportButton);
            this.Controls.Add(this.label4);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ExportSettingsDialog";
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Tag = "DLG_EXPORT_TITLE";
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
