/*
 * The PDF import dialog's view model. It copies the import model's values into DataProperty fields,
 * which raise PropertyChanged for the bindings, and writes them back in ToModel once they pass its
 * checks. The file name is read and written straight through to the model; a new name reloads the
 * page list, which the window first loads through FromPages once its content has rendered.
 */
using System.ComponentModel;
using System.Windows;

namespace Autodesk.AutoCAD.Underlay.PdfImport {

    public class DataContext : INotifyPropertyChanged {

        /// <summary>
        /// CommonInit must run before the SetValueSilent calls below, because it creates the
        /// DataProperty fields they use; called later, those calls would throw
        /// NullReferenceException.
        /// </summary>
        public DataContext(Window window, IImportModel im) {
            m_importModel = im;
            // The page collection shares the model, so each Reload reads whichever file the model
            // names at that moment.
            m_pages = new PdfPageCollection(im, s_largeThumbnailHeight, s_smallThumbnailHeight);
            CommonInit();
            // No handler can be attached yet, so the values are taken over silently.
            m_importRotationProperty.SetValueSilent(im.ImportRotation);
            m_importScaleProperty.SetValueSilent(im.ImportScale);
            m_isApplyLineWeightsProperty.SetValueSilent(im.IsApplyLineWeights);
            m_isInferLinetypesProperty.SetValueSilent(im.IsInferLinetypes);
            m_isConvertSolidFillsProperty.SetValueSilent(im.IsConvertSolidFills);
            m_isImportAsBlockProperty.SetValueSilent(im.IsImportAsBlock);
            m_isImportImagesProperty.SetValueSilent(im.IsImportImages);
            m_isImportSolidHatchesProperty.SetValueSilent(im.IsImportSolidHatches);
            m_isImportTextProperty.SetValueSilent(im.IsImportText);
            m_isImportVectorGeometryProperty.SetValueSilent(im.IsImportVectorGeometry);
            m_isJoinLineArcSegmentsProperty.SetValueSilent(im.IsJoinLineArcSegments);
            m_isSpecifyInsertionPointProperty.SetValueSilent(im.IsSpecifyInsertionPoint);
            m_layerHandlingProperty.SetValueSilent(im.LayerHandling);
            // PageNumber is copied as the model holds it and is first checked against the file's
            // pages in FromPages or ToModel.
            m_pageNumberProperty.SetValueSilent(im.PageNumber);
        }

        /// <summary>
        /// This is the live model, so values written through it skip the checks in ToModel.
        /// </summary>
        public IImportModel ImportModel {
            get {
                return m_importModel;
            }
        }

        public PdfPageCollection Pages {
            get {
                return m_pages;
            }
        }

        /// <summary>
        /// The model's file; a different name is written to the model and reloads the pages.
        /// </summary>
        public string Filename {
            get {
                return m_importModel.Filename;
            }
            set {
                // An equal name returns before anything else, so there is no write, no notice and
                // no reload. A null and an empty name count as different.
                if (m_importModel.Filename == value) {
                    return;
                }
                m_importModel.Filename = value;
                // The notice comes before the reload. Any PageNumber change that FromPages then
                // makes raises its own notice afterwards.
                NotifyPropertyChanged("Filename");
                FromPages();
            }
        }

        public double ImportRotation {
            get { return m_importRotationProperty.Value; }
            // Setting a value goes through DataProperty, which notifies under the name given in
            // CommonInit; the model is written only in ToModel.
            set { m_importRotationProperty.Value = value; }
        }

        public double ImportScale {
            get { return m_importScaleProperty.Value; }
            set { m_importScaleProperty.Value = value; }
        }

        public bool IsApplyLineWeights {
            get { return m_isApplyLineWeightsProperty.Value; }
            set { m_isApplyLineWeightsProperty.Value = value; }
        }

        public bool IsInferLinetypes {
            get { return m_isInferLinetypesProperty.Value; }
            set { m_isInferLinetypesProperty.Value = value; }
        }

        public bool IsConvertSolidFills {
            get { return m_isConvertSolidFillsProperty.Value; }
            set { m_isConvertSolidFillsProperty.Value = value; }
        }

        public bool IsImportAsBlock {
            get { return m_isImportAsBlockProperty.Value; }
            set { m_isImportAsBlockProperty.Value = value; }
        }

        public bool IsImportImages {
            get { return m_isImportImagesProperty.Value; }
            set { m_isImportImagesProperty.Value = value; }
        }

        public bool IsImportSolidHatches {
            get { return m_isImportSolidHatchesProperty.Value; }
            set { m_isImportSolidHatchesProperty.Value = value; }
        }

        public bool IsImportText {
            get { return m_isImportTextProperty.Value; }
            set { m_isImportTextProperty.Value = value; }
        }

        public bool IsImportVectorGeometry {
            get { return m_isImportVectorGeometryProperty.Value; }
            set { m_isImportVectorGeometryProperty.Value = value; }
        }

        public bool IsJoinLineArcSegments {
            get { return m_isJoinLineArcSegmentsProperty.Value; }
            set { m_isJoinLineArcSegmentsProperty.Value = value; }
        }

        public bool IsSpecifyInsertionPoint {
            get { return m_isSpecifyInsertionPointProperty.Value; }
            set { m_isSpecifyInsertionPointProperty.Value = value; }
        }

        public ImportLayerHandling LayerHandling {
            get { return m_layerHandlingProperty.Value; }
            set { m_layerHandlingProperty.Value = value; }
        }

        /// <summary>
        /// The number of the page to import, one of the numbers in Pages.
        /// </summary>
        public uint PageNumber {
            get { return m_pageNumberProperty.Value; }
            // Any value is accepted here; only ToModel refuses a number that is not among the
            // loaded pages.
            set { m_pageNumberProperty.Value = value; }
        }

        /// <summary>
        /// Loads the model file's page list; when the chosen page is not among the pages, the
        /// first page is chosen.
        /// </summary>
        public void FromPages() {
            // The reload must come first, because the lookup below checks PageNumber against the
            // pages just read.
            m_pages.Reload();
            PdfPage page = null;
            // A page number missing from the new file becomes the first entry's number. If the
            // file has no pages, PageNumber keeps its old value and ToModel will refuse it.
            if (!m_pages.GetPageByIndex(ref page, PageNumber) && m_pages.Count > 0) {
                PageNumber = m_pages[0].PageNumber;
            }
        }

        /// <summary>
        /// Checks the values and writes them to the model. Returns false with the reason in msg,
        /// leaving the model unchanged, when there is no file, the page is none of the file's
        /// pages or the scale is not above zero.
        /// </summary>
        public bool ToModel(out string msg) {
            // msg is empty on success and holds exactly one reason on failure, from the first
            // check that fails.
            msg = string.Empty;
            PdfPage page = null;
            if (string.IsNullOrEmpty(Filename)) {
                msg = LocalResources.GetString("ERR_PDFIMPORT_FILE_MESSAGE");
                return false;
            }
            // The check uses the list from the last reload, so it depends on FromPages having run
            // for the current file.
            if (!m_pages.GetPageByIndex(ref page, PageNumber)) {
                msg = LocalResources.GetString("ERR_PDFIMPORT_PAGE_MESSAGE");
                return false;
            }
            // Written as !(x > 0) so that NaN fails as well as zero and negative values, since
            // every comparison with NaN is false.
            if (!(ImportScale > 0.0)) {
                msg = LocalResources.GetString("ERR_PDFIMPORT_SCALE_MESSAGE");
                return false;
            }
            // Nothing is written until all checks pass. Filename is not written here because its
            // setter already wrote it to the model.
            m_importModel.ImportRotation = ImportRotation;
            m_importModel.ImportScale = ImportScale;
            m_importModel.IsApplyLineWeights = IsApplyLineWeights;
            m_importModel.IsInferLinetypes = IsInferLinetypes;
            m_importModel.IsConvertSolidFills = IsConvertSolidFills;
            m_importModel.IsImportAsBlock = IsImportAsBlock;
            m_importModel.IsImportImages = IsImportImages;
            m_importModel.IsImportSolidHatches = IsImportSolidHatches;
            m_importModel.IsImportText = IsImportText;
            m_importModel.IsImportVectorGeometry = IsImportVectorGeometry;
            m_importModel.IsJoinLineArcSegments = IsJoinLineArcSegments;
            m_importModel.IsSpecifyInsertionPoint = IsSpecifyInsertionPoint;
            m_importModel.LayerHandling = LayerHandling;
            m_importModel.PageNumber = PageNumber;
            return true;
        }

        private void NotifyPropertyChanged(string name) {
            // With no subscribers the event is null and no notice is sent.
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each name string must equal its public property name, because WPF bindings match
        /// PropertyChanged notices by name.
        /// </summary>
        private void CommonInit() {
            // Every field passes NotifyPropertyChanged as its callback, so a change made through
            // any property raises PropertyChanged under its name.
            m_importRotationProperty = new DataProperty<double>("ImportRotation", NotifyPropertyChanged);
            m_importScaleProperty = new DataProperty<double>("ImportScale", NotifyPropertyChanged);
            m_isApplyLineWeightsProperty = new DataProperty<bool>("IsApplyLineWeights", NotifyPropertyChanged);
            m_isInferLinetypesProperty = new DataProperty<bool>("IsInferLinetypes", NotifyPropertyChanged);
            m_isConvertSolidFillsProperty = new DataProperty<bool>("IsConvertSolidFills", NotifyPropertyChanged);
            m_isImportAsBlockProperty = new DataProperty<bool>("IsImportAsBlock", NotifyPropertyChanged);
            m_isImportImagesProperty = new DataProperty<bool>("IsImportImages", NotifyPropertyChanged);
            m_isImportSolidHatchesProperty = new DataProperty<bool>("IsImportSolidHatches", NotifyPropertyChanged);
            m_isImportTextProperty = new DataProperty<bool>("IsImportText", NotifyPropertyChanged);
            m_isImportVectorGeometryProperty = new DataProperty<bool>("IsImportVectorGeometry", NotifyPropertyChanged);
            m_isJoinLineArcSegmentsProperty = new DataProperty<bool>("IsJoinLineArcSegments", NotifyPropertyChanged);
            m_isSpecifyInsertionPointProperty = new DataProperty<bool>("IsSpecifyInsertionPoint", NotifyPropertyChanged);
            m_layerHandlingProperty = new DataProperty<ImportLayerHandling>("LayerHandling", NotifyPropertyChanged);
            m_pageNumberProperty = new DataProperty<uint>("PageNumber", NotifyPropertyChanged);
        }

        #region Data

        /// <summary>
        /// The two thumbnail heights are shared by every instance and are handed to the page
        /// collection when it is created.
        /// </summary>
        private static readonly uint s_largeThumbnailHeight = 256;
        private static readonly uint s_smallThumbnailHeight = 96;

        /// <summary>
        /// The model and the page collection are set only in the constructor, and the same model
        /// backs both this class and its pages.
        /// </summary>
        private IImportModel m_importModel;
        private PdfPageCollection m_pages;

        /// <summary>
        /// Each field holds the dialog's working value of one model setting until ToModel copies it
        /// back.
        /// </summary>
        private DataProperty<double> m_importRotationProperty;
        private DataProperty<double> m_importScaleProperty;
        private DataProperty<bool> m_isApplyLineWeightsProperty;
        private DataProperty<bool> m_isInferLinetypesProperty;
        private DataProperty<bool> m_isConvertSolidFillsProperty;
        private DataProperty<bool> m_isImportAsBlockProperty;
        private DataProperty<bool> m_isImportImagesProperty;
        private DataProperty<bool> m_isImportSolidHatchesProperty;
        private DataProperty<bool> m_isImportTextProperty;
        private DataProperty<bool> m_isImportVectorGeometryProperty;
        private DataProperty<bool> m_isJoinLineArcSegmentsProperty;
        private DataProperty<bool> m_isSpecifyInsertionPointProperty;
        private DataProperty<ImportLayerHandling> m_layerHandlingProperty;
        private DataProperty<uint> m_pageNumberProperty;
        #endregion
    }
}
