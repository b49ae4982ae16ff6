/*
 * Shows a small WinForms window with one message and an OK button that closes it. The constructor
 * always replaces the title, message and button text set in InitializeComponent with strings from
 * the resource loader.
 */
using System;
using System.Windows.Forms;

namespace ZenviBex
{

	public class ModelessMessageDialog : System.Windows.Forms.Form
	{

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.Button btnOK;

		/// <summary>
		/// A null message shows the IDS_DIALOG_MESSAGE_AGENT_NOW_RUNNING resource string; any other
		/// value, even an empty string, is shown as given.
		/// </summary>
		public ModelessMessageDialog(string sMessage = null)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // replace strings from resource file
            StringResourceLoader.StringLoader LanguageResourceManager = new StringResourceLoader.StringLoader();
            this.Text = LanguageResourceManager.GetString("IDS_OBREFEN_PRINT_TITLE");
            if (sMessage != null)
            {
                this.lblMessage.Text = sMessage;
            }
            else
            {
                this.lblMessage.Text = LanguageResourceManager.GetString("IDS_DIALOG_MESSAGE_AGENT_NOW_RUNNING");
            }
            this.btnOK.Text = LanguageResourceManager.GetString("IDS_OK");
		}

	    private void OK_btn_Click(object sender, EventArgs e)
	    {
	        Close();
	    }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModelessMessageDialog));
            this.lblMessage = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.AutoEllipsis = true;
            this.lblMessage.AutoSize = true;
            this.lblMessage.Location = new System.Drawing.Point(12, 9);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(330, 13);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.Text = "Obrefen Print is running and ready to print jobs from your mobile device.";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(141, 62);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.OK_btn_Click);
            // 
            // ModelessMessageDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(357, 97);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lblMessage);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ModelessMessageDialog";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
