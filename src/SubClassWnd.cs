/*
 * Hooks an existing native window handle. While IsSubClassed is true, every message is first
 * passed by reference to the SubClassedWndProc subscribers, which may read or change it, and only
 * then reaches default NativeWindow processing. With the flag false, messages pass through
 * untouched.
 */
using System;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.Underlay
{
    public class SubClassWnd : NativeWindow
    {
        public delegate void SubClassWndProcEventHandler(ref Message m);
        public event SubClassWndProcEventHandler SubClassedWndProc;
        public bool IsSubClassed = false;
        public SubClassWnd(IntPtr handle, bool subClass)
        {
            AssignHandle(handle);
            IsSubClassed = subClass;
        }

        protected override void WndProc(ref Message m)
        {
            //Send it to a user
            if (IsSubClassed) OnSubClassedWndProc(ref m);
            //Send it to sender
            base.WndProc(ref m);
        }

        private void OnSubClassedWndProc(ref Message m)
        {
            if (SubClassedWndProc != null) SubClassedWndProc(ref m);
        }            
    }
}
