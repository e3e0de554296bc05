/*
 * Lets the user turn the layers of the underlay references in the active drawing on and off. The
 * constructor starts a transaction on the active document, fills the combo box with the references
 * and selects the one remembered from the last use. Selecting a reference runs the quick filter
 * and rebuilds the checked layer list. Each check toggle writes the new layer state at once and
 * redraws. For each reference, UnderlayRefInfoItem keeps one filter flag and one changed flag per
 * layer, in the same order as the layer collection. On close, OK commits as is, while any other
 * result first flips back every layer marked as changed and then commits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Underlay;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Internal.Forms;
using Autodesk.Windows;
using Autodesk.Windows.Forms;
using Autodesk.Internal.Windows;

namespace Autodesk.AutoCAD.Underlay
{
	public partial class UnderlayLayersDialog : Form
	{
		/// <summary>
		/// Stays open from construction until close, so every layer edit made in the dialog goes
		/// into this one transaction; Commit ends it and Dispose releases it.
		/// </summary>
		private Autodesk.AutoCAD.DatabaseServices.Transaction m_activeTransaction;

		/// <summary>
		/// Static, so the reference chosen last is remembered across instances of the dialog and is
		/// selected again when the constructor gets a null id.
		/// </summary>
		private static ObjectId m_underlayIdLast = ObjectId.Null;
		private UnderlayRefInfoItem m_curUnderlayRef;
		/// <summary>
		/// Starts at -1 so that the first real selection, index 0 or more, is never skipped by the
		/// same-index check in comboBoxUnderlay_SelectedIndexChanged.
		/// </summary>
		private int m_LastSelectedIndex = -1;
		/// <summary>
		/// Set in OnClosed; after that, DrawItem and the search box handler return without doing
		/// anything.
		/// </summary>
		private bool m_bDialogClosed;
		/// <summary>
		/// True while UpdateLayersListView rebuilds the list, so layerListView_ItemChecked ignores
		/// check changes made by the rebuild and does not write them to the layers.
		/// </summary>
		private bool m_bListViewChanged;
		private LayerFilterManager m_layerFilterMgr = new LayerFilterManager();

		private ListViewColumnSorter m_lvwColumnSorter;
		private Autodesk.AutoCAD.Internal.Forms.HelpProvider m_helpProvider;

		private System.ComponentModel.IContainer components;

		private const string HIDC_LAYERMANAGER_QUICKFILTER_TEXTBOX = "HIDC_LAYERMANAGER_QUICKFILTER_TEXTBOX";
		private const string HIDC_UNDERLAYLAYERS_STATECOLUMNHEADER = "HIDC_UNDERLAYLAYERS_STATECOLUMNHEADER";
		private const string HIDC_UNDERLAYLAYERS_NAMECOLUMNHEADER = "HIDC_UNDERLAYLAYERS_NAMECOLUMNHEADER";

		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonHelp;
		private Autodesk.AutoCAD.Underlay.LayerListView layerListView;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem layersOnToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem layersOffToolStripMenuItem;
		private Autodesk.AutoCAD.Internal.Forms.ExColumnHeader layerStateColumnHeader;
		private Autodesk.AutoCAD.Internal.Forms.ExColumnHeader layerNameColumnHeader;
		private System.Windows.Forms.Label labelSelectUnderlay;
		private System.Windows.Forms.Label labelFilterLayers;
		private Autodesk.AutoCAD.Underlay.ToolTipComboBox comboBoxUnderlay;
		private Autodesk.AutoCAD.Internal.SearchBox layerSearchBox;
		private System.Windows.Forms.Label labelNoLayers;

		/// <summary>
		/// Base icon size; ScaleControl multiplies it by the scale factor, so a factor of 1.5 gives
		/// 24 by 24 icons.
		/// </summary>
		private Size m_IconSize = new Size(16, 16);
		private ControlToolTip m_tooltip = new ControlToolTip();

		/// <summary>
		/// Wraps one underlay reference for the combo box and keeps two per-layer flag lists whose
		/// indexes match the reference's layer collection.
		/// </summary>
		internal class UnderlayRefInfoItem : IComparable, IDisposable, IToolTipItem
		{
			// CTOR
			public UnderlayRefInfoItem(UnderlayReference underlayRef, ValidateFileType.FileType fileType)
			{
				_underlayRef = underlayRef;
				_fileType = fileType;
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			// Implement IDisposable
			// NOTE: Leave out the finalizer altogether if this class doesn't 
			// own unmanaged resources itself, but leave the other methods
			// exactly as they are. 
			protected virtual void Dispose(bool disposing)
			{
				if (disposing)
				{
					if (null != _layersFilterState)
						_layersFilterState.Clear();
				}

			}

			/// <summary>
			/// Gives access to the wrapped reference object; Name, RefId and LayerCollection below
			/// all read from it.
			/// </summary>
			public UnderlayReference UnderlayRef { get { return _underlayRef; } }

			public string Name { get { return _underlayRef.Name; } }

			public ObjectId RefId { get { return _underlayRef.Id; } }

			public UnderlayLayerCollection LayerCollection { get { return _underlayRef.UnderlayLayerCollection; } }

			/// <summary>
			/// Built on first read with one true per layer, so at first every layer passes the
			/// filter; stays null when the reference has no layers.
			/// </summary>
			public List<bool> LayersFilterState
			{
				get
				{
					if (_layersFilterState == null)
					{
						UnderlayLayerCollection layers = _underlayRef.UnderlayLayerCollection;
						if (layers != null && layers.Count > 0)
						{
							_layersFilterState = new List<bool>();
							for (int i = 0; i < layers.Count; ++i)
								_layersFilterState.Add(true);
						}
					}
					return _layersFilterState;
				}
			}

			/// <summary>
			/// Built on first read with one false per layer. Each check toggle flips the layer's
			/// entry, so on, off, on leaves it true and on, off leaves it false; Commit(false)
			/// reverts only the layers whose entry is true. Stays null when there are no layers.
			/// </summary>
			public List<bool> LayersChangeState
			{
				get
				{
					if (_layersChangeState == null)
					{
						UnderlayLayerCollection layers = _underlayRef.UnderlayLayerCollection;
						if (layers != null && layers.Count > 0)
						{
							_layersChangeState = new List<bool>();
							for (int i = 0; i < layers.Count; ++i)
								_layersChangeState.Add(false);
						}
					}
					return _layersChangeState;
				}
			}

			/// <summary>
			/// Reads the icon fields from the dialog at each call, so it returns the bitmaps
			/// rescaled by ScaleControl; an unknown file type gives null.
			/// </summary>
			public Bitmap FileIcon(UnderlayLayersDialog dialog)
			{
				switch (_fileType)
				{
					case ValidateFileType.FileType.ekDwf:
						return dialog._dwfIcon;
					case ValidateFileType.FileType.ekDgn:
						return dialog._dgnIcon;
					case ValidateFileType.FileType.ekPdf:
						return dialog._pdfIcon;
					default:
						return null;
				}
			}

			public string ToolTipText { get; set; }

			public int Height { get; set; }

			/// <summary>
			/// Opens the reference for write only when it is not already write-enabled, so repeated
			/// toggles do not upgrade it twice.
			/// </summary>
			public void UpgradeOpen()
			{
				if (!_underlayRef.IsWriteEnabled)
					_underlayRef.UpgradeOpen();
			}

			public override string ToString()
			{
				return Name;
			}

			/// <summary>
			/// When set, MeasureItem adds SeparatorHeight to the item and DrawItem draws a line in
			/// that extra strip.
			/// </summary>
			public bool WithSeparator { get { return _withSeparator; } set { _withSeparator = value; } }

			internal const int SeparatorHeight = 5;
			internal const int BorderGap = 4;
			internal const int ImageTextGap = 10;

			// IComparable
			public int CompareTo(object obj)
			{
				UnderlayRefInfoItem item = (UnderlayRefInfoItem)obj;
				return String.Compare(this.Name, item.Name, StringComparison.Ordinal);
			}

			private UnderlayReference _underlayRef;

			private List<bool> _layersFilterState;
			public List<bool> _layersChangeState;
			private bool _withSeparator;

			private ValidateFileType.FileType _fileType = ValidateFileType.FileType.ekUnknow;
		}

		/// <summary>
		/// Holds the current quick filter string and writes the per-layer filter flags of a
		/// reference item.
		/// </summary>
		internal class LayerFilterManager : IDisposable
		{
			public LayerFilterManager() { }

			public void Dispose() { }

			/// <summary>
			/// Sets the stored string to null, so the next FilterLayers call with any string, even
			/// "", counts as a change and filters again.
			/// </summary>
			public void Reset()
			{
				FilterString = null;
			}

			public string FilterString { get; private set; }

			/// <summary>
			/// Returns true only when the value differs from the stored string, which it then
			/// replaces; a repeated value returns false.
			/// </summary>
			private bool InitFilterString(string value)
			{
				try
				{
					if (FilterString != value)
					{
						FilterString = value;
						return true;
					}
					return false;
				}
				catch
				{
					return false;
				}
			}

			/// <summary>
			/// Returns false, leaving the flags alone, when the item is null, has no layers, or the
			/// string is the same as last time; otherwise it recomputes every non-null layer's flag
			/// and returns true, so callers rebuild the list only on true.
			/// </summary>
			public bool FilterLayers(string filterString, UnderlayRefInfoItem underlayRef)
			{
				if (underlayRef == null)
					return false;

				UnderlayLayerCollection layers = underlayRef.LayerCollection;
				if (layers.Count == 0 || !InitFilterString(filterString))
					return false;

				List<bool> layersFilterState = underlayRef.LayersFilterState;
				for (int i = 0; i < layers.Count; ++i)
				{
					UnderlayLayer layer = layers[i];
					if (null != layer)
					{
						layersFilterState[i] = DoQuickFilter(layer);
					}
				}

				return true;
			}

			/// <summary>
			/// A null or empty filter lets every layer through; otherwise the layer name is matched
			/// against the filter by WcMatchEx.
			/// </summary>
			private bool DoQuickFilter(UnderlayLayer layer)
			{
				if (string.IsNullOrEmpty(FilterString))
					return true;

				return Internal.Utils.WcMatchEx(layer.Name, FilterString, true);
			}
		}

		/// <summary>
		/// The id, when not null, replaces the remembered reference. The help prefix follows the
		/// file type and stays unset for ekAll.
		/// </summary>
		internal UnderlayLayersDialog(ObjectId id, ValidateFileType.FileType fileType)
		{
			InitializeComponent();

			this.SuspendLayout();
			// Adds the state column first and the name column second; the sorter uses these
			// indexes, and column 1 sorts by name.
			layerListView.Columns.AddRange(new ExColumnHeader[] { layerStateColumnHeader, layerNameColumnHeader });
			m_lvwColumnSorter = new ListViewColumnSorter();
			m_lvwColumnSorter.SortColumn = 1;
			layerListView.ListViewItemSorter = m_lvwColumnSorter;
			this.ResumeLayout();

			// Makes the combo box items as tall as the file icon.
			comboBoxUnderlay.ItemHeight = _dwfIcon.Size.Height;

			layerListView.EnableAutoScaleColumnHeader(this);

			layerListView.ShowItemToolTips = false;
			m_tooltip.SetToolTipForChildItems(layerListView);
			comboBoxUnderlay.Tooltip = m_tooltip;

			// The transaction is opened before any reference is selected, so the layer edits made
			// by the selection handlers all go into it.
			m_activeTransaction = Autodesk.AutoCAD.ApplicationServices.Core.Application.
				DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction();
			m_helpProvider = new Internal.Forms.HelpProvider();

			this.Text = LocalResources.GetString("IDS_LAYERDIALOGTITLE");
			if (fileType != ValidateFileType.FileType.ekAll)
			{
				if (fileType == ValidateFileType.FileType.ekDgn)
					m_helpProvider.HelpPrefix = "DGNL";
				else if (fileType == ValidateFileType.FileType.ekDwf)
					m_helpProvider.HelpPrefix = "DWFL";
				else
					m_helpProvider.HelpPrefix = "PDFL";
			}
			m_helpProvider.HelpTopic = "UnderlayLayersDialog";

			if (!id.IsNull)
				m_underlayIdLast = id;

			List<UnderlayRefInfoItem> lstRef = GetAllUnderlayRef();
			// Selects the index of the remembered reference, or the first item when it is not in
			// the list; setting SelectedIndex runs the selection handler, which fills the layer
			// list. With no references, the combo box and search box are disabled.
			if (lstRef != null && lstRef.Count > 0)
			{
				int nRef = 0;
				if (m_underlayIdLast != ObjectId.Null)
				{
					for (int nIndex = 0; nIndex < lstRef.Count; ++nIndex)
					{
						UnderlayRefInfoItem refInfo = lstRef[nIndex];
						if (refInfo != null && refInfo.RefId == m_underlayIdLast)
						{
							nRef = nIndex;
							break;
						}
					}
				}
				comboBoxUnderlay.DataSource = lstRef;
				comboBoxUnderlay.SelectedIndex = nRef;
			}
			else
			{
				comboBoxUnderlay.Enabled = false;
				layerSearchBox.Enabled = false;
			}

			m_helpProvider.Add(layerSearchBox, HIDC_LAYERMANAGER_QUICKFILTER_TEXTBOX);
			m_helpProvider.Add(layerStateColumnHeader, HIDC_UNDERLAYLAYERS_STATECOLUMNHEADER);
			m_helpProvider.Add(layerNameColumnHeader, HIDC_UNDERLAYLAYERS_NAMECOLUMNHEADER);
		}

		/// <summary>
		/// After the normal scaling, the three file icons and the state image list are resized from
		/// the 16 by 16 base size; nothing is resized when the factor is one.
		/// </summary>
		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			base.ScaleControl(factor, specified);

			this.OnScaleControl(factor);
			ScaleFactor2D scale = factor.ToScaleFactor2D();
			if (scale != ScaleFactor2D.One)
			{
				_dwfIcon = new Bitmap(_dwfIcon, scale.Scale(m_IconSize));
				_dgnIcon = new Bitmap(_dgnIcon, scale.Scale(m_IconSize));
				_pdfIcon = new Bitmap(_pdfIcon, scale.Scale(m_IconSize));
				imageList1.ImageSize = scale.Scale(m_IconSize);
			}
		}

		/// <summary>
		/// The ItemCheck handler is attached only here, after the constructor's selection has
		/// already filled the list, so that initial fill never reaches it.
		/// </summary>
		private void UnderlayLayersDialog_Load(object sender, EventArgs e)
		{
			ClearSearchBox();
			layerListView.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.layerListView_ItemChecked);
		}

		Bitmap _dwfIcon = AdaptiveImage.Bitmap(new Uri("pack://application:,,,/ZalneRia;component/Resources/Images/DWF_File_Icon.tif"));
		Bitmap _dgnIcon = AdaptiveImage.Bitmap(new Uri("pack://application:,,,/ZalneRia;component/Resources/Images/DGN_File_Icon.tif"));
		Bitmap _pdfIcon = AdaptiveImage.Bitmap(new Uri("pack://application:,,,/ZalneRia;component/Resources/Images/PDF_File_Icon.tif"));

		private void comboBoxUnderlay_MouseHover(object sender, EventArgs e)
		{
			if (m_curUnderlayRef != null)
			{
				m_tooltip.Content = m_curUnderlayRef.Name;
				m_tooltip.Show();
			}
		}

		private void comboBoxUnderlay_MouseLeave(object sender, EventArgs e)
		{
			if (m_tooltip.IsOpen)
				m_tooltip.Close(true);
		}

		/// <summary>
		/// Skips work when the index did not change. A valid reference becomes current and is
		/// remembered for the next dialog; a reference without layers empties the list and shows
		/// the no-layers label.
		/// </summary>
		private void comboBoxUnderlay_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_LastSelectedIndex == comboBoxUnderlay.SelectedIndex)
				return;

			UnderlayRefInfoItem curUnderlayRef = comboBoxUnderlay.SelectedItem as UnderlayRefInfoItem;

			if (curUnderlayRef != null && curUnderlayRef.UnderlayRef != null)
			{
				m_curUnderlayRef = curUnderlayRef;
				m_underlayIdLast = curUnderlayRef.RefId;

				if (m_curUnderlayRef.LayerCollection != null && m_curUnderlayRef.LayerCollection.Count > 0)
				{
					layerSearchBox.Enabled = true;
					labelNoLayers.Visible = false;
					// the filter in the search box applies to this underlay too; "" and not null, so that an
					// empty box also clears a filter that this underlay kept from before
					m_layerFilterMgr.Reset();
					m_layerFilterMgr.FilterLayers(layerSearchBox.IsEditEmpty ? "" : layerSearchBox.Text, m_curUnderlayRef);
					UpdateLayersListView();
				}
				else
				{
					layerListView.Items.Clear();
					layerSearchBox.Enabled = false;
					labelNoLayers.Visible = true;
				}
			}
			m_LastSelectedIndex = comboBoxUnderlay.SelectedIndex;
		}

		/// <summary>
		/// Rebuilds the list from the current reference: it skips layers with empty names and
		/// layers whose filter flag is false. Each item's check is set from the layer's on state,
		/// and the layer name is stored both as the item key and as the name sub-item.
		/// </summary>
		private void UpdateLayersListView()
		{
			m_bListViewChanged = true;
			layerListView.Items.Clear();

			if (m_curUnderlayRef != null)
			{
				UnderlayLayerCollection layers = m_curUnderlayRef.LayerCollection;
				if (layers != null && layers.Count > 0)
				{
					List<bool> layersFilterState = m_curUnderlayRef.LayersFilterState;
					for (int layerIndex = 0; layerIndex < layers.Count; layerIndex++)
					{
						UnderlayLayer layer = layers[layerIndex];
						if ((layer.Name.Length > 0) && layersFilterState[layerIndex])	// filter layers
						{
							ListViewItem item = new ListViewItem();
							item.Checked = (layer.State == Autodesk.AutoCAD.DatabaseServices.UnderlayLayerState.On);
							item.SubItems.Add(layer.Name);
							item.Name = layer.Name;

							layerListView.Items.Add(item);
						}
					}
				}
			}
			m_bListViewChanged = false;
		}

		/// <summary>
		/// Item height is the icon height plus the scaled separator strip, so at scale 1 a 16-pixel
		/// icon with a separator gives 21.
		/// </summary>
		private void comboBoxUnderlay_MeasureItem(object sender, MeasureItemEventArgs e)
		{
			UnderlayRefInfoItem item = comboBoxUnderlay.Items[e.Index] as UnderlayRefInfoItem;
			if(item != null)
			{
				item.Height = item.FileIcon(this)?.Height ?? 0;
				if (item.WithSeparator)
					item.Height += (UnderlayRefInfoItem.SeparatorHeight * this.GetAbsoluteScaleFactor().Y);

				e.ItemHeight = item.Height;
			}
		}

		/// <summary>
		/// Draws the icon, then the name, then the separator below both. At scale 1 with a 16-pixel
		/// icon, the text starts 4 + 16 + 10 = 30 pixels from the left and is centred in the height
		/// left after removing the separator strip.
		/// </summary>
		private void comboBoxUnderlay_DrawItem(object sender, DrawItemEventArgs e)
		{
			if (m_bDialogClosed || e.Index == -1)
				return;

			UnderlayRefInfoItem item = comboBoxUnderlay.Items[e.Index] as UnderlayRefInfoItem;
			if (item == null)
				return;

			e.DrawBackground();

			ScaleFactor2D scale = this.GetAbsoluteScaleFactor();

			Rectangle itemBounds = e.Bounds;
			if (item.WithSeparator)
				itemBounds.Height -= (UnderlayRefInfoItem.SeparatorHeight * scale.Y);

			Bitmap fileIcon = item.FileIcon(this);
			Size imageSize = fileIcon?.Size ?? Size.Empty;

			// Draw the item image
			if (fileIcon != null)
			{
				Rectangle imageRect = new Rectangle(itemBounds.Left + UnderlayRefInfoItem.BorderGap * scale.X, itemBounds.Top, imageSize.Width, imageSize.Height);
				e.Graphics.DrawImage(fileIcon, imageRect);
			}

			// Calculate the Item Text Rectangle
			Size fontSize = TextRenderer.MeasureText(item.Name, comboBoxUnderlay.Font);
			int nLeftGap = UnderlayRefInfoItem.BorderGap * scale.X +
						 imageSize.Width + UnderlayRefInfoItem.ImageTextGap * scale.X;

			Rectangle itemRect = new Rectangle(itemBounds.Left + nLeftGap,
											   itemBounds.Top,
											   itemBounds.Width - nLeftGap,
											   fontSize.Height);
			itemRect.Y += (itemBounds.Height - itemRect.Height) / 2;

			// The tooltip text is worked out only on the first draw: the full name if the text is
			// wider than its area, otherwise "" so no tooltip is shown.
			if (item.ToolTipText == null)
			{
				if (fontSize.Width > itemRect.Width)
					item.ToolTipText = item.Name;
				else
					item.ToolTipText = "";		// Already clipped
			}

			// Draw item text
			using (Brush br = new SolidBrush(e.ForeColor))
			using (StringFormat format = new StringFormat())
			{
				format.LineAlignment = StringAlignment.Center;
				format.Alignment = StringAlignment.Near;
				e.Graphics.DrawString(item.Name, e.Font, br, itemRect, format);
			}

			// Draw the separator
			if ((item.WithSeparator) && ((e.State & DrawItemState.ComboBoxEdit) != DrawItemState.ComboBoxEdit))
			{
				Rectangle separatorRect = new Rectangle(e.Bounds.Left, itemBounds.Bottom, e.Bounds.Width, e.Bounds.Height - itemBounds.Height);
				using (Brush fillBrush = new SolidBrush(comboBoxUnderlay.BackColor))
				{
					e.Graphics.FillRectangle(fillBrush, separatorRect);
				}

				int y = separatorRect.Top + (UnderlayRefInfoItem.SeparatorHeight * scale.Y) / 2;
				e.Graphics.DrawLine(SystemPens.ControlText, separatorRect.Left + UnderlayRefInfoItem.BorderGap * scale.X, y,
									separatorRect.Width - (UnderlayRefInfoItem.BorderGap * 2) * scale.X, y);
			}
		}

		/// <summary>
		/// An empty box passes null, so clearing the box removes the filter; the list is rebuilt
		/// only when FilterLayers reports a change.
		/// </summary>
		private void SearchBox_TextChanged(object sender, EventArgs e)
		{
			try
			{
				if (m_bDialogClosed)
					return;

				// retrieve the serach string from the SearchBox control
				string filterString = null;
				if (layerSearchBox.IsEditEmpty)
					filterString = null;
				else
					filterString = layerSearchBox.Text;

				// Filter if required
				if ((m_curUnderlayRef != null) && m_layerFilterMgr.FilterLayers(filterString, m_curUnderlayRef))
				{
					// update the LayerListView with the filtered list
					UpdateLayersListView();
				}

				// update the serach editor
				if (filterString != null)
				{
					// Sets the box text back to the manager's stored string when the two differ,
					// for example when filtering was skipped because the reference has no layers.
					if (layerSearchBox.Text != m_layerFilterMgr.FilterString)
						layerSearchBox.Text = m_layerFilterMgr.FilterString;
				}
			}
			catch { }
		}

		//Clears layer filter text box.
		internal void ClearSearchBox()
		{
			if (null != m_layerFilterMgr)
				m_layerFilterMgr.Reset();

			if (null != layerSearchBox)
			{
				layerSearchBox.ClearEditor();
				layerSearchBox.ForeColor = Color.FromKnownColor(KnownColor.GrayText);
			}
		}

		/// <summary>  
		/// This method sorts layer list view.
		/// <param name="sender">Layer list view.</param>   
		/// <param name="e">Mouse event arguments.</param>
		/// </summary>
		private void layerListView_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Clicking the sorted column again reverses the order; clicking another column sorts
			// that column in ascending order.
			if (e.Column == m_lvwColumnSorter.SortColumn)
			{
				// Reverse the current sort direction for this column.
				if (m_lvwColumnSorter.Order == System.Windows.Forms.SortOrder.Ascending)
					m_lvwColumnSorter.Order = System.Windows.Forms.SortOrder.Descending;
				else
					m_lvwColumnSorter.Order = System.Windows.Forms.SortOrder.Ascending;

			}
			else
			{
				// Set the column number that is to be sorted; default to ascending.
				m_lvwColumnSorter.SortColumn = e.Column;
				m_lvwColumnSorter.Order = System.Windows.Forms.SortOrder.Ascending;
			}

			// Perform the sort with these new sort options.
			layerListView.Sort();
		}

		/// <summary>  
		/// This method handles context menu opening event.
		/// <param name="sender">Context menu object.</param>   
		/// <param name="e">Menu event args.</param>
		/// </summary>
		private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Opens the menu only when the current reference has layers, at least one row is
			// selected, and the cursor is below the header, so a right-click on the header does
			// not show it.
			if ((m_curUnderlayRef != null) &&
				(m_curUnderlayRef.LayerCollection != null) && (m_curUnderlayRef.LayerCollection.Count > 0) &&
				(layerListView.Columns.Count > 0) && (layerListView.SelectedItems.Count > 0) &&
				(layerListView.PointToClient(Cursor.Position).Y > layerListView.HeaderHeight))	// item selected
				e.Cancel = false;
			else
				e.Cancel = true;
		}

		/// <summary>
		/// Setting Checked on each selected row raises ItemCheck, so every selected layer is
		/// written and redrawn through layerListView_ItemChecked.
		/// </summary>
		private void layersOnToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			foreach (ListViewItem item in layerListView.SelectedItems)
			{
				item.Checked = true;
			}
		}

		private void layersOffToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			foreach (ListViewItem item in layerListView.SelectedItems)
			{
				item.Checked = false;
			}
		}

		/// <summary>
		/// Finds the first layer whose name equals the row key, sets its state from the new check
		/// value, stores it back at that index, flips its changed flag and redraws the reference.
		/// </summary>
		private void layerListView_ItemChecked(object sender, ItemCheckEventArgs e)
		{
			if (m_bListViewChanged)
				return;

			if (m_curUnderlayRef != null)
			{
				try
				{
					m_curUnderlayRef.UpgradeOpen();

					ListViewItem item = layerListView.Items[e.Index];
					if (item != null)
					{
						UnderlayLayerCollection layerCollection = m_curUnderlayRef.LayerCollection;

						// Get the layer from the collection
						int layerIndex = 0;
						foreach (UnderlayLayer layer in layerCollection)
						{
							if (item.Name == layer.Name)
							{
								UnderlayLayer newLayer = layer;	// Needed for warning in vs 2010
								newLayer.State = (e.NewValue == CheckState.Checked ?
												  Autodesk.AutoCAD.DatabaseServices.UnderlayLayerState.On :
												  Autodesk.AutoCAD.DatabaseServices.UnderlayLayerState.Off);
								layerCollection[layerIndex] = newLayer;

								// A flip rather than a set, so checking and then unchecking a
								// layer leaves nothing for Commit(false) to revert.
								m_curUnderlayRef.LayersChangeState[layerIndex] = !m_curUnderlayRef.LayersChangeState[layerIndex];

								m_curUnderlayRef.UnderlayRef.Draw();
								Autodesk.AutoCAD.ApplicationServices.Core.Application.UpdateScreen();
								break;
							}
							layerIndex++;
						}
					}
				}
				catch
				{
					// the layer is left as it was, so its box is too
					e.NewValue = e.CurrentValue;
				}
			}
		}

		/// <summary>
		/// Centres the no-layers label over the list. With a 300-pixel list and a 200-pixel label,
		/// it is offset 50 pixels; a label as wide as the list or wider is shrunk to the list width
		/// minus 5 and placed 5 pixels in. Its top is set halfway down the list.
		/// </summary>
		private void UnderlayLayersDialog_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// adjust the "No 'xxx' files..." control position to the center of the layer list view
			if (labelNoLayers.Visible)
			{
				int deltaX = (layerListView.Width - labelNoLayers.Width) / 2;
				if (deltaX <= 0)
				{
					labelNoLayers.Width = layerListView.Width - 5;
					deltaX = 5;
				}
				Point pt = layerListView.Location;
				labelNoLayers.Location = new Point(pt.X + deltaX, pt.Y + layerListView.Height / 2);
			}
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// Any result other than OK, including closing with the title bar, counts as a cancel; the
		/// closed flag is set after Commit so later draws and text events stop.
		/// </summary>
		protected override void OnClosed(System.EventArgs e)
		{
			if (this.DialogResult == DialogResult.OK)
				Commit(true);
			else
				Commit(false);

			m_bDialogClosed = true;

			base.OnClosed(e);
		}

		/// <summary>
		/// For a cancel, each changed layer in every combo box item is toggled back: on becomes off
		/// and off becomes on. The transaction is then committed in both cases, so a cancel stores
		/// the states as they were before the dialog.
		/// </summary>
		private void Commit(bool bCommit)
		{
			if (m_activeTransaction != null)
			{
				if (bCommit == false)
				{
					for (int i = 0; i < comboBoxUnderlay.Items.Count; i++)
					{
						UnderlayRefInfoItem item = comboBoxUnderlay.Items[i] as UnderlayRefInfoItem;
						if (item != null)
						{
							UnderlayLayerCollection layers = item.LayerCollection;
							if (layers != null && layers.Count > 0)
							{
								List<bool> layersChangeState = item.LayersChangeState;
								int j = 0;
								foreach (UnderlayLayer layer in layers)
								{
									if (layersChangeState[j])
									{
										UnderlayLayer tempLayer = layer;
										tempLayer.State = (tempLayer.State == Autodesk.AutoCAD.DatabaseServices.UnderlayLayerState.On ?
														   Autodesk.AutoCAD.DatabaseServices.UnderlayLayerState.Off :
														   Autodesk.AutoCAD.DatabaseServices.UnderlayLayerState.On);
										layers[j] = tempLayer;
									}
									j++;
								}
							}
						}
					}
				}

				m_activeTransaction.Commit();
				Autodesk.AutoCAD.ApplicationServices.Core.Application.UpdateScreen();
			}
		}

		private void buttonHelp_Click(object sender, System.EventArgs e)
		{
			m_helpProvider.InvokeHelp();
		}

		private void UnderlayLayersDialog_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent)
		{
			m_helpProvider.InvokeHelp();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Disposes the transaction, the reference items with their filter lists, the filter
			// manager and the search box along with the designer components.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();

					if (m_activeTransaction != null)
						m_activeTransaction.Dispose();

					if (layerListView != null)
						layerListView.Clear();

					if (comboBoxUnderlay != null && comboBoxUnderlay.Items.Count > 0)
					{
						for (int i = 0; i < comboBoxUnderlay.Items.Count; ++i)
						{
							UnderlayRefInfoItem item = comboBoxUnderlay.Items[i] as UnderlayRefInfoItem;
							if (item != null)
								item.Dispose();
						}
					}

					if (null != m_layerFilterMgr)
						m_layerFilterMgr.Dispose();

					if (null != layerSearchBox)
						layerSearchBox.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// It's Windows Forms Designer generated code.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UnderlayLayersDialog));
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonHelp = new System.Windows.Forms.Button();
			this.layerListView = new Autodesk.AutoCAD.Underlay.LayerListView();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.layersOnToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.layersOffToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.layerStateColumnHeader = new Autodesk.AutoCAD.Internal.Forms.ExColumnHeader();
			this.layerNameColumnHeader = new Autodesk.AutoCAD.Internal.Forms.ExColumnHeader();
			this.labelSelectUnderlay = new System.Windows.Forms.Label();
			this.labelFilterLayers = new System.Windows.Forms.Label();
			this.comboBoxUnderlay = new Autodesk.AutoCAD.Underlay.ToolTipComboBox();
			this.layerSearchBox = new Autodesk.AutoCAD.Internal.SearchBox();
			this.labelNoLayers = new System.Windows.Forms.Label();
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			//
			// buttonOK
			//
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			//
			// buttonCancel
			//
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			//
			// buttonHelp
			//
			resources.ApplyResources(this.buttonHelp, "buttonHelp");
			this.buttonHelp.Name = "buttonHelp";
			this.buttonHelp.UseVisualStyleBackColor = true;
			this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
			//
			// layerListView
			//
			resources.ApplyResources(this.layerListView, "layerListView");
			this.layerListView.CheckBoxes = true;
			this.layerListView.ContextMenuStrip = this.contextMenuStrip1;
			this.layerListView.DoubleClickActivation = false;
			this.layerListView.FullRowSelect = true;
			this.layerListView.HeaderContextMenu = null;
			this.layerListView.LastRightClickedColumn = -1;
			this.layerListView.Name = "layerListView";
			this.layerListView.ShowItemToolTips = true;
			this.layerListView.SortColumn = -1;
			this.layerListView.SortOnColumnClick = true;
			this.layerListView.StateImageList = this.imageList1;
			this.layerListView.UseCompatibleStateImageBehavior = false;
			this.layerListView.View = System.Windows.Forms.View.Details;
			this.layerListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.layerListView_ColumnClick);
			//
			// contextMenuStrip1
			//
			this.contextMenuStrip1.DropShadowEnabled = false;
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.layersOnToolStripMenuItem,
            this.layersOffToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.contextMenuStrip1.ShowImageMargin = false;
			resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
			this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
			//
			// layersOnToolStripMenuItem
			//
			this.layersOnToolStripMenuItem.Name = "layersOnToolStripMenuItem";
			resources.ApplyResources(this.layersOnToolStripMenuItem, "layersOnToolStripMenuItem");
			this.layersOnToolStripMenuItem.Click += new System.EventHandler(this.layersOnToolStripMenuItem_Click);
			//
			// layersOffToolStripMenuItem
			//
			this.layersOffToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.layersOffToolStripMenuItem.Name = "layersOffToolStripMenuItem";
			resources.ApplyResources(this.layersOffToolStripMenuItem, "layersOffToolStripMenuItem");
			this.layersOffToolStripMenuItem.Click += new System.EventHandler(this.layersOffToolStripMenuItem_Click);
			//
			// imageList1
			//
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageList1.Images.Add(AdaptiveImage.Bitmap(new Uri("pack://application:,,,/ZalneRia;component/Resources/Images/Layer_Off.tif")));
			this.imageList1.Images.Add(AdaptiveImage.Bitmap(new Uri("pack://application:,,,/ZalneRia;component/Resources/Images/layer_on.tif")));
			//
			// layerStateColumnHeader
			//
			this.layerStateColumnHeader.AllowCellEdit = false;
			resources.ApplyResources(this.layerStateColumnHeader, "layerStateColumnHeader");
			//
			// layerNameColumnHeader
			//
			this.layerNameColumnHeader.AllowCellEdit = false;
			resources.ApplyResources(this.layerNameColumnHeader, "layerNameColumnHeader");
			//
			// labelSelectUnderlay
			//
			resources.ApplyResources(this.labelSelectUnderlay, "labelSelectUnderlay");
			this.labelSelectUnderlay.Name = "labelSelectUnderlay";
			//
			// labelFilterLayers
			//
			resources.ApplyResources(this.labelFilterLayers, "labelFilterLayers");
			this.labelFilterLayers.Name = "labelFilterLayers";
			//
			// comboBoxUnderlay
			//
			this.comboBoxUnderlay.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
			this.comboBoxUnderlay.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxUnderlay.FormattingEnabled = true;
			resources.ApplyResources(this.comboBoxUnderlay, "comboBoxUnderlay");
			this.comboBoxUnderlay.Name = "comboBoxUnderlay";
			this.comboBoxUnderlay.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBoxUnderlay_DrawItem);
			this.comboBoxUnderlay.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.comboBoxUnderlay_MeasureItem);
			this.comboBoxUnderlay.SelectedIndexChanged += new System.EventHandler(this.comboBoxUnderlay_SelectedIndexChanged);
			this.comboBoxUnderlay.MouseHover += new System.EventHandler(this.comboBoxUnderlay_MouseHover);
			this.comboBoxUnderlay.MouseLeave += new System.EventHandler(this.comboBoxUnderlay_MouseLeave);
			//
			// layerSearchBox
			//
			this.layerSearchBox.ForeColor = System.Drawing.SystemColors.GrayText;
			resources.ApplyResources(this.layerSearchBox, "layerSearchBox");
			this.layerSearchBox.Name = "layerSearchBox";
			this.layerSearchBox.TextChanged += new System.EventHandler(this.SearchBox_TextChanged);
			this.layerSearchBox.Notification = LocalResources.GetString("QuickFilterPrompt");
			this.layerSearchBox.DefaultText = "*";
			//
			// labelNoLayers
			//
			this.labelNoLayers.BackColor = System.Drawing.SystemColors.Window;
			resources.ApplyResources(this.labelNoLayers, "labelNoLayers");
			this.labelNoLayers.Name = "labelNoLayers";
			//
			// UnderlayLayersDialog
			//
			this.AcceptButton = this.buttonOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.comboBoxUnderlay);
			this.Controls.Add(this.layerSearchBox);
			this.Controls.Add(this.labelFilterLayers);
			this.Controls.Add(this.labelSelectUnderlay);
			this.Controls.Add(this.labelNoLayers);
			this.Controls.Add(this.layerListView);
			this.Controls.Add(this.buttonHelp);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UnderlayLayersDialog";
			this.ShowInTaskbar = false;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.EnableDefaultAutoScale();
			this.Load += new System.EventHandler(this.UnderlayLayersDialog_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.UnderlayLayersDialog_Paint);
			this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.UnderlayLayersDialog_HelpRequested);
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Orders list rows by the selected column, using the state column's check box or a natural
		/// compare of the names.
		/// </summary>
		private class ListViewColumnSorter : IComparer
		{
			private int col;

			// Compare the items in the appropriate column for objects x and y.
			public int Compare(object x, object y)
			{
				// Get the strings to compare.
				string str1 = ((ListViewItem)x).SubItems[SortColumn].Text;
				string str2 = ((ListViewItem)y).SubItems[SortColumn].Text;

				// determine return value.
				int returnVal;
				// State column rows have empty text, so they are ordered by their check: unchecked
				// before checked when ascending.
				if (SortColumn == 0 && str1.Length == 0 && str2.Length == 0) // sorted by check box
				{
					if (((ListViewItem)x).Checked == ((ListViewItem)y).Checked)
						returnVal = 0;
					else
					{
						if (((ListViewItem)x).Checked)
							returnVal = 1;
						else
							returnVal = -1;
					}
				}
				else
				{
					// Natural name order, so "Layer2" is expected to come before "Layer10".
					returnVal = CoreLayerUtilities.LayerNameCompareNatural(str1, str2);
				}

				// Determine whether the sort order is other than ascending.
				if (Order != SortOrder.Ascending)
					// Invert the value returned by LayerNameCompareNatural.
					return -returnVal;
				else
					return returnVal;
			}

			public int SortColumn
			{
				set
				{
					col = value;
				}
				get
				{
					return col;
				}
			}

			public SortOrder Order
			{
				set
				{
					order = value;
				}
				get
				{
					return order;
				}
			}

			/// <summary>
			/// New sorters start in ascending order; the constructor sets the column to the name
			/// column.
			/// </summary>
			private SortOrder order = SortOrder.Ascending;
		}
	}
}
