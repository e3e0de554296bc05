using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

using String = System.String;

namespace Autodesk.AutoCAD.Underlay
{
    internal partial class AttachUnderlayDialog
    {
        /// <summary>
        /// One parameter set for each selected sheet, or null when the dialog has no file to attach.
        /// Also sets the dialog-wide settings of UnderlayAttachDlgParameters; the saved path is the one
        /// that the chosen path type gave the selected definition.
        /// </summary>
        public UnderlayAttachDlgParameters[] Result
        {
            get
            {
                UnderlayFileInfo info = comboBoxName.SelectedItem as UnderlayFileInfo;
                UnderlayDefinition underlayDef = GetSelectedUnderlay();
                UnderlaySheets sheets = GetCurrentSheets();
                if (info == null || underlayDef == null || sheets == null || sheets.Count == 0)
                    return null;

                List<UnderlayAttachDlgParameters> result = new List<UnderlayAttachDlgParameters>();
                m_SelectedSheetsKeys.Clear();
                for (int i = 0; i < sheets.Count; i++)
                {
                    bool bSelected = (sheetListBox.ShowMode == SheetsListBox.ShowModes.ekThumbnail) ?
                                     sheetListBox.SheetsSelectionStates[i] : (i == sheetListBox.SelectedIndex);
                    if (!bSelected)
                        continue;

                    UnderlayItem item = sheets[i];

                    // the first sheet goes to the definition made for the file, the others to new ones
                    String key = info.Key;
                    if (m_SelectedSheetsKeys.Count > 0)
                        key = Commands.GetUniqueSheetKey(info.Key, item.Name,
                                                         k => m_existingUnderlayDefs.Contains(k) || m_SelectedSheetsKeys.Contains(k));
                    m_SelectedSheetsKeys.Add(key);

                    // the scale box already holds the units conversion of a DGN model
                    UnitsValue sheetUnits = (m_FileType == ValidateFileType.FileType.ekDgn && !checkBoxSpecifyScale.Checked) ?
                                            UnitsValue.Undefined : item.Units;

                    result.Add(new UnderlayAttachDlgParameters(i + 1, key, sheetUnits, item.Extents));
                }

                UnderlayAttachDlgParameters.SetDlgSetting(checkBoxSpecifyInsertionPt.Checked,
                                                          checkBoxSpecifyScale.Checked,
                                                          checkBoxSpecifyRotation.Checked,
                                                          new Point3d(Converter.StringToDistance(textBoxXpos.Text),
                                                                      Converter.StringToDistance(textBoxYpos.Text),
                                                                      Converter.StringToDistance(textBoxZpos.Text)),
                                                          new Scale3d(Converter.StringToDistance(textBoxScale.Text)),
                                                          Converter.StringToAngle(textBoxRotation.Text),
                                                          MasterUnitsBtn.Checked,
                                                          underlayDef.SourceFileName);

                return result.ToArray();
            }
        }

        private void btn_ok_Click(object sender, System.EventArgs e)
        {
            // a value typed in a box and confirmed with Enter has not been through Leave yet
            textBox_Leave(this.textBoxRotation, new System.EventArgs());
            textBox_Leave(this.textBoxScale, new System.EventArgs());
            textBox_Leave(this.textBoxXpos, new System.EventArgs());
            textBox_Leave(this.textBoxYpos, new System.EventArgs());
            textBox_Leave(this.textBoxZpos, new System.EventArgs());
        }

        // The DGN model chosen in the list becomes the current definition's item, in the units chosen so far.
        private void DgnItemChangeHelper()
        {
            SetUnitsInCurrentDefAndItem();
        }

        /// <summary>
        /// Sets the chosen DGN model, with master or sub units, on the current definition and its item.
        /// </summary>
        private void SetUnitsInCurrentDefAndItem()
        {
            DgnDefinition dgnDef = GetSelectedUnderlay() as DgnDefinition;
            UnderlaySheets curSheets = GetCurrentSheets();
            if (dgnDef == null || curSheets == null || sheetListBox.SelectedIndex < 0)
                return;

            UnderlayItem item = curSheets[sheetListBox.SelectedIndex];

            bool bChanged = false;
            if (!dgnDef.IsWriteEnabled)
            {
                dgnDef.UpgradeOpen();
                bChanged = true;
            }

            item.UseMasterUnits = MasterUnitsBtn.Checked;
            dgnDef.UseMasterUnits = MasterUnitsBtn.Checked;
            dgnDef.SetUnderlayItem(dgnDef.SourceFileName, dgnDef.ActiveFileName, item);

            if (bChanged)
                dgnDef.DowngradeOpen();
        }
    }
}
