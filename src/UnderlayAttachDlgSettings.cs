/*
 * Exposes an AttachDlgStyle bit set as four boolean properties, each reading and writing one bit
 * of the same field, plus a path type index whose setter accepts only values within the dialog's
 * PathTypes range.
 */
using System;

namespace Autodesk.AutoCAD.Underlay
{
    internal class UnderlayAttachDlgSettings
    {
        /// <summary>
        /// The flag may combine several bits; both arguments are stored as given.
        /// </summary>
        public UnderlayAttachDlgSettings(AttachDlgStyle flag, int pathTypeIndex)
        {
            m_DlgStyleFlag = flag;
            m_pathTypeIndex = pathTypeIndex;
        }

        public bool ScaleCheck
        {
            get
            {
                return ((m_DlgStyleFlag & AttachDlgStyle.ScaleCheck) != 0);
            }
            set
            {
                // True ORs the bit in, false masks it out, leaving other bits alone:
                // ScaleAndInsertCheck (3) with RotationCheck set becomes 7, then clearing
                // ScaleCheck gives 6.
                if (value)
                    m_DlgStyleFlag |= AttachDlgStyle.ScaleCheck;
                else
                    m_DlgStyleFlag &= ~AttachDlgStyle.ScaleCheck;  
            }
        }

        public bool InsertionCheck
        {
            get
            {
                return ((m_DlgStyleFlag & AttachDlgStyle.InsertCheck) != 0);
            }
            set
            {
                if (value)
                    m_DlgStyleFlag |= AttachDlgStyle.InsertCheck;
                else
                    m_DlgStyleFlag &= ~AttachDlgStyle.InsertCheck;
            }
        }

        public bool RotationCheck
        {
            get
            {
                return ((m_DlgStyleFlag & AttachDlgStyle.RotationCheck) != 0);
            }
            set
            {
                if (value)
                    m_DlgStyleFlag |= AttachDlgStyle.RotationCheck;
                else
                    m_DlgStyleFlag &= ~AttachDlgStyle.RotationCheck;
            }
        }

        public bool DisableFileControls
        {
            get
            {
                return ((m_DlgStyleFlag & AttachDlgStyle.DisableFileCtrl) != 0);
            }
            set
            {
                if (value)
                    m_DlgStyleFlag |= AttachDlgStyle.DisableFileCtrl;
                else
                    m_DlgStyleFlag &= ~AttachDlgStyle.DisableFileCtrl;
            }
        }

        public int PathTypeIndex
        {
            get
            {
                return m_pathTypeIndex;
            }
            set
            {
                // Values outside NoPath to FullPath are ignored and the old index kept; the
                // constructor stores its argument without this check.
                if (value >= (int)AttachUnderlayDialog.PathTypes.NoPath && value <= (int)AttachUnderlayDialog.PathTypes.FullPath)
                {
                    m_pathTypeIndex = value;
                }
            }
        }

        /// <summary>
        /// Each option is its own bit (1, 2, 4, 8), so options combine with | and
        /// ScaleAndInsertCheck equals 3.
        /// </summary>
        [Flags]
        public enum AttachDlgStyle
        {
            None = 0,
            ScaleCheck = 1 << 0,
            InsertCheck = 1 << 1,
            RotationCheck = 1 << 2,
            DisableFileCtrl = 1 << 3,
            ScaleAndInsertCheck = ScaleCheck | InsertCheck
        }

        #region private variables 
        /// <summary>
        /// Single backing field shared by all four boolean properties.
        /// </summary>
        private AttachDlgStyle m_DlgStyleFlag;
        private int m_pathTypeIndex;
        #endregion private variables 
    }
}
