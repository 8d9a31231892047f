/*
 * Shows a dialog with a title, a message, an icon and a checkbox, plus one button that closes it
 * with an OK result. The constructor builds the controls, then fills in the caller's title,
 * message and checkbox text and picks the icon. After the button closes the form, the checkbox
 * state stays readable.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace torbeRia.Views
{
    /// <summary>
    /// Modal message dialog that stays on top; the caller shows it, then reads ReturnCheckedValue
    /// once it has closed.
    /// </summary>
    public class MessageForm : Form
    {
        private IContainer components;
        private CheckBox optionCheckBox;
        private PictureBox iconPictureBox;
        private Label messageLabel;
        private Button okButton;

        /// <summary>
        /// Still readable after Close, since the control keeps its state until the form is
        /// disposed.
        /// </summary>
        public bool ReturnCheckedValue => optionCheckBox.Checked;

        public MessageForm(string errorMessage, string title, string checkBoxText, MessageBoxIcon messageBoxIconType)
        {
            InitializeComponent();
            // These calls follow InitializeComponent, so they act on the form's own size.
            CenterToScreen();
            // Set explicitly so the dialog opens neither minimized nor maximized.
            WindowState = FormWindowState.Normal;
            BringToFront();
            Focus();

            // Must follow InitializeComponent, which sets Text to a fixed value that this
            // overrides.
            Text = title;
            messageLabel.Text = errorMessage;
            optionCheckBox.Text = checkBoxText;

            SetIcon(messageBoxIconType);
        }

        /// <summary>
        /// Hand maps to the error icon, Exclamation to warning and Asterisk to information. Error,
        /// Warning and Information share numeric values with these enum members, so they reach the
        /// same cases.
        /// </summary>
        private void SetIcon(MessageBoxIcon messageBoxIconType)
        {
            switch (messageBoxIconType)
            {
                // None and any unlisted value both clear the image, leaving the icon area blank.
                case MessageBoxIcon.None:
                    iconPictureBox.Image = null;
                    break;
                
                case MessageBoxIcon.Hand:
                    iconPictureBox.Image = SystemIcons.Error.ToBitmap();
                    break;
                
                case MessageBoxIcon.Question:
                    iconPictureBox.Image = SystemIcons.Question.ToBitmap();
                    break;
                
                case MessageBoxIcon.Exclamation:
                    iconPictureBox.Image = SystemIcons.Warning.ToBitmap();
                    break;
               
                case MessageBoxIcon.Asterisk:
                    iconPictureBox.Image = SystemIcons.Information.ToBitmap();
                    break;
                
                default:
                    iconPictureBox.Image = null;
                    break;
            }
        }

        private void OnOkClick(object sender, System.EventArgs e)
        {
            // Set before Close so a caller reading the result gets OK for this button.
            DialogResult = DialogResult.OK;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            // Child controls are disposed by base.Dispose; components holds only non-control
            // components.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the four controls at fixed points in a 416 by 113 client area and wires Click to
        /// OnOkClick. The label and checkbox size themselves to their text, and the picture box
        /// resizes to fit its image.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(MessageForm));
            optionCheckBox = new CheckBox();
            iconPictureBox = new PictureBox();
            messageLabel = new Label();
            okButton = new Button();
            ((ISupportInitialize) iconPictureBox).BeginInit();
            SuspendLayout();
            // 
            // optionCheckBox
            // 
            optionCheckBox.AutoSize = true;
            optionCheckBox.Location = new Point(21, 85);
            optionCheckBox.Name = ca.cr.bW();
            optionCheckBox.Size = new Size(15, 14);
            optionCheckBox.TabIndex = 0;
            optionCheckBox.UseVisualStyleBackColor = true;
            // 
            // iconPictureBox
            // 
            iconPictureBox.Location = new Point(21, 12);
            iconPictureBox.Name = ca.cr.bw();
            iconPictureBox.Size = new Size(50, 50);
            iconPictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
            iconPictureBox.TabIndex = 1;
            iconPictureBox.TabStop = false;
            // 
            // messageLabel
            // 
            messageLabel.AutoSize = true;
            messageLabel.Location = new Point(75, 23);
            messageLabel.Name = ca.cr.bX();
            messageLabel.Size = new Size(0, 13);
            messageLabel.TabIndex = 2;
            // 
            // okButton
            // 
            okButton.Location = new Point(292, 55);
            okButton.Name = ca.cr.bx();
            okButton.Size = new Size(97, 33);
            okButton.TabIndex = 3;
            okButton.Text = ca.cr.bY();
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += OnOkClick;
            // 
            // MessageForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(416, 113);
            Controls.Add(okButton);
            Controls.Add(messageLabel);
            Controls.Add(iconPictureBox);
            Controls.Add(optionCheckBox);
            Icon = (Icon) resources.GetObject(ca.cr.by());
            Name = ca.cr.bZ();
            Text = ca.cr.bZ();
            TopMost = true;
            ((ISupportInitialize) iconPictureBox).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
