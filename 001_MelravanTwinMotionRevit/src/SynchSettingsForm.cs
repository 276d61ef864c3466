/*
 * Lets the user view and edit the current export and sync settings for one Revit document. The
 * constructor stores the document in a static field, fills the collapse list, translates every
 * control whose Tag holds a localization key, and copies the current settings into the controls.
 * Only after that does it set the two guard flags, so that control events fired during loading do
 * nothing. Later edits flush the document's change history and drop it from the document cache.
 * Closing the form writes the controls back into the current settings object, and Save as Defaults
 * also saves the store.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DalnoRo.Framework.Mootools;
using System.Globalization;
using Autodesk.Revit.DB;

namespace Melravan.TwinMotion.Revit
{
	public partial class  SynchSettingsForm : Form
	{
		string[] TriggerList;
        /// <summary>
        /// Stays false while the constructor loads values, so the change handlers raised by
        /// updateUI return before calling resetHistory.
        /// </summary>
        bool useModelSettings;
        /// <summary>
        /// Static, so every instance shares it, and each new form built with a document replaces it
        /// for all of them.
        /// </summary>
        public static Document Document;
        /// <summary>
        /// Turned off while one size box is rewritten from the other, so the rewritten box's
        /// TextChanged does not convert back and loop between the two boxes.
        /// </summary>
        bool TriggerChanged = false;
	
		
		/// <summary>
		/// Builds only the controls and leaves Document unchanged, so history and cache calls use
		/// whatever document was set last.
		/// </summary>
		public SynchSettingsForm()
		{
            _InitializeComponent();
        }


        public SynchSettingsForm(Document document) : this()
        {
            Document = document;
            // Has to run before updateUI, which sets CollapseMode.SelectedIndex and needs the list
            // items to be there.
            ExportSettingsDialog.FillList(CollapseMode, ExportSettingsDialog.CollapseKeys);
            versionLabel.Text = ExporterApp.GetCurrentVersion();
            updateTexts();
            updateUI();
            // Set last, so the CheckedChanged and TextChanged events raised while updateUI fills
            // the controls do not reset the history.
            useModelSettings = true;
            TriggerChanged = true;
        }

        void updateUI()
        {
            ExportSettings Options = global::Export.ExportSettingsStore.GetCurrentSettings();

            optimiseCheckBox.Checked = Options.ExportDetail == ExportSettings.DetailLevel.Optimized;
            useFullUVCheckBox.Checked = Options.UseFullUV;
            useTMMaterialCheckBox.Checked = Options.GetSyncTMMaterial();
            useTMObjectCheckBox.Checked = Options.GetSyncTMObject();
            exportBimCheckBox.Checked = Options.GetBimInfo();
            excludeSmallObjectsCheckBox.Checked = Options.ExcludeSmallObjects;
            minimalSizeMeterTextBox.Enabled = excludeSmallObjectsCheckBox.Checked;
            minimalSizeInchTextBox.Enabled = excludeSmallObjectsCheckBox.Checked;
            excludeMEPCheckBox.Checked = Options.GetExcludeMEP();
            // List indexes sit one below the enum values, and writeSettings adds the 1 back. For
            // example, enum value 3 selects index 2. Any value below 1 is clamped to index 0,
            // which is then written back as 1.
            int m = (int)Options.CollapseMode - 1;
            if (m < 0)
                m = 0;
            CollapseMode.SelectedIndex = m;
            // BIM export is enabled only when the third collapse entry is selected.
            exportBimCheckBox.Enabled = CollapseMode.SelectedIndex == 2;
            portTextBox.Text = Options.GetSynchPort().ToString();

            try
            {
                float meterValue = Options.GetMinimalSize();
                // Replacing the comma lets the text parse with the invariant culture even when the
                // current culture prints a comma, for example "0,2" becomes 0.2.
                float value = Convert.ToSingle(meterValue.ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                minimalSizeMeterTextBox.Text = value.ToString("0.0000");
                // 3.93700787 × 10 ≈ 39.37 inches per meter, so 0.2 m is shown as 7.8740.
                minimalSizeInchTextBox.Text = (3.93700787 * value * 10d).ToString("0.0000");
            }
            catch (Exception e) { Diagnostics2.Logger.LogException("UpdateUI", e); }
        }

        void updateTexts()
        {
            translateControls(this);
            // translateControls walks only the child controls, so the form's own title is
            // translated here from its Tag, which _InitializeComponent sets.
            this.Text = Localization.Localizer.GetLocalizedString(this.Tag.ToString());

            // Counts of the document's recorded added, modified and deleted elements, shown in the
            // hidden debug group.
            int added = EventManager.GetAddedElements(Document).Count;
            int modified = EventManager.GetModifiedElements(Document).Count;
            int deleted = EventManager.GetDeletedElements(Document).Count;
            historyLabel.Text = Localization.Localizer.GetLocalizedString("DLG_SETTINGS_ADDED")
                + ": " + added
                + "     " + Localization.Localizer.GetLocalizedString("DLG_SETTINGS_MODIFIED")
                + ": " + modified
                + "     " + Localization.Localizer.GetLocalizedString("DLG_SETTINGS_REMOVED")
                + ": " + deleted;
            languageComboBox.Items.Clear();
        }

        /// <summary>
        /// Walks the control tree depth first, so controls inside tab pages and group boxes are
        /// translated too. Controls with no Tag or an empty Tag keep their designer text.
        /// </summary>
        internal static void translateControls(Control control)
        {
            foreach (Control c in control.Controls)
            {
                if (c.Tag != null && !string.IsNullOrEmpty(c.Tag.ToString()))
                    c.Text = Localization.Localizer.GetLocalizedString(c.Tag.ToString());
                translateControls(c);
            };
        }

		protected override bool  ProcessCmdKey(ref Message msg, Keys keyData)
		{
			 if (keyData == Keys.Escape)
             {
                    // Closing raises FormClosing, which writes the settings, and returning true
                    // stops further handling of Escape.
                    this.Close();
                    return true;
             }
            return base.ProcessCmdKey(ref msg, keyData);
		}

        private void minimalSizeMeter_TextChanged(object sender, EventArgs e)
        {
            if (!TriggerChanged)
                return;
            // Does nothing until construction has finished, so the value loaded by updateUI does
            // not reset the history.
            if (!useModelSettings)
                return;
            resetHistory();
            updateSizeInch();
        }

        private void minimalSizeInch_TextChanged(object sender, EventArgs e)
        {
            if (!TriggerChanged)
                return;
            if (!useModelSettings)
                return;
            resetHistory();
            updateSizeMeter();
        }


        private void seeMoreButton_Click(object sender, EventArgs e)
        {
            // Shown modally and disposed once it returns.
            DetailedHistoryForm h = new DetailedHistoryForm(Document);
            h.ShowDialog(this);
            h.Dispose();
        }

        private void forceSynchButton_Click(object sender, EventArgs e)
        {
            resetHistory();
        }

		/// <summary>
		/// After a settings change, this clears the document's recorded history and its cache
		/// entry, and shows "-" because the counts no longer apply.
		/// </summary>
		private void resetHistory()
        {
            EventManager.FlushDocumentHistory(Document, true);
            global::Application.DocumentCache.GetInstance().RemoveDocument(Document);
            historyLabel.Text = "-";
        }

        /// <summary>
        /// Builds the layout. The Tag of each control is the localization key used by
        /// translateControls. The debug group and the language controls start hidden.
        /// </summary>
        void _InitializeComponent()
        {
            this.versionLabel = new System.Windows.Forms.Label();
            this.settingsTabControl = new System.Windows.Forms.TabControl();
            this.synchTabPage = new System.Windows.Forms.TabPage();
            this.resetToFactoryButton = new System.Windows.Forms.Button();
            this.saveAsDefaultsButton = new System.Windows.Forms.Button();
            this.optimizationGroupBox = new System.Windows.Forms.GroupBox();
            this.useFullUVCheckBox = new System.Windows.Forms.CheckBox();
            this.excludeSmallObjectsCheckBox = new System.Windows.Forms.CheckBox();
            this.optimiseCheckBox = new System.Windows.Forms.CheckBox();
            this.meterLabel = new System.Windows.Forms.Label();
            this.inchLabel = new System.Windows.Forms.Label();
            this.minimalSizeMeterTextBox = new System.Windows.Forms.TextBox();
            this.minimalSizeInchTextBox = new System.Windows.Forms.TextBox();
            this.substitutionGroupBox = new System.Windows.Forms.GroupBox();
            this.useTMObjectCheckBox = new System.Windows.Forms.CheckBox();
            this.useTMMaterialCheckBox = new System.Windows.Forms.CheckBox();
            this.CollapseMode = new System.Windows.Forms.ComboBox();
            this.collapseLabel = new System.Windows.Forms.Label();
            this.exportBimCheckBox = new System.Windows.Forms.CheckBox();
            this.miscTabPage = new System.Windows.Forms.TabPage();
            this.portLabel = new System.Windows.Forms.Label();
            this.debugGroupBox = new System.Windows.Forms.GroupBox();
            this.forceSynchButton = new System.Windows.Forms.Button();
            this.seeMoreButton = new System.Windows.Forms.Button();
            this.historyLabel = new System.Windows.Forms.Label();
            this.portTextBox = new System.Windows.Forms.TextBox();
            this.languageComboBox = new System.Windows.Forms.ComboBox();
            this.languageLabel = new System.Windows.Forms.Label();
            this.logoPictureBox = new System.Windows.Forms.PictureBox();
            this.excludeMEPCheckBox = new System.Windows.Forms.CheckBox();
            this.settingsTabControl.SuspendLayout();
            this.synchTabPage.SuspendLayout();
            this.optimizationGroupBox.SuspendLayout();
            this.substitutionGroupBox.SuspendLayout();
            this.miscTabPage.SuspendLayout();
            this.debugGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
            this.SuspendLayout();

            this.versionLabel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.versionLabel.BackColor = System.Drawing.Color.Transparent;
            this.versionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F);
            this.versionLabel.ForeColor = System.Drawing.Color.Black;
            this.versionLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.versionLabel.Location = new System.Drawing.Point(14, 347);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new System.Drawing.Size(172, 18);
            this.versionLabel.TabIndex = 24;
            this.versionLabel.Text = "v0.0";
            this.versionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            this.settingsTabControl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.settingsTabControl.Controls.Add(this.synchTabPage);
            this.settingsTabControl.Controls.Add(this.miscTabPage);
            this.settingsTabControl.Location = new System.Drawing.Point(154, 13);
            this.settingsTabControl.Name = "settingstabControl";
            this.settingsTabControl.SelectedIndex = 0;
            this.settingsTabControl.Size = new System.Drawing.Size(467, 352);
            this.settingsTabControl.TabIndex = 25;

            this.synchTabPage.Controls.Add(this.resetToFactoryButton);
            this.synchTabPage.Controls.Add(this.saveAsDefaultsButton);
            this.synchTabPage.Controls.Add(this.optimizationGroupBox);
            this.synchTabPage.Controls.Add(this.substitutionGroupBox);
            this.synchTabPage.Controls.Add(this.CollapseMode);
            this.synchTabPage.Controls.Add(this.collapseLabel);
            this.synchTabPage.Controls.Add(this.exportBimCheckBox);
            this.synchTabPage.Location = new System.Drawing.Point(4, 22);
            this.synchTabPage.Name = "synchtabPage";
            this.synchTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.synchTabPage.Size = new System.Drawing.Size(459, 326);
            this.synchTabPage.TabIndex = 0;
            this.synchTabPage.Tag = "DLG_SETTINGS_TAB_SYNCH";
            this.synchTabPage.Text = "Synch";
            this.synchTabPage.UseVisualStyleBackColor = true;

            this.resetToFactoryButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.resetToFactoryButton.Location = new System.Drawing.Point(262, 296);
            this.resetToFactoryButton.Name = "ResetToFactorybutton";
            this.resetToFactoryButton.Size = new System.Drawing.Size(138, 23);
            this.resetToFactoryButton.TabIndex = 30;
            this.resetToFactoryButton.Tag = "DLG_SETTINGS_RESET_TO_FACTORY";
            this.resetToFactoryButton.Text = "Reset to Factory";
            this.resetToFactoryButton.UseVisualStyleBackColor = true;
            this.resetToFactoryButton.Click += new System.EventHandler(this.resetToFactoryButton_Click);

            this.saveAsDefaultsButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.saveAsDefaultsButton.Location = new System.Drawing.Point(60, 296);
            this.saveAsDefaultsButton.Name = "SaveAsDefaultsbutton";
            this.saveAsDefaultsButton.Size = new System.Drawing.Size(138, 23);
            this.saveAsDefaultsButton.TabIndex = 29;
            this.saveAsDefaultsButton.Tag = "DLG_SETTINGS_SAVE_AS_DEFAULT";
            this.saveAsDefaultsButton.Text = "Save as Defaults";
            this.saveAsDefaultsButton.UseVisualStyleBackColor = true;
            this.saveAsDefaultsButton.Click += new System.EventHandler(this.saveAsDefaultsButton_Click);

            this.optimizationGroupBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.optimizationGroupBox.Controls.Add(this.excludeMEPCheckBox);
            this.optimizationGroupBox.Controls.Add(this.useFullUVCheckBox);
            this.optimizationGroupBox.Controls.Add(this.excludeSmallObjectsCheckBox);
            this.optimizationGroupBox.Controls.Add(this.optimiseCheckBox);
            this.optimizationGroupBox.Controls.Add(this.meterLabel);
            this.optimizationGroupBox.Controls.Add(this.inchLabel);
            this.optimizationGroupBox.Controls.Add(this.minimalSizeMeterTextBox);
            this.optimizationGroupBox.Controls.Add(this.minimalSizeInchTextBox);
            this.optimizationGroupBox.Location = new System.Drawing.Point(9, 162);
            this.optimizationGroupBox.Name = "groupBox3";
            this.optimizationGroupBox.Size = new System.Drawing.Size(444, 128);
            this.optimizationGroupBox.TabIndex = 28;
            this.optimizationGroupBox.TabStop = false;
            this.optimizationGroupBox.Tag = "DLG_SETTINGS_OPTIMIZATION_GROUP";
            this.optimizationGroupBox.Text = "OPTIMIZATION";

            this.useFullUVCheckBox.Location = new System.Drawing.Point(11, 70);
            this.useFullUVCheckBox.Name = "UseFullUV";
            this.useFullUVCheckBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.useFullUVCheckBox.Size = new System.Drawing.Size(333, 25);
            this.useFullUVCheckBox.TabIndex = 25;
            this.useFullUVCheckBox.Tag = "DLG_SETTINGS_FULLUV";
            this.useFullUVCheckBox.Text = "Fix UV problems";
            this.useFullUVCheckBox.UseVisualStyleBackColor = true;
            this.useFullUVCheckBox.CheckedChanged += new System.EventHandler(this.useFullUVCheckBox_CheckedChanged);

            this.excludeSmallObjectsCheckBox.Location = new System.Drawing.Point(11, 90);
            this.excludeSmallObjectsCheckBox.Name = "ExcludeSmallObjects";
            this.excludeSmallObjectsCheckBox.Size = new System.Drawing.Size(196, 38);
            this.excludeSmallObjectsCheckBox.TabIndex = 24;
            this.excludeSmallObjectsCheckBox.Tag = "DLG_SETTINGS_EXCLUDESMALLOBJECTS";
            this.excludeSmallObjectsCheckBox.Text = "Exclude objects smaller than ";
            this.excludeSmallObjectsCheckBox.UseVisualStyleBackColor = true;
            this.excludeSmallObjectsCheckBox.CheckedChanged += new System.EventHandler(this.excludeSmallObjectsCheckBox_CheckedChanged);

            this.optimiseCheckBox.Location = new System.Drawing.Point(11, 19);
            this.optimiseCheckBox.Name = "OptimisecheckBox";
            this.optimiseCheckBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.optimiseCheckBox.Size = new System.Drawing.Size(333, 25);
            this.optimiseCheckBox.TabIndex = 1;
            this.optimiseCheckBox.Tag = "DLG_SETTINGS_OPTIMISECHECKBOX";
            this.optimiseCheckBox.Text = "Optimize model";
            this.optimiseCheckBox.UseVisualStyleBackColor = true;
            this.optimiseCheckBox.CheckedChanged += new System.EventHandler(this.optimiseCheckBox_CheckedChanged);

            this.meterLabel.BackColor = System.Drawing.Color.Transparent;
            this.meterLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.meterLabel.Location = new System.Drawing.Point(266, 96);
            this.meterLabel.Name = "label2";
            this.meterLabel.Size = new System.Drawing.Size(50, 21);
            this.meterLabel.TabIndex = 20;
            this.meterLabel.Tag = "DLG_SETTINGS_METER";
            this.meterLabel.Text = "Meter";
            this.meterLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            this.inchLabel.BackColor = System.Drawing.Color.Transparent;
            this.inchLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.inchLabel.Location = new System.Drawing.Point(377, 96);
            this.inchLabel.Name = "label3";
            this.inchLabel.Size = new System.Drawing.Size(70, 21);
            this.inchLabel.TabIndex = 21;
            this.inchLabel.Tag = "DLG_SETTINGS_INCH";
            this.inchLabel.Text = "Inch";
            this.inchLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            this.minimalSizeMeterTextBox.Location = new System.Drawing.Point(211, 97);
            this.minimalSizeMeterTextBox.Name = "MinimalSizeMeter";
            this.minimalSizeMeterTextBox.Size = new System.Drawing.Size(52, 20);
            this.minimalSizeMeterTextBox.TabIndex = 17;
            this.minimalSizeMeterTextBox.Text = "0.2";
            this.minimalSizeMeterTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.minimalSizeMeterTextBox.TextChanged += new System.EventHandler(this.minimalSizeMeter_TextChanged);

            this.minimalSizeInchTextBox.Location = new System.Drawing.Point(322, 97);
            this.minimalSizeInchTextBox.Name = "MinimalSizeInch";
            this.minimalSizeInchTextBox.Size = new System.Drawing.Size(52, 20);
            this.minimalSizeInchTextBox.TabIndex = 19;
            this.minimalSizeInchTextBox.Text = "0.2";
            this.minimalSizeInchTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.minimalSizeInchTextBox.TextChanged += new System.EventHandler(this.minimalSizeInch_TextChanged);

            this.substitutionGroupBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.substitutionGroupBox.Controls.Add(this.useTMObjectCheckBox);
            this.substitutionGroupBox.Controls.Add(this.useTMMaterialCheckBox);
            this.substitutionGroupBox.Location = new System.Drawing.Point(9, 66);
            this.substitutionGroupBox.Name = "groupBox2";
            this.substitutionGroupBox.Size = new System.Drawing.Size(444, 90);
            this.substitutionGroupBox.TabIndex = 27;
            this.substitutionGroupBox.TabStop = false;
            this.substitutionGroupBox.Tag = "DLG_SETTINGS_SUBSTITUTE_GROUP";
            this.substitutionGroupBox.Text = "SUBSTITUTION";

            this.useTMObjectCheckBox.Location = new System.Drawing.Point(11, 51);
            this.useTMObjectCheckBox.Name = "UseTMObjectcheckBox";
            this.useTMObjectCheckBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.useTMObjectCheckBox.Size = new System.Drawing.Size(398, 33);
            this.useTMObjectCheckBox.TabIndex = 24;
            this.useTMObjectCheckBox.Tag = "DLG_SETTINGS_USETMOBJECTCHECKBOX";
            this.useTMObjectCheckBox.Text = "Use Twinmotion objects";
            this.useTMObjectCheckBox.UseVisualStyleBackColor = true;
            this.useTMObjectCheckBox.CheckedChanged += new System.EventHandler(this.useTMObjectCheckBox_CheckedChanged);

            this.useTMMaterialCheckBox.Location = new System.Drawing.Point(11, 19);
            this.useTMMaterialCheckBox.Name = "UseTMMaterialcheckBox";
            this.useTMMaterialCheckBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.useTMMaterialCheckBox.Size = new System.Drawing.Size(398, 33);
            this.useTMMaterialCheckBox.TabIndex = 23;
            this.useTMMaterialCheckBox.Tag = "DLG_SETTINGS_USETMMATERIALCHECKBOX";
            this.useTMMaterialCheckBox.Text = "Use Twinmotion materials";
            this.useTMMaterialCheckBox.UseVisualStyleBackColor = true;
            this.useTMMaterialCheckBox.CheckedChanged += new System.EventHandler(this.useTMMaterialCheckBox_CheckedChanged);

            this.CollapseMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CollapseMode.DropDownWidth = 160;
            this.CollapseMode.FormattingEnabled = true;
            this.CollapseMode.Location = new System.Drawing.Point(125, 10);
            this.CollapseMode.Name = "CollapseMode";
            this.CollapseMode.Size = new System.Drawing.Size(153, 21);
            this.CollapseMode.TabIndex = 25;
            this.CollapseMode.SelectedIndexChanged += new System.EventHandler(this.CollapseMode_SelectedIndexChanged);

            this.collapseLabel.BackColor = System.Drawing.Color.Transparent;
            this.collapseLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.collapseLabel.Location = new System.Drawing.Point(17, 3);
            this.collapseLabel.Name = "label6";
            this.collapseLabel.Size = new System.Drawing.Size(102, 33);
            this.collapseLabel.TabIndex = 26;
            this.collapseLabel.Tag = "DLG_EXPORT_COLLAPSE";
            this.collapseLabel.Text = "Collapse";
            this.collapseLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            this.exportBimCheckBox.Location = new System.Drawing.Point(20, 39);
            this.exportBimCheckBox.Name = "ExportBimcheckBox";
            this.exportBimCheckBox.Size = new System.Drawing.Size(191, 21);
            this.exportBimCheckBox.TabIndex = 2;
            this.exportBimCheckBox.Tag = "DLG_SETTINGS_EXPORTBIMCHECKBOX";
            this.exportBimCheckBox.Text = "Export BIM Data";
            this.exportBimCheckBox.UseVisualStyleBackColor = true;
            this.exportBimCheckBox.CheckedChanged += new System.EventHandler(this.exportBimCheckBox_CheckedChanged);

            this.miscTabPage.Controls.Add(this.portLabel);
            this.miscTabPage.Controls.Add(this.debugGroupBox);
            this.miscTabPage.Controls.Add(this.portTextBox);
            this.miscTabPage.Location = new System.Drawing.Point(4, 22);
            this.miscTabPage.Name = "misctabPage";
            this.miscTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.miscTabPage.Size = new System.Drawing.Size(459, 326);
            this.miscTabPage.TabIndex = 1;
            this.miscTabPage.Tag = "DLG_SETTINGS_TAB_GENERAL";
            this.miscTabPage.Text = "Misc";
            this.miscTabPage.UseVisualStyleBackColor = true;

            this.portLabel.BackColor = System.Drawing.Color.Transparent;
            this.portLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.portLabel.Location = new System.Drawing.Point(13, 16);
            this.portLabel.Name = "portlabel";
            this.portLabel.Size = new System.Drawing.Size(170, 18);
            this.portLabel.TabIndex = 18;
            this.portLabel.Tag = "DLG_SETTINGS_PORT";
            this.portLabel.Text = "Port de communication";
            this.portLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            this.debugGroupBox.Controls.Add(this.forceSynchButton);
            this.debugGroupBox.Controls.Add(this.seeMoreButton);
            this.debugGroupBox.Controls.Add(this.historyLabel);
            this.debugGroupBox.Location = new System.Drawing.Point(9, 242);
            this.debugGroupBox.Name = "groupBox1";
            this.debugGroupBox.Size = new System.Drawing.Size(424, 44);
            this.debugGroupBox.TabIndex = 22;
            this.debugGroupBox.TabStop = false;
            this.debugGroupBox.Text = "DEBUG";
            this.debugGroupBox.Visible = false;

            this.forceSynchButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.forceSynchButton.Location = new System.Drawing.Point(317, 15);
            this.forceSynchButton.Name = "forceSynchbutton";
            this.forceSynchButton.Size = new System.Drawing.Size(97, 20);
            this.forceSynchButton.TabIndex = 24;
            this.forceSynchButton.Text = "Resynch!";
            this.forceSynchButton.UseVisualStyleBackColor = true;
            this.forceSynchButton.Click += new System.EventHandler(this.forceSynchButton_Click);

            this.seeMoreButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.seeMoreButton.Location = new System.Drawing.Point(10, 16);
            this.seeMoreButton.Name = "seeMorebutton";
            this.seeMoreButton.Size = new System.Drawing.Size(94, 20);
            this.seeMoreButton.TabIndex = 23;
            this.seeMoreButton.Text = "Infos...";
            this.seeMoreButton.UseVisualStyleBackColor = true;
            this.seeMoreButton.Click += new System.EventHandler(this.seeMoreButton_Click);

            this.historyLabel.Location = new System.Drawing.Point(17, 16);
            this.historyLabel.Name = "historylabel";
            this.historyLabel.Size = new System.Drawing.Size(356, 19);
            this.historyLabel.TabIndex = 13;
            this.historyLabel.Text = "Added -    Modified -   Deleted -";
            this.historyLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            this.portTextBox.Location = new System.Drawing.Point(200, 16);
            this.portTextBox.Name = "porttextBox";
            this.portTextBox.Size = new System.Drawing.Size(52, 20);
            this.portTextBox.TabIndex = 19;
            this.portTextBox.Text = "4767";
            this.portTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.portTextBox.TextChanged += new System.EventHandler(this.portTextBox_TextChanged);

            this.languageComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.languageComboBox.FormattingEnabled = true;
            this.languageComboBox.Items.AddRange(new object[] {
            "English",
            "German",
            "French",
            "Portuguese",
            "Chinese"});
            this.languageComboBox.Location = new System.Drawing.Point(16, 215);
            this.languageComboBox.Name = "LanguagecomboBox";
            this.languageComboBox.Size = new System.Drawing.Size(118, 21);
            this.languageComboBox.TabIndex = 0;
            this.languageComboBox.Visible = false;
            this.languageComboBox.SelectedIndexChanged += new System.EventHandler(this.languageComboBox_SelectedIndexChanged);

            this.languageLabel.BackColor = System.Drawing.Color.Transparent;
            this.languageLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.languageLabel.Location = new System.Drawing.Point(42, 191);
            this.languageLabel.Name = "Language";
            this.languageLabel.Size = new System.Drawing.Size(68, 21);
            this.languageLabel.TabIndex = 18;
            this.languageLabel.Tag = "DLG_SETTINGS_LANGUAGE";
            this.languageLabel.Text = "Language";
            this.languageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.languageLabel.Visible = false;

            this.logoPictureBox.BackgroundImage = global::Melravan.TwinMotion.Revit.Properties.Resources.LogoTwinmotionImage;
            this.logoPictureBox.BackgroundImageLayout = ImageLayout.Stretch;
            this.logoPictureBox.Location = new System.Drawing.Point(5, 13);
            this.logoPictureBox.Name = "pictureBox1";
            this.logoPictureBox.Size = new System.Drawing.Size(142, 142);
            this.logoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.logoPictureBox.TabIndex = 26;
            this.logoPictureBox.TabStop = false;

            this.excludeMEPCheckBox.Location = new System.Drawing.Point(11, 44);
            this.excludeMEPCheckBox.Name = "ExcludeMEPcheckBox";
            this.excludeMEPCheckBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.excludeMEPCheckBox.Size = new System.Drawing.Size(333, 25);
            this.excludeMEPCheckBox.TabIndex = 26;
            this.excludeMEPCheckBox.Tag = "DLG_SETTINGS_EXCLUDEMEPCHECKBOX";
            this.excludeMEPCheckBox.Text = "Exclude MEP famillies";
            this.excludeMEPCheckBox.UseVisualStyleBackColor = true;
            this.excludeMEPCheckBox.CheckedChanged += new System.EventHandler(this.excludeMEPCheckBox_CheckedChanged);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(623, 366);
            this.Controls.Add(this.logoPictureBox);
            this.Controls.Add(this.settingsTabControl);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.languageComboBox);
            this.Controls.Add(this.languageLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "SynchSettingsForm";
            this.Tag = "DLG_SETTINGS_TITLE";
            this.Text = "Settings";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SynchSettingsForm_FormClosing);
            this.settingsTabControl.ResumeLayout(false);
            this.synchTabPage.ResumeLayout(false);
            this.optimizationGroupBox.ResumeLayout(false);
            this.optimizationGroupBox.PerformLayout();
            this.substitutionGroupBox.ResumeLayout(false);
            this.miscTabPage.ResumeLayout(false);
            this.miscTabPage.PerformLayout();
            this.debugGroupBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
            this.ResumeLayout(false);

        }

        private void languageComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The substitution, BIM, MEP, optimization and collapse handlers all follow the same
        /// pattern: once loading is done, any change resets the history.
        /// </summary>
        private void useTMMaterialCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            if (!useModelSettings)
                return;
            resetHistory();
        }

        private void useTMObjectCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            if (!useModelSettings)
                return;
            resetHistory();
        }

        private void exportBimCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            if (!useModelSettings)
                return;
            resetHistory();
        }

        private void excludeMEPCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            if (!useModelSettings)
                return;
            resetHistory();
        }

		private void useFullUVCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
		}

        private void portTextBox_TextChanged(object sender, System.EventArgs e)
        {
            if (!useModelSettings)
                return;
            // A port change runs this cleanup instead of resetHistory.
            DalnoRo.Framework.Mootools.ViewCleaner.CleanUp();
        }

        /// <summary>
        /// Copies every control into the shared current-settings object. When apply is true, the
        /// store is also saved.
        /// </summary>
        void writeSettings(bool apply)
        {
            ExportSettings options = global::Export.ExportSettingsStore.GetCurrentSettings();
            options.ExportDetail = optimiseCheckBox.Checked ? ExportSettings.DetailLevel.Optimized : ExportSettings.DetailLevel.Full;
            options.UseFullUV = useFullUVCheckBox.Checked;
            options.SetSyncTMMaterial(useTMMaterialCheckBox.Checked);
            options.SetSyncTMObject(useTMObjectCheckBox.Checked);
            options.SetBimInfo(exportBimCheckBox.Checked);
            options.ExcludeSmallObjects = excludeSmallObjectsCheckBox.Checked;
            // Reverses the index mapping done in updateUI.
            options.CollapseMode = (ExportSettings.CollapseOption)(CollapseMode.SelectedIndex + 1);
            options.SetExcludeMEP(excludeMEPCheckBox.Checked);

            int port = -1;
            // TryParse leaves 0 on failure, so the port is changed only for text that parses to a
            // positive number.
            int.TryParse(this.portTextBox.Text, out port);
            if (port > 0)
                options.SetSynchPort(port);

            float f = 0.2f;
            string text = minimalSizeMeterTextBox.Text.Replace(",", ".");
            // Tries the invariant culture first, then the current culture. If both fail, the
            // stored size stays unchanged. Only the meter box is read, because the inch box just
            // mirrors it.
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out f) || float.TryParse(text, out f))
                options.SetMinimalSize(f);

            if (apply)
                global::Export.ExportSettingsStore.SaveCurrentSettings();
        }

        private void SynchSettingsForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Updates the in-memory settings only and does not save the store.
            this.writeSettings(false);
        }

        private void updateSizeMeter()
        {
            TriggerChanged = false;
            try
            {
                float f = System.Convert.ToSingle(minimalSizeInchTextBox.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                // 0.0254 m per inch, so 7.874 in gives 0.2000 m.
                minimalSizeMeterTextBox.Text = (0.25400000025908 * f / 10d).ToString("0.0000");
            }
            catch (Exception e) { Diagnostics2.Logger.LogException("MinimalSizeInch_TextChanged", e); }

            // Turned back on even if parsing failed, because the catch does not return.
            TriggerChanged = true;
        }

        private void updateSizeInch()
        {
            TriggerChanged = false;
            try
            {

                float f = System.Convert.ToSingle(minimalSizeMeterTextBox.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                minimalSizeInchTextBox.Text = (3.93700787 * f * 10d).ToString("0.0000");

            }
            catch (Exception e) { Diagnostics2.Logger.LogException("MinimalSizeMeter_TextChanged", e); }
            TriggerChanged = true;
        }

        private void resetToFactoryButton_Click(object sender, EventArgs e)
        {
            // updateUI runs with both guards on here, so each control whose value changes raises
            // its handler and resets the history.
            global::Export.ExportSettingsStore.ResetCurrentSettings();
            updateUI();
        }

        private void CollapseMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!useModelSettings)
                return;
            resetHistory();

            exportBimCheckBox.Enabled = CollapseMode.SelectedIndex == 2;
        }

        private void excludeSmallObjectsCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            // Runs before the guard, so the enabled state also follows the checkbox while updateUI
            // loads it.
            minimalSizeMeterTextBox.Enabled = excludeSmallObjectsCheckBox.Checked;
            minimalSizeInchTextBox.Enabled = excludeSmallObjectsCheckBox.Checked;
            if (!useModelSettings)
                return;
            resetHistory();
        }

        private void saveAsDefaultsButton_Click(object sender, EventArgs e)
        {
            writeSettings(true);
        }

        private void optimiseCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!useModelSettings)
                return;
            resetHistory();

        }
		/// <summary>
		/// Releases the designer components container, then the form's own resources.
		/// </summary>
		protected override void  Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

        private System.Windows.Forms.Label versionLabel;
        private System.Windows.Forms.TabControl settingsTabControl;
        private System.Windows.Forms.TabPage synchTabPage;
        private System.Windows.Forms.GroupBox debugGroupBox;
        private System.Windows.Forms.Button forceSynchButton;
        private System.Windows.Forms.Button seeMoreButton;
        private System.Windows.Forms.Label historyLabel;
        private System.Windows.Forms.ComboBox languageComboBox;
        private System.Windows.Forms.Label meterLabel;
        private System.Windows.Forms.CheckBox useTMMaterialCheckBox;
        private System.Windows.Forms.TextBox minimalSizeInchTextBox;
        private System.Windows.Forms.CheckBox exportBimCheckBox;
        private System.Windows.Forms.CheckBox optimiseCheckBox;
        private System.Windows.Forms.TextBox minimalSizeMeterTextBox;
        private System.Windows.Forms.Label languageLabel;
        private System.Windows.Forms.Label inchLabel;
        private System.Windows.Forms.TabPage miscTabPage;
        private System.Windows.Forms.Label portLabel;
        private System.Windows.Forms.TextBox portTextBox;
        private System.Windows.Forms.CheckBox excludeSmallObjectsCheckBox;
        public System.Windows.Forms.ComboBox CollapseMode;
        private System.Windows.Forms.Label collapseLabel;
        private System.Windows.Forms.PictureBox logoPictureBox;
        private System.Windows.Forms.GroupBox optimizationGroupBox;
        private System.Windows.Forms.GroupBox substitutionGroupBox;
        private System.Windows.Forms.CheckBox useTMObjectCheckBox;
        private System.Windows.Forms.Button resetToFactoryButton;
        private System.Windows.Forms.Button saveAsDefaultsButton;
        private System.Windows.Forms.CheckBox useFullUVCheckBox;
        private System.Windows.Forms.CheckBox excludeMEPCheckBox;
	}
}
