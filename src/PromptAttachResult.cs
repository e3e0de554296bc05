using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Autodesk.AutoCAD.Underlay
{
    /// <summary>
    /// All information returned from the UI attach section
    /// Can't always return a single ObjectId value as the user in the UI
    /// can ask for multiple file attachments per pick
    /// </summary>
    public class PromptAttachResult
    {
        private PromptStatus      m_status;
        private ObjectId          m_underlayId;

        public PromptAttachResult()
        {
            m_status = PromptStatus.Cancel;
        }

        public PromptAttachResult(PromptStatus status)
        {
            m_status = status;
        }

        public PromptAttachResult(ObjectId id)
        {
            m_status = PromptStatus.OK;
            m_underlayId = id;
        }

        public Autodesk.AutoCAD.EditorInput.PromptStatus Status
        {
            get { return m_status; }
        }

        public ObjectId UnderlayId
        {
            get { return m_underlayId; }
        }
    }

}
