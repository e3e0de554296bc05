/*
 * Opens the modal layers dialog for an underlay when the file type is DWF, DGN, PDF or ekAll; any
 * other type does nothing. Any exception, including one from the dialog, is reported as a
 * command-line message.
 */
using System;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Underlay
{
    class LayersCmd
    {
        public LayersCmd()
        {
        }

        public void Execute(ObjectId id, ValidateFileType.FileType fileType)
        {
            try
            {
                if(fileType == ValidateFileType.FileType.ekDwf ||
                   fileType == ValidateFileType.FileType.ekDgn ||
                   fileType == ValidateFileType.FileType.ekPdf ||
                   fileType == ValidateFileType.FileType.ekAll)
                {
                    // The using block disposes the dialog once the modal call returns.
                    using (UnderlayLayersDialog dlg = new UnderlayLayersDialog(id, fileType))
                    {
                        Application.ShowModalDialog(dlg);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + ex.Message + "\n");
            }

        }
    }

}
