/*
 * Gives the IDE form a read-only property for the selected document and a File menu Exit handler
 * that closes the form.
 */
using System;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Web.Services;
using ActiproSoftware.SyntaxEditor;
using KPL;
using KPL.Debugger;
using Elrora.Licensing;

namespace Velrenor {
  internal partial class IDE : Form {
    SourceDocument ActiveDocument { get { return selectedDocument; } }

    void FileMenu_Exit_Activate(object sender, EventArgs e){
      Close();
    }
  }
}
