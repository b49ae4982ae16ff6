namespace JALLAVIK_Excel_Print {
    partial class ExcelPrint {
    	private void InitializeComponent() {
    		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExcelPrint));
    		this.SuspendLayout();
    		// 
    		// ExcelPrint
    		// 
    		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
    		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    		this.ClientSize = new System.Drawing.Size(292, 273);
    		this.Enabled = false;
    		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
    		this.Name = "ExcelPrint";
    		this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
    		this.Load += new System.EventHandler(this.ExcelPrintLoad);
    		this.ResumeLayout(false);
    	}
    }
}
