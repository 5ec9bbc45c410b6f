/*
 * Reports exceptions in one of two modes set by a static flag: by default Report rethrows the
 * exception, while after ReportIntern it shows an OK/Cancel dialog, where Cancel exits the
 * application.
 */
namespace BelneFen {
  using System;
  using System.Windows.Forms;
  internal class ErrorReport {
    private static bool reporttoclient = true;

    private ErrorReport(Exception ex) {
    }

    public static void Report(Exception ex, string message) {
      string msg = "";
      msg = "Error: ";
      msg = msg + "\n" + message;
      msg  += "\nError Type:" + ex.GetType().FullName;
      msg  += "\nMessage: " + ex.Message;
      msg += "\n\nClick OK to continue...";
      msg += "\n or CANCEL to abort the application...";
      // While the flag is true, as it is by default or after ReportToClient, the dialog is never
      // reached.
      if(reporttoclient == true)
        throw ex;
      DialogResult dlg = MessageBox.Show(msg, "PlotPad: Error Report - DON'T PANIC!", MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
      if(dlg == DialogResult.Cancel)
        Application.Exit();
    }

    public static void ReportToClient() {
      reporttoclient = true;
    }
    
    public static void ReportIntern() {
      reporttoclient = false;
    }
  }
}
