/*
 * Keeps item check boxes from changing while the left mouse button is dragged, and caches the
 * column header height.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.Underlay
{
    internal class LayerListView : Autodesk.AutoCAD.Internal.Forms.ExListView
    {
        private bool b_IsDragging;
        /// <summary>
        /// -1 means unmeasured; the first read stores column 0's header height, or 0 with no
        /// columns, and later reads reuse it.
        /// </summary>
        private int _headerHeight = -1;

        public int HeaderHeight
        {
            get
            {
                if (_headerHeight < 0)
                {
                    _headerHeight = 0;
                    if (Columns.Count > 0)
                    {
                        _headerHeight = GetColumnHeaderRect(0).Height;
                    }
                }
                return _headerHeight;
            }
        }

        public Rectangle GetColumnHeaderRect(int index)
        {
            Rectangle rc = new Rectangle();
            if (GetColumnHeaderRect(index, ref rc))
            {
                return rc;
            }
            return Rectangle.Empty;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Any move with the left button held counts as dragging until that button is released.
            if (e.Button == MouseButtons.Left)
            {
                b_IsDragging = true;
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                b_IsDragging = false;
            }
            base.OnMouseUp(e);
        }

        protected override void OnItemCheck(ItemCheckEventArgs ice)
        {
            if (b_IsDragging)
            {
                // Resetting the new value and skipping base.OnItemCheck keeps the check state and
                // raises no ItemCheck event.
                ice.NewValue = ice.CurrentValue;
                return;
            }
            base.OnItemCheck(ice);
        }
    }
}
