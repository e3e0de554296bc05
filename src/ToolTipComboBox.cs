/*
 * A combo box that shows a tooltip for the hovered drop-down row. On the first drop-down it hooks
 * the native list window through SubClassWnd and sizes the list to the sum of the item heights. It
 * then reacts to the list's messages: the first WM_SIZE records the list height, mouse moves show
 * or hide the tip depending on the list rectangle, and focus loss or mouse leave hide it.
 * OnDrawItem records the highlighted index that ShowListToolTip reads. m_iLastIndex stops the same
 * item's tip from being shown again.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;

using Autodesk.Internal.Windows;


namespace Autodesk.AutoCAD.Underlay
{
    public class ToolTipComboBox : ComboBox
    {
        /// <summary>
        /// The layout must match the Win32 COMBOBOXINFO that GetComboBoxInfo fills, and cbSize must
        /// be set before the call.
        /// </summary>
        protected struct COMBOBOXINFO
        {
            public Int32 cbSize;
            public RECT rcItem;
            public RECT rcButton;
            public ComboBoxButtonState stateButton;
            public IntPtr hwndCombo;
            public IntPtr hwndEdit;
            public IntPtr hwndList;
        }

        protected enum ComboBoxButtonState
        {
            STATE_SYSTEM_NONE = 0,
            STATE_SYSTEM_INVISIBLE = 0x00008000,
            STATE_SYSTEM_PRESSED = 0x00000008
        }

        protected struct RECT
        {
            public Int32 Left;
            public Int32 Top;
            public Int32 Right;
            public Int32 Bottom;
        };

        [DllImport("user32", CharSet=CharSet.Auto)]
        static extern bool GetComboBoxInfo(IntPtr hwndCombo, ref COMBOBOXINFO info);

        [DllImport("user32", CharSet=CharSet.Auto)]
        static extern int GetClientRect(IntPtr hwnd, ref RECT lpRect);

        /// <summary>
        /// Win32 message identifiers that the list hook reacts to.
        /// </summary>
        public const int WM_MOUSEMOVE = 0x0200;
        public const int WM_MOUSELEAVE = 0x02A3;
        public const int WM_KILLFOCUS = 0x8;
        public const int WM_SIZE = 0x0005;
        
        // private members
        private SubClassWnd m_scListBox = null;
        /// <summary>
        /// The client height of the list, recorded once from its first WM_SIZE.
        /// </summary>
        private bool m_bDropDownHeightReady = false;
        private int m_dropDownHeight = 0;
        /// <summary>
        /// The sum of item heights. While it is zero, OnDropDown prepares the list again on each
        /// drop-down.
        /// </summary>
        private int m_heightSum = 0;

        private ControlToolTip _tooltip;
        private Rectangle _dropDownbound;


        /// <summary>
        /// Releases the hook on the list handle and closes any open tooltip before the base
        /// dispose.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if ( null != m_scListBox )
                {
                    m_scListBox.ReleaseHandle();
                }

                if ( null != _tooltip && _tooltip.IsOpen )
                {
                    _tooltip.Close(true);
                }

            }

            base.Dispose( disposing );
        }

        /// <summary>
        /// Created on first use, so reading this property never returns null unless null was
        /// assigned.
        /// </summary>
        public ControlToolTip Tooltip
        {
            get
            {
                if (null == _tooltip)
                {
                    _tooltip = new ControlToolTip();
                }

                return _tooltip;
            }

            set { _tooltip = value; }
        }

        /// <summary>
        /// The list's rectangle in this control's client coordinates, directly below the control.
        /// It stays empty until the list height is known, and is then computed once and cached. For
        /// example, Height 21, DropDownWidth 150 and a list of 120 give (0,21,150,120).
        /// </summary>
        public Rectangle DropDownbound
        {
            get
            {
                if (_dropDownbound.IsEmpty && m_bDropDownHeightReady)
                {
                    _dropDownbound.X = 0;
                    _dropDownbound.Y = this.Height;
                    _dropDownbound.Width = this.DropDownWidth;
                    _dropDownbound.Height = m_dropDownHeight;
                }
                return _dropDownbound;
            }
        }


        private int m_iLastIndex = -1;
        private int m_iNewIndex = -1;

        #region overrides
        /// <summary>
        /// Returns the native list window handle, or IntPtr.Zero if the Win32 call fails.
        /// </summary>
        public IntPtr GetDropDownHandle(ComboBox comboBox)
        {
            COMBOBOXINFO comboBoxInfo = new COMBOBOXINFO();
            comboBoxInfo.cbSize = Marshal.SizeOf(comboBoxInfo);
            if (GetComboBoxInfo(comboBox.Handle, ref comboBoxInfo))
            {
                return comboBoxInfo.hwndList;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// The list is made as wide as the control, and any earlier hook is released before the
        /// list handle is hooked again.
        /// </summary>
        protected void SubClassDropDown()
        {
            this.DropDownWidth = this.Width;
            IntPtr hlist = GetDropDownHandle(this);
            if (IntPtr.Zero != hlist)
            {
                if (null != m_scListBox)
                    m_scListBox.ReleaseHandle();
                m_scListBox = new SubClassWnd(hlist, true);
                m_scListBox.SubClassedWndProc += new SubClassWnd.SubClassWndProcEventHandler(DropDown_SubClassedWndProc);
            }
        }


        protected void DropDown_SubClassedWndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                case WM_SIZE:
                    // Only the first WM_SIZE after the hook is measured; later resizes keep the
                    // stored height.
                    if (this.m_scListBox != null && !m_bDropDownHeightReady)
                    {
                        RECT rectDropDown = new RECT();
                        GetClientRect(this.m_scListBox.Handle, ref rectDropDown);
                        m_dropDownHeight = rectDropDown.Bottom - rectDropDown.Top;
                        m_bDropDownHeightReady = true;
                    }
                    break;
                case WM_MOUSEMOVE:
                    {
                        if (MouseInDropDown())
                        {
                            ShowListToolTip();
                            break;
                        }
                        else
                            HideListToolTip(-1);
                        break;
                    }
                case WM_KILLFOCUS:
                case WM_MOUSELEAVE:
                    HideListToolTip(-1);
                    break;
            }
        }

        protected bool MouseInDropDown()
        {
            // Cursor.Position is in screen coordinates, so it is converted to client coordinates
            // to match DropDownbound.
            return DropDownbound.Contains(PointToClient(Cursor.Position));
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // Only list rows drawn as selected update the index, not the edit portion, so it
            // follows the highlighted row.
            if (((e.State & DrawItemState.ComboBoxEdit) != DrawItemState.ComboBoxEdit) && ((e.State & DrawItemState.Selected) == DrawItemState.Selected))
            {
                m_iNewIndex = e.Index;
            }         
            base.OnDrawItem(e);
        }

        protected override void OnDropDown(EventArgs e)
        {
            // Calculate DropDownHeight only once in order to ToolTip works properly
            if (m_heightSum == 0)
            {
                SubClassDropDown();
                // Every item must implement IToolTipItem, because the foreach casts each one. A
                // null item adds nothing.
                foreach (IToolTipItem item in this.Items)
                {
                    if (item != null)
                        m_heightSum = m_heightSum + item.Height;
                }
                if (m_heightSum > 0)
                    this.DropDownHeight = m_heightSum;
            }

            base.OnDropDown(e);
        }

        protected override void OnDropDownClosed(EventArgs e)
        {

            // The tip is hidden before the list closes, and focus then returns to the combo box.
            HideListToolTip(-1);
            base.OnDropDownClosed(e);
            Focus();
        }
        #endregion


        #region Tooltip Utilities

        /// <summary>
        /// Show tool tip function of list
        /// </summary>
        protected void ShowListToolTip()
        {
            // Create new item and has tooltip
            if (m_iNewIndex != m_iLastIndex)
            {
                // An index of -1 means no row is highlighted, so any open tip is closed.
                if (-1 != m_iNewIndex)
                {
                    IToolTipItem item = this.Items[m_iNewIndex] as IToolTipItem;
                    if (item != null)
                    {
                        string sTip = item.ToolTipText;
                        if (!string.IsNullOrEmpty(sTip))
                        {
                            this.Tooltip.Content = sTip;
                            this.Tooltip.Show();
                        }
                        else
                            HideListToolTip(m_iNewIndex);

                        // The index is remembered even when the item has no tip text, so the same
                        // row is not checked again on every mouse move.
                        m_iLastIndex = m_iNewIndex;
                    }
                }
                else
                {
                    HideListToolTip(-1);
                }
                
            }
        }

        /// <summary>
        /// Hide tool tip
        /// </summary>
        /// <param name="iItem">Current showing tool tip item. It would be -1 if all ToolTips will be hide.</param>
        protected void HideListToolTip(int iItem)
        {
            // m_iLastIndex changes only when a tip was open. Passing -1 lets any row show its tip
            // again, while passing the current index keeps that row from reopening it.
            if (this.Tooltip.IsOpen)
            {
                this.Tooltip.Close(true);
                m_iLastIndex = iItem;
            }
        }
        #endregion
    }
}
