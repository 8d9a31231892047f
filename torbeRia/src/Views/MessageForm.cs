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
        private CheckBox checkBox1;
        private PictureBox pictureBox1;
        private Label label1;
        private Button button1;

        /// <summary>
        /// Still readable after Close, since the control keeps its state until the form is
        /// disposed.
        /// </summary>
        public bool ReturnCheckedValue => checkBox1.Checked;

        public MessageForm(string errorMessage, string title, string checkBoxText, MessageBoxIcon messageBoxIconType)
        {
            InitializeComponent();
            // These calls follow InitializeComponent, so they act on the form's own size.
            CenterToScreen();
            WindowState = FormWindowState.Normal;
            BringToFront();
            Focus();

            // Must follow InitializeComponent, which sets Text to a fixed value that this
            // overrides.
            Text = title;
            label1.Text = errorMessage;
            checkBox1.Text = checkBoxText;

            SetIcon(messageBoxIconType);
        }

        private void SetIcon(MessageBoxIcon messageBoxIconType)
        {
            switch (messageBoxIconType)
            {
                // None and any unlisted value both clear the image, leaving the icon area blank.
                case MessageBoxIcon.None:
                    pictureBox1.Image = null;
                    break;
                
                case MessageBoxIcon.Hand:
                    pictureBox1.Image = SystemIcons.Error.ToBitmap();
                    break;
                
                case MessageBoxIcon.Question:
                    pictureBox1.Image = SystemIcons.Question.ToBitmap();
                    break;
                
                case MessageBoxIcon.Exclamation:
                    pictureBox1.Image = SystemIcons.Warning.ToBitmap();
                    break;
               
                case MessageBoxIcon.Asterisk:
                    pictureBox1.Image = SystemIcons.Information.ToBitmap();
                    break;
                
                default:
                    pictureBox1.Image = null;
                    break;
            }
        }

        private void OnOkClick(object sender, System.EventArgs e)
        {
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

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(MessageForm));
            checkBox1 = new CheckBox();
            pictureBox1 = new PictureBox();
            label1 = new Label();
            button1 = new Button();
            ((ISupportInitialize) pictureBox1).BeginInit();
            SuspendLayout();
            // 
            // checkBox1
            // 
            checkBox1.AutoSize = true;
            checkBox1.Location = new Point(21, 85);
            checkBox1.Name = ca.cr.bW();
            checkBox1.Size = new Size(15, 14);
            checkBox1.TabIndex = 0;
            checkBox1.UseVisualStyleBackColor = true;
            // 
            // pictureBox1
            // 
            pictureBox1.Location = new Point(21, 12);
            pictureBox1.Name = ca.cr.bw();
            pictureBox1.Size = new Size(50, 50);
            pictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;
            pictureBox1.TabIndex = 1;
            pictureBox1.TabStop = false;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(75, 23);
            label1.Name = ca.cr.bX();
            label1.Size = new Size(0, 13);
            label1.TabIndex = 2;
            // 
            // button1
            // 
            button1.Location = new Point(292, 55);
            button1.Name = ca.cr.bx();
            button1.Size = new Size(97, 33);
            button1.TabIndex = 3;
            button1.Text = ca.cr.bY();
            button1.UseVisualStyleBackColor = true;
            button1.Click += OnOkClick;
            // 
            // MessageForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(416, 113);
            Controls.Add(button1);
            Controls.Add(label1);
            Controls.Add(pictureBox1);
            Controls.Add(checkBox1);
            Icon = (Icon) resources.GetObject(ca.cr.by());
            Name = ca.cr.bZ();
            Text = ca.cr.bZ();
            TopMost = true;
            ((ISupportInitialize) pictureBox1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
