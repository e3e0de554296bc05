/*
 * Holds one PDF page's number, label, size, rotation, scale, unit size and two thumbnail bitmaps,
 * and raises PropertyChanged so that bound views can update. Most properties are backed by a
 * DataProperty, which is created with its property name and NotifyPropertyChanged as its callback.
 * The two stretch modes are plain fields whose setters notify directly. PdfPageCollection sets the
 * stretch modes to None for loading placeholders and back to Uniform when real thumbnails arrive.
 */
using System.ComponentModel;
using aBitmap = System.Drawing.Bitmap;

namespace Autodesk.AutoCAD.Underlay.PdfImport {

    public class PdfPage : INotifyPropertyChanged {
        private DataProperty<aBitmap> m_largeThumbnailProperty;
        private DataProperty<double> m_pageHeightProperty;
        private DataProperty<string> m_pageLabelProperty;
        private DataProperty<uint> m_pageNumberProperty;
        private DataProperty<double> m_pageWidthProperty;
        private DataProperty<double> m_rotationProperty;
        private DataProperty<double> m_scaleProperty;
        private DataProperty<aBitmap> m_smallThumbnailProperty;
        private DataProperty<double> m_unitSizeProperty;
        /// <summary>
        /// Both stretch modes start at Uniform, the mode used for real thumbnails.
        /// </summary>
        private System.Windows.Media.Stretch largeThumbnailStretch = System.Windows.Media.Stretch.Uniform;
        private System.Windows.Media.Stretch smallThumbnailStretch = System.Windows.Media.Stretch.Uniform;

        /// <summary>
        /// Every constructor must call CommonInit first, because each backed property reads its
        /// DataProperty field.
        /// </summary>
        public PdfPage() {
            CommonInit();
        }

        public PdfPage(uint pageNumber, string label) {
            CommonInit();
            // No handler can be attached to PropertyChanged while the constructor is running.
            m_pageNumberProperty.SetValueSilent(pageNumber);
            m_pageLabelProperty.SetValueSilent(label);
        }

        // The page thumbnail; a loading image until thumbnail generation is complete.
        public aBitmap LargeThumbnail {
            get {
                return m_largeThumbnailProperty.Value;
            }
            set {
                m_largeThumbnailProperty.Value = value;
            }
        }

        public System.Windows.Media.Stretch LargeThumbnailStretch {
            get {
                return largeThumbnailStretch;
            }
            set {
                // Notifies on every assignment, even when the value is unchanged.
                largeThumbnailStretch = value;
                NotifyPropertyChanged("LargeThumbnailStretch");
            }
        }

        public System.Windows.Media.Stretch SmallThumbnailStretch {
            get {
                return smallThumbnailStretch;
            }
            set {
                smallThumbnailStretch = value;
                NotifyPropertyChanged("SmallThumbnailStretch");
            }
        }

        /// <summary>
        /// Public, so outside code can raise a change notice for any property name; it does nothing
        /// while no handler is attached.
        /// </summary>
        public void NotifyPropertyChanged(string name) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        public double PageHeight {
            get {
                // PDFPaperSizeTraits rounds this value to a whole number and compares it with
                // its sheet table.
                return m_pageHeightProperty.Value;
            }
            set {
                m_pageHeightProperty.Value = value;
            }
        }

        public string PageLabel {
            get {
                return m_pageLabelProperty.Value;
            }
            set {
                m_pageLabelProperty.Value = value;
            }
        }

        public uint PageNumber {
            get {
                // PdfPageCollection indexes pages by this number; changing it afterwards leaves
                // the page filed under its old number.
                return m_pageNumberProperty.Value;
            }
            set {
                m_pageNumberProperty.Value = value;
            }
        }

        public double PageWidth {
            get {
                return m_pageWidthProperty.Value;
            }
            set {
                m_pageWidthProperty.Value = value;
            }
        }

        public double Rotation {
            get {
                return m_rotationProperty.Value;
            }
            set {
                m_rotationProperty.Value = value;
            }
        }

        public double Scale {
            get {
                return m_scaleProperty.Value;
            }
            set {
                m_scaleProperty.Value = value;
            }
        }

        // The page thumbnail; a loading image until thumbnail generation is complete.
        public aBitmap SmallThumbnail {
            get {
                return m_smallThumbnailProperty.Value;
            }
            set {
                m_smallThumbnailProperty.Value = value;
            }
        }

        public double UnitSize {
            get {
                // PDFPaperSizeTraits multiplies this by 1/72, and by 25.4 more for metric pages,
                // to get its size factor.
                return m_unitSizeProperty.Value;
            }
            set {
                m_unitSizeProperty.Value = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each name string must equal its public property name, because WPF bindings match
        /// PropertyChanged notices by name.
        /// </summary>
        private void CommonInit() {

            m_largeThumbnailProperty = new DataProperty<aBitmap>("LargeThumbnail", NotifyPropertyChanged);
            m_pageHeightProperty = new DataProperty<double>("PageHeight", NotifyPropertyChanged);
            m_pageLabelProperty = new DataProperty<string>("PageLabel", NotifyPropertyChanged);
            m_pageNumberProperty = new DataProperty<uint>("PageNumber", NotifyPropertyChanged);
            m_pageWidthProperty = new DataProperty<double>("PageWidth", NotifyPropertyChanged);
            m_rotationProperty = new DataProperty<double>("Rotation", NotifyPropertyChanged);
            m_scaleProperty = new DataProperty<double>("Scale", NotifyPropertyChanged);
            m_smallThumbnailProperty = new DataProperty<aBitmap>("SmallThumbnail", NotifyPropertyChanged);
            m_unitSizeProperty = new DataProperty<double>("UnitSize", NotifyPropertyChanged);
        }
    }
}
