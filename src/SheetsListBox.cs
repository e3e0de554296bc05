/*
 * Shows underlay sheets either as a bound list of names or as an owner-drawn thumbnail grid three
 * sheets wide, with its own per-sheet selection. SetDataSource resets state through Clear, then
 * binds the names or adds one LBRowData item per grid row, whose thumbnails are fetched lazily
 * while OnDrawItem paints. Clicks are mapped to a sheet by GetSheetIndexFromPoint, and the Shift
 * and Ctrl state tracked in OnKeyDown and OnKeyUp decides whether a click selects a range, toggles
 * a sheet or selects one alone. Selection changes and thumbnail-model notifications both end in
 * RePaintSheet, which repaints only the affected visible row.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Internal.Windows;
using Autodesk.Windows;
using Autodesk.Windows.Forms;

namespace Autodesk.AutoCAD.Underlay
{
    internal class SheetsListBox : ListBox
    {
        /// <summary>
        /// In ekText the ListBox draws and selects the bound names itself; in ekThumbnail every
        /// item is an LBRowData painted by OnDrawItem.
        /// </summary>
        public enum ShowModes
        {
            ekText,
            ekThumbnail
        }

        /// <summary>
        /// The list box owns a model passed to SetDataSource: Clear unsubscribes and disposes it,
        /// and Dispose disposes it. ThumbnailChanged carries a sheet index and goes to
        /// RePaintSheet.
        /// </summary>
        public interface ICustomThumbnailModel : IDisposable
        {
            event Action<int> ThumbnailChanged;

            Bitmap GetThumbnail(int index);
        }

        /// <summary>
        /// Starting cell size at unit scale; AdjustSize rescales the height from its current value
        /// and derives the width from it.
        /// </summary>
        private Size CellSize = new Size(62, 74);
        /// <summary>
        /// Added to the three-row height in FullSize; AdjustSize replaces the starting 18 with the
        /// system vertical scroll bar width.
        /// </summary>
        private int ScrollWidth = 18;
        private ScaleFactor2D ScaleFactor = ScaleFactor2D.One;
        private Size ImageSize;
        private Size SheetIndexSize;
        private const int SheetIndexHeight = 12;

        /// <summary>
        /// Sheets per grid row: sheet n sits in row n / 3 at column n % 3, which drawing,
        /// repainting and the arrow keys rely on.
        /// </summary>
        private const int LBSizeColumnsCount = 3;
        private const int LBSizeRowsCount = 3;

        private Autodesk.Internal.Windows.ControlToolTip _tooltip = null;

        public SheetsListBox()
        {
            ShowMode = ShowModes.ekText;
            AdjustSize();
        }

        /// <summary>
        /// With a 74-pixel cell at unit scale this gives (74 + 2) * 3 = 228 pixels plus
        /// ScrollWidth, which is three items of ItemHeight.
        /// </summary>
        public void FullSize()
        {
            Height = (CellSize.Height + 2 * ScaleFactor.Y) * LBSizeRowsCount + ScrollWidth;
        }

        public ShowModes ShowMode { get; private set; }

        /// <summary>
        /// One flag per sheet, separate from the ListBox's own selected items; null after Clear.
        /// </summary>
        public bool[] SheetsSelectionStates { get; private set; }

        public int SheetCount { get; private set; }

        public int SelectedCount { get; private set; }

        public int Rows { get; private set; }

        public int Columns { get; private set; }

        private bool IsCtrlSelecting { get; set; }

        private bool IsShiftSelecting { get; set; }

        /// <summary>
        /// Fixed end of a Shift range and starting point for arrow-key moves; a Shift-click leaves
        /// it unchanged.
        /// </summary>
        private int ShiftIndexStart { get; set; }

        protected UnderlaySheets SheetItems { get; private set; }

        private ICustomThumbnailModel CustomThumbnailModel { get; set; }

        /// <summary>
        /// Returns the control to an empty text-mode list; used at the start of SetDataSource and
        /// on its failure path.
        /// </summary>
        public void Clear()
        {
            ShowMode = ShowModes.ekText;
            SheetCount = 0;
            SelectedCount = 0;
            Rows = 0;
            Columns = 0;
            SheetsSelectionStates = null;
            IsCtrlSelecting = false;
            IsShiftSelecting = false;
            ShiftIndexStart = 0;
            SheetItems = null;

            if (CustomThumbnailModel != null)
            {
                CustomThumbnailModel.ThumbnailChanged -= RePaintSheet;
                CustomThumbnailModel.Dispose();
                CustomThumbnailModel = null;
            }

            // Items cannot be changed while a data source is bound, so a bound list is emptied by
            // dropping the source and an unbound one by clearing Items.
            if (DataSource != null)
            {
                DataSource = null;
            }
            else
            {
                Items.Clear();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (CustomThumbnailModel != null)
            {
                CustomThumbnailModel.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns or sets the data source for this <see cref="ListControl"/>.
        /// </summary>
        protected new object DataSource
        {
            get { return base.DataSource; }
            set { base.DataSource = value; }
        }

        /// <summary>
        /// showMode is honoured only for a non-null collection; the first sheet starts selected and
        /// a given model becomes owned by this control.
        /// </summary>
        public void SetDataSource(ShowModes showMode, UnderlaySheets sheets, ICustomThumbnailModel model = null)
        {
            try
            {
                // Clearing first disposes the previous model and unbinds the old data source,
                // which the thumbnail branch needs before it adds to Items.
                Clear();

                if (sheets == null) //have to check it 
                {
                    ShowMode = ShowModes.ekText;
                }
                else
                {
                    ShowMode = showMode;
                }

                CustomThumbnailModel = model;
                if (CustomThumbnailModel != null)
                {
                    CustomThumbnailModel.ThumbnailChanged += RePaintSheet;
                }

                // A null collection fails at Count and an empty one at index 0 below; both reach
                // the catch, which clears the control and disposes the model just attached.
                SheetItems = sheets;
                SheetCount = SheetItems.Count;
                SheetsSelectionStates = new bool[SheetCount];
                SheetsSelectionStates[0] = true;
                ShiftIndexStart = 0;
                SelectedCount = 1;
                // Rows counts only full rows, so 7 sheets give 2; Columns is the sheet count for 1
                // or 2 sheets and 3 otherwise, and GetSheetIndexFromPoint maps clicks with it.
                Rows = SheetCount / LBSizeColumnsCount;
                Columns = (SheetCount > 2) ? LBSizeColumnsCount : SheetCount;

                if (ShowMode == ShowModes.ekText)
                {
                    string[] sourceItems = new string[SheetItems.Count];
                    for (int i = 0; i < SheetItems.Count; i++)
                    {
                        sourceItems[i] = SheetItems[i].Name;
                    }

                    DataSource = sourceItems;
                    DrawMode = DrawMode.Normal;
                }
                else
                   if (ShowMode == ShowModes.ekThumbnail)
                {
                    // Fixed owner draw makes OnDrawItem paint each row at the ItemHeight set by
                    // AdjustSize.
                    DrawMode = DrawMode.OwnerDrawFixed;

                    HorizontalScrollbar = false;

                    // The LBRowData constructor caps each row at three cells, so 7 sheets give
                    // rows starting at 0, 3 and 6 with 3, 3 and 1 cells.
                    for (int i = 0; i < SheetCount; i += LBSizeColumnsCount)
                    {
                        LBRowData item = new LBRowData(this, i, SheetCount - i);
                        Items.Add(item);
                    }
                }
            }
            catch (System.Exception)
            {
                Clear();
                this.Refresh();
            }
        }

        /// <summary>
        /// Paints one row of up to three cells: thumbnail or loading image, a numbered strip
        /// coloured by selection, a sky-blue inner frame when selected and a black outer frame.
        /// </summary>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (ShowMode == ShowModes.ekThumbnail)
            {
                int row = e.Index;
                LBRowData item = Items[row] as LBRowData;

                // The cell sits one scaled pixel inside the item bounds and the image one more
                // inside the cell; the number strip lies directly below the image.
                Rectangle CellBound = e.Bounds;
                CellBound.Size = CellSize;
                CellBound.X += 1 * ScaleFactor.X;
                CellBound.Y += 1 * ScaleFactor.Y;

                Rectangle ImageBound = CellBound;
                ImageBound.X += 1 * ScaleFactor.X;
                ImageBound.Y += 1 * ScaleFactor.Y;
                ImageBound.Size = ImageSize;

                //This image bound area will be placed at image area center 
                //  even the loading image is smaller.
                Rectangle loadingImageBound = calculateLoadingImageBound(CellBound);

                Rectangle indexBound = ImageBound;
                indexBound.Size = SheetIndexSize;
                indexBound.Y += ImageSize.Height;

                SolidBrush brush = new SolidBrush(SystemColors.ActiveBorder);
                for (int i = 0; i < item.ImageCount; i++)
                {
                    int sheetIndex = row * LBSizeColumnsCount + i;

                    // The row is asked on every paint; while it returns null the loading bitmap is
                    // drawn instead, centred by calculateLoadingImageBound.
                    Bitmap img = item.GetSubImage(i);
                    if (img != null)
                    {
                        e.Graphics.DrawImage(img, ImageBound);
                    }
                    else
                        if (PDFThumbnailLoadingImages.Tiny != null)
                        {
                            e.Graphics.DrawImage(PDFThumbnailLoadingImages.Tiny, loadingImageBound);
                        }

                    if (SheetsSelectionStates[sheetIndex])
                    {
                        brush.Color = Color.SkyBlue;
                    }
                    else
                    {
                        brush.Color = SystemColors.Control;
                    }
                    e.Graphics.FillRectangle(brush, indexBound);
                    brush.Color = Color.Black;
                    string sheetIndexStr = (item.FirstIndex + 1 + i).ToString();
                    Size metrics = TextRenderer.MeasureText(sheetIndexStr, e.Font);
                    Rectangle textRectangle = indexBound;
                    // Centres the 1-based number; text wider than the strip is narrowed to it and
                    // left-aligned, so a 70-pixel label in a 60-pixel strip gets dw 0 and width
                    // 60.
                    int dw = indexBound.Width - metrics.Width;
                    if (dw < 0)
                    {
                        dw = 0;
                        metrics.Width = indexBound.Width;
                    }
                    textRectangle.X += dw / 2;
                    textRectangle.Size = metrics;
                    e.Graphics.DrawString(sheetIndexStr, e.Font, brush, textRectangle);

                    if (SheetsSelectionStates[sheetIndex])
                    {
                        // Runs once, drawing a single frame inset one pixel on each side.
                        for (int iPen = 1; iPen < 2; iPen++)
                            e.Graphics.DrawRectangle(Pens.SkyBlue, CellBound.X + iPen, CellBound.Y + iPen, CellBound.Width - 2 * iPen, CellBound.Height - 2 * iPen);
                    }

                    e.Graphics.DrawRectangle(Pens.Black, CellBound);

                    // All four bounds move right one cell width for the next sheet in the row.
                    CellBound.X += CellSize.Width;
                    ImageBound.X += CellSize.Width;
                    indexBound.X += CellSize.Width;
                    loadingImageBound.X += CellSize.Width;
                }
                brush.Dispose();
            }

            base.OnDrawItem(e);
        }

        /// <summary>
        /// Centres the Tiny bitmap in an ImageSize area at the cell's origin when it is smaller in
        /// that axis, else sizes it to ImageSize; a 20-pixel-wide bitmap in a 60-pixel area shifts
        /// right by (60 - 20) / 2 = 20.
        /// </summary>
        private Rectangle calculateLoadingImageBound(Rectangle cellBound)
        {
            Rectangle loadingImgBound = cellBound;
            if (ImageSize.Width - PDFThumbnailLoadingImages.Tiny.Width > 0)
            {
                int dw = (ImageSize.Width - PDFThumbnailLoadingImages.Tiny.Width) / 2;
                loadingImgBound.X += dw;
                loadingImgBound.Width = PDFThumbnailLoadingImages.Tiny.Width;
            }
            else
            {
                loadingImgBound.Width = ImageSize.Width;
            }

            if (ImageSize.Height - PDFThumbnailLoadingImages.Tiny.Height > 0)
            {
                int dh = (ImageSize.Height - PDFThumbnailLoadingImages.Tiny.Height) / 2;
                loadingImgBound.Y += dh;
                loadingImgBound.Height = PDFThumbnailLoadingImages.Tiny.Height;
            }
            else
            {
                loadingImgBound.Height = ImageSize.Height;
            }

            return loadingImgBound;
        }

        /// <summary>
        /// A unit factor changes nothing; any other factor becomes ScaleFactor and AdjustSize
        /// applies it to the current cell height, so successive calls build on each other.
        /// </summary>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
            if (factor.Equals(new SizeF(1.0F, 1.0F)))
                return;
            ScaleFactor = factor.ToScaleFactor2D();
            AdjustSize();
        }

        /// <summary>
        /// Derives every grid size from the cell height. At unit scale, if the height stays 74:
        /// offset 2, width 62, ItemHeight 76, image 60 x 60 and number strip 60 x 12.
        /// </summary>
        private void AdjustSize()
        {
            int offset = 2 * ScaleFactor.Y;

            CellSize.Height =
                ScaleFactor.Y.Scale(CellSize.Height, ScaleFactorAction.Auto, ScaleFactorRounding.Nearest)
                .MakeSafe(1 + SheetIndexHeight * ScaleFactor.Y + offset, 255 - offset);
            CellSize.Width = CellSize.Height - SheetIndexHeight * ScaleFactor.Y;
            ItemHeight = CellSize.Height + offset;

            ImageSize = new Size(CellSize.Width - offset, CellSize.Width - offset);
            SheetIndexSize = new Size(ImageSize.Width, SheetIndexHeight * ScaleFactor.Y);
            ScrollWidth = SystemInformation.VerticalScrollBarWidth;
        }


        /// <summary>
        /// Returns -1 in text mode, outside any row, right of the last column, in the left margin,
        /// or on an empty cell of the last row, e.g. row 2, column 1 with 7 sheets.
        /// </summary>
        protected int GetSheetIndexFromPoint(Point mouseLocation)
        {
            if (ShowMode != ShowModes.ekThumbnail)
                return -1;
            int Index = IndexFromPoint(mouseLocation);
            if (Index == -1 || mouseLocation.X >= CellSize.Width * Columns)
            {
                return -1;
            }
            // Adding a cell width before dividing and subtracting 1 afterwards keeps the margin at
            // -1 instead of truncating to 0. At unit scale with width 62: X 0 gives -1, X 62 gives
            // 0, X 63 gives 1.
            int ColIndex = (mouseLocation.X + CellSize.Width - 1 * ScaleFactor.X) / CellSize.Width - 1;
            int SheetIndex = Index * Columns + ColIndex;
            if (ColIndex >= 0 && SheetIndex < SheetCount)
            {
                return SheetIndex;
            }
            return -1;
        }

        public bool ToolTipEnable { get; set; }
        /// <summary>
        /// Sheet under the mouse at the previous move, or -1; the tooltip is reshown only when the
        /// hovered sheet differs, so returning to a sheet after leaving it shows it again.
        /// </summary>
        private int _indexTooltipLast = -1;
        /// <summary>
        /// Created on first read while ToolTipEnable is true; with tooltips disabled the current
        /// value, possibly null, is returned.
        /// </summary>
        public Autodesk.Internal.Windows.ControlToolTip Tooltip
        {
            get
            {
                if (ToolTipEnable && _tooltip == null)
                {
                    _tooltip = new Autodesk.Internal.Windows.ControlToolTip();
                    _tooltip.SetToolTipForChildItems(this);
                }
                return _tooltip;
            }
            set
            { _tooltip = value; }
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (ToolTipEnable &&
                ShowModes.ekThumbnail == ShowMode &&
                Tooltip != null)
            {
                int newIndex = GetSheetIndexFromPoint(e.Location);
                if (-1 != newIndex)
                {
                    if (newIndex != _indexTooltipLast)
                    {
                        string sheetName = SheetItems[newIndex].Name;
                        if (Tooltip.IsOpen)
                        {
                            Tooltip.Close(true);
                        }
                        Tooltip.Content = sheetName;
                        Tooltip.Show();
                    }
                }
                else
                {
                    // Off any sheet the tooltip closes only while the point is still over a row,
                    // such as an empty cell or the area right of the grid.
                    if (Tooltip.IsOpen)
                    {
                        int i = IndexFromPoint(e.Location);
                        if (-1 != i)
                        {
                            Tooltip.Close(true);
                        }
                    }
                }
                _indexTooltipLast = newIndex;
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (Tooltip != null && Tooltip.IsOpen)
            {
                Tooltip.Close(true);
            }
            _indexTooltipLast = -1;
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// In thumbnail mode Shift takes precedence over Ctrl, and a plain click selects one sheet.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            if (ShowMode == ShowModes.ekThumbnail)
            {
                int SheetIndex = GetSheetIndexFromPoint(e.Location);

                // Returning here skips base.OnMouseClick, so MouseClick handlers do not see clicks
                // on no sheet.
                if (-1 == SheetIndex)
                {
                    return;
                }

                // Selects exactly the range between anchor and clicked sheet and clears all
                // others: anchor 2 and a click on 5 leave only 2 to 5 selected.
                if (IsShiftSelecting)
                {
                    int MaxIndex = Math.Max(ShiftIndexStart, SheetIndex);
                    int MinIndex = Math.Min(ShiftIndexStart, SheetIndex);
                    for (int i = 0; i < MinIndex; i++)
                    {
                        SetSheetSelected(i, false);
                    }
                    for (int i = MinIndex; i <= MaxIndex; i++)
                    {
                        SetSheetSelected(i, true);
                    }
                    for (int i = MaxIndex + 1; i < SheetCount; i++)
                    {
                        SetSheetSelected(i, false);
                    }
                }
                else
                    if (IsCtrlSelecting)
                {
                    if (SelectedCount == 1)//这是一个特例
                    {
                        // With one sheet selected, Ctrl-clicking that same sheet is ignored, so
                        // Ctrl cannot clear the last selection; any other sheet toggles.
                        int selectedIndex = 0;
                        for (; selectedIndex < SheetsSelectionStates.Length; selectedIndex++)
                        {
                            if (SheetsSelectionStates[selectedIndex] == true)
                            {
                                break;
                            }
                        }
                        if (SheetIndex != selectedIndex)
                        {
                            SetSheetSelected(SheetIndex, !SheetsSelectionStates[SheetIndex]);
                        }
                    }
                    else
                    {
                        SetSheetSelected(SheetIndex, !SheetsSelectionStates[SheetIndex]);
                    }
                    ShiftIndexStart = SheetIndex;
                }
                else
                {
                    SelectSingleSheet(SheetIndex);
                }
            }

            base.OnMouseClick(e);
        }

        /// <summary>
        /// Selects only index and clears all others; an out-of-range index, such as Up from the
        /// first row, is ignored.
        /// </summary>
        private void SelectSingleSheet(int index)
        {
            if (ShowMode != ShowModes.ekThumbnail)
                return;
            if (index < 0 || index >= SheetCount)
                return;

            SetSheetSelected(index, true);
            for (int i = 0; i < SheetsSelectionStates.Length; i++)
            {
                if (i != index)
                    SetSheetSelected(i, false);
            }

            // Set directly because SetSheetSelected counts only while Shift or Ctrl is flagged.
            SelectedCount = 1;
            ShiftIndexStart = index;
        }

        /// <summary>
        /// Changes one flag and repaints its row only when the value differs.
        /// </summary>
        private void SetSheetSelected(int index, bool bSelect)
        {
            if (ShowMode != ShowModes.ekThumbnail)
                return;

            bool bOldValue = SheetsSelectionStates[index];
            if (bSelect != bOldValue)
            {
                SheetsSelectionStates[index] = bSelect;
                if (IsCtrlSelecting || IsShiftSelecting)
                {
                    if (bSelect)
                    {
                        SelectedCount++;
                    }
                    else
                    {
                        SelectedCount--;
                    }
                }

                RePaintSheet(index);
            }
        }

        /// <summary>
        /// Repaints the row holding the sheet immediately, but only when that row is in the visible
        /// client area.
        /// </summary>
        private void RePaintSheet(int index)
        {
            int rowIndex = index / LBSizeColumnsCount;
            Rectangle rect = GetItemRectangle(rowIndex);
            if (rect.IntersectsWith(ClientRectangle))
            {
                Invalidate(rect);
                Update();
            }
        }

        /// <summary>
        /// In thumbnail mode, records Shift and Ctrl for clicks, selects all on Ctrl+A and moves a
        /// single selection from the anchor with the arrow keys.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (ShowModes.ekThumbnail == ShowMode)
            {
                switch (e.KeyCode)
                {
                    // Pressing Shift clears the Ctrl flag, so a range click wins.
                    case Keys.ShiftKey:
                        {
                            IsShiftSelecting = true;
                            IsCtrlSelecting = false;
                        }
                        break;

                    case Keys.ControlKey:
                        {
                            IsCtrlSelecting = true;
                        }
                        break;

                    case Keys.A:
                        {
                            // SelectedCount grows here only if an earlier Ctrl key-down set the
                            // Ctrl flag.
                            if (e.Control)
                            {
                                for (int i = 0; i < SheetCount; i++)
                                {
                                    SetSheetSelected(i, true);
                                }
                            }
                        }
                        break;

                    // Up and Down move one row by adding or subtracting 3; results outside the
                    // sheets are ignored.
                    case Keys.Up:
                        SelectSingleSheet(ShiftIndexStart - LBSizeColumnsCount);
                        break;

                    case Keys.Down:
                        SelectSingleSheet(ShiftIndexStart + LBSizeColumnsCount);
                        break;

                    case Keys.Left:
                        // Left and Right stay within the row: anchor 4 moves left to 3, anchor 3
                        // stays, and anchor 5 cannot move right since 6 % 3 is 0. Only these two
                        // keys are marked handled.
                        if (ShiftIndexStart % LBSizeColumnsCount != 0)
                        {
                            SelectSingleSheet(ShiftIndexStart - 1);
                        }
                        e.Handled = true;
                        break;

                    case Keys.Right:
                        if ((ShiftIndexStart + 1) % LBSizeColumnsCount != 0)
                        {
                            SelectSingleSheet(ShiftIndexStart + 1);
                        }
                        e.Handled = true;
                        break;
                }
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Releasing Shift clears both flags; releasing Ctrl clears only the Ctrl flag.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (ShowModes.ekThumbnail == ShowMode)
            {
                if (e.KeyCode == Keys.ShiftKey)
                {
                    IsShiftSelecting = false;
                    IsCtrlSelecting = false;
                }
                else
                    if (e.KeyCode == Keys.ControlKey)
                {
                    IsCtrlSelecting = false;
                }
            }

            base.OnKeyUp(e);
        }

        /// <summary>
        /// One ListBox item per grid row, covering up to three consecutive sheets from FirstIndex
        /// and caching their thumbnails.
        /// </summary>
        private class LBRowData 
        {
            public LBRowData(SheetsListBox owner, int firstIndex, int counts)
            {
                Owner = owner;
                FirstIndex = firstIndex;
                if (counts > LBSizeColumnsCount)
                    counts = LBSizeColumnsCount;
                ImageCount = counts;
                Images = new Bitmap[ImageCount];
            }

            public int ImageCount { get; private set; }

            public int FirstIndex { get; private set; }

            private Bitmap[] Images { get; set; }

            private SheetsListBox Owner { get; set; }

            /// <summary>
            /// Read through the owner each time, so after Clear the row sees null sheets.
            /// </summary>
            private UnderlaySheets SheetItems
            {
                get { return Owner.SheetItems; }
            }

            private ICustomThumbnailModel CustomThumbnailModel
            {
                get { return Owner.CustomThumbnailModel; }
            }

            /// <summary>
            /// Returns a cached bitmap when present, otherwise asks the model, or without one the
            /// sheet's Thumbnail. A null result, including null from an AutoCAD runtime exception,
            /// is not cached and is asked for again on the next paint.
            /// </summary>
            public Bitmap GetSubImage(int index)
            {
                if (index < 0 || index >= ImageCount)
                    return null;
                if (Images[index] != null)
                {
                    return Images[index];
                }

                int sheetIndex = FirstIndex + index;
                if (SheetItems == null || sheetIndex >= SheetItems.Count)
                    return null;

                try
                {
                    Images[index] = (CustomThumbnailModel != null)
                                      ? CustomThumbnailModel.GetThumbnail(sheetIndex)
                                      : SheetItems[sheetIndex].Thumbnail;
                }
                catch(Autodesk.AutoCAD.Runtime.Exception)
                {
                    Images[index] = null;
                }
                return Images[index];
            }

            public override string ToString()
            {
                return "LBRowData";
            }
        }
    }
}
