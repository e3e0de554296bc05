using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Underlay
{
	public partial class UnderlayLayersDialog
	{
		/// <summary>
		/// Returns the DWF, DGN and PDF references of the current space, each kind sorted by name,
		/// opened in the dialog's transaction. The last of a kind followed by another kind has a separator.
		/// </summary>
		private List<UnderlayRefInfoItem> GetAllUnderlayRef()
		{
			Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
			BlockTableRecord space = (BlockTableRecord)m_activeTransaction.GetObject(db.CurrentSpaceId, OpenMode.ForRead);

			List<UnderlayRefInfoItem> dwfRefs = new List<UnderlayRefInfoItem>();
			List<UnderlayRefInfoItem> dgnRefs = new List<UnderlayRefInfoItem>();
			List<UnderlayRefInfoItem> pdfRefs = new List<UnderlayRefInfoItem>();
			foreach (ObjectId id in space)
			{
				UnderlayReference underlayRef = m_activeTransaction.GetObject(id, OpenMode.ForRead) as UnderlayReference;
				if (underlayRef is DwfReference)
					dwfRefs.Add(new UnderlayRefInfoItem(underlayRef, ValidateFileType.FileType.ekDwf));
				else if (underlayRef is DgnReference)
					dgnRefs.Add(new UnderlayRefInfoItem(underlayRef, ValidateFileType.FileType.ekDgn));
				else if (underlayRef is PdfReference)
					pdfRefs.Add(new UnderlayRefInfoItem(underlayRef, ValidateFileType.FileType.ekPdf));
			}

			List<UnderlayRefInfoItem> lstRef = new List<UnderlayRefInfoItem>();
			foreach (List<UnderlayRefInfoItem> refs in new List<UnderlayRefInfoItem>[] { dwfRefs, dgnRefs, pdfRefs })
			{
				if (refs.Count == 0)
					continue;

				if (lstRef.Count > 0)
					lstRef[lstRef.Count - 1].WithSeparator = true;

				refs.Sort();
				lstRef.AddRange(refs);
			}
			return lstRef;
		}
	}
}
