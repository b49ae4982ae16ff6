namespace JALLAVIK_Excel_Print {
    partial class ExcelPrint {
        private System.ComponentModel.IContainer components;
        
        protected override void Dispose(bool disposing) {
            if( disposing) {
                if(components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
