namespace SynoFen
{
    partial class Form_License
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBoxLicense = new System.Windows.Forms.TextBox();
            this.buttonAgree = new System.Windows.Forms.Button();
            this.buttonDisagree = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBoxLicense
            // 
            this.textBoxLicense.Location = new System.Drawing.Point(12, 12);
            this.textBoxLicense.Multiline = true;
            this.textBoxLicense.Name = "textBoxLicense";
            this.textBoxLicense.ReadOnly = true;
            this.textBoxLicense.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxLicense.Size = new System.Drawing.Size(560, 300);
            this.textBoxLicense.TabIndex = 2;
            // 
            // buttonAgree
            // 
            this.buttonAgree.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonAgree.Location = new System.Drawing.Point(416, 326);
            this.buttonAgree.Name = "buttonAgree";
            this.buttonAgree.Size = new System.Drawing.Size(75, 23);
            this.buttonAgree.TabIndex = 0;
            this.buttonAgree.Text = "Agree";
            this.buttonAgree.UseVisualStyleBackColor = true;
            // 
            // buttonDisagree
            // 
            this.buttonDisagree.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonDisagree.Location = new System.Drawing.Point(497, 326);
            this.buttonDisagree.Name = "buttonDisagree";
            this.buttonDisagree.Size = new System.Drawing.Size(75, 23);
            this.buttonDisagree.TabIndex = 1;
            this.buttonDisagree.Text = "Disagree";
            this.buttonDisagree.UseVisualStyleBackColor = true;
            // 
            // Form_License
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonDisagree;
            this.ClientSize = new System.Drawing.Size(584, 361);
            this.Controls.Add(this.textBoxLicense);
            this.Controls.Add(this.buttonAgree);
            this.Controls.Add(this.buttonDisagree);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_License";
            this.ShowInTaskbar = false;
            this.Text = "Software License Agreement";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox textBoxLicense;
        private System.Windows.Forms.Button buttonAgree;
        private System.Windows.Forms.Button buttonDisagree;
    }
}
