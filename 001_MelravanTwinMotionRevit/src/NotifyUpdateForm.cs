/*
 * A fixed-size dialog built in code that shows an information icon, a localized message and a
 * clickable link; ApplyUpdateInfo fills the texts before it is shown, and a click on the link
 * hands the stored url to Process.Start.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Diagnostics2;
using Localization;

namespace Melravan.TwinMotion.Revit
{
    /// <summary>
    /// Tells that another version of the add-in is published, with its download link.
    /// </summary>
    public class NotifyUpdateForm : Form
    {
        private PictureBox iconPictureBox;
        private Label messageLabel;
        private LinkLabel downloadLinkLabel;
        private Button okButton;

        public NotifyUpdateForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the localized message of the key, followed by the version, and the download link.
        /// </summary>
        internal void ApplyUpdateInfo(string messageKey, string version, string url)
        {
            Text = Localizer.GetLocalizedString("DLG_NOTIFY_TITLE");
            // The version is appended after a space only when it is non-empty: message text "X"
            // with version "2.1" gives "X 2.1", while a null or empty version leaves the message
            // alone.
            messageLabel.Text = Localizer.GetLocalizedString(messageKey) + (string.IsNullOrEmpty(version) ? "" : " " + version);
            downloadLinkLabel.Text = url;
            // The url is also kept in Tag because the click handler starts the process from Tag,
            // not from the label text.
            downloadLinkLabel.Tag = url;
            okButton.Text = Localizer.GetLocalizedString("DLG_OK");
        }

        private void downloadLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start((string)downloadLinkLabel.Tag);
            }
            catch (Exception ex)
            {
                // A failure to open the link is only logged, and the dialog stays open.
                Logger.LogException("NotifyUpdateForm linkLabel", ex);
            }
        }

        private void InitializeComponent()
        {
            iconPictureBox = new PictureBox();
            messageLabel = new Label();
            downloadLinkLabel = new LinkLabel();
            okButton = new Button();
            SuspendLayout();

            iconPictureBox.Image = Properties.Resources.InformationSignImage;
            iconPictureBox.Location = new Point(12, 12);
            iconPictureBox.Size = new Size(48, 48);
            iconPictureBox.SizeMode = PictureBoxSizeMode.StretchImage;

            messageLabel.Location = new Point(72, 12);
            messageLabel.Size = new Size(300, 48);
            messageLabel.Name = "messageLabel";

            downloadLinkLabel.Location = new Point(72, 66);
            downloadLinkLabel.Size = new Size(300, 20);
            downloadLinkLabel.Name = "downloadLinkLabel";
            downloadLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(downloadLinkLabel_LinkClicked);

            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(297, 96);
            okButton.Size = new Size(75, 23);
            okButton.Name = "okButton";
            okButton.Text = "OK";

            AcceptButton = okButton;
            ClientSize = new Size(384, 131);
            Controls.Add(iconPictureBox);
            Controls.Add(messageLabel);
            Controls.Add(downloadLinkLabel);
            Controls.Add(okButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "NotifyUpdateForm";
            StartPosition = FormStartPosition.CenterScreen;
            ResumeLayout(false);
        }
    }
}
