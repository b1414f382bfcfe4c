/*
 * Shows a scrollable grid of rows, columns and cells in a Windows Forms control. Rows can come
 * from a DataConnector, loaded all at once or a screenful at a time, from a bound IList or
 * IListSource through a CurrencyManager, or as columns and styles read from XML. Setters and
 * events do not paint directly. They call UpdateLayout, SetChangeLocal or SetChangeScroll, which
 * set m_drawState and invalidate. OnPaint then calls RedrawBackBuffer: Validate rebuilds the cell
 * layout and scroll bars, FastScroll reuses the shifted pixels of the previous frame, the cells
 * are drawn into m_bmpBuffer, and the in-place editor is placed over the edited cell. Selection
 * always passes through ActivateCell, which can be vetoed, ends any running edit, keeps the
 * binding position in step and may start a new edit. BeginInit and EndInit bracket bulk changes so
 * that layout and index bookkeeping run once, at EndInit.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Reflection;

namespace Renvaren.Controls.SmartGrid
{
	public class SmartGrid : UserControl
	{
		/// <summary>
		/// Static, so every grid in the process shares one value and the most recent ScaleControl
		/// call sets it for all of them; DefaultColumnWidth and DefaultRowHeight multiply their
		/// stored unscaled values by it.
		/// </summary>
		internal static SizeF ScaleFactor = new SizeF(1, 1); // this value changes in the .Net CF ScaleControl() procedure

		#region environment constants

		public const int DefaultScrollWidth = 12;
		public const int DefaultColumnHeaderHeight = 20;
		public const int DefaultRowHeaderWidth = 12;

		#endregion

		#region Private members

		/// <summary>
		/// The constructor loads these checkbox glyphs from embedded resources. ScaleControl
		/// replaces them with resized copies and disposes the old ones, and Dispose releases them.
		/// </summary>
		internal System.Drawing.Image imgChecked;
		internal System.Drawing.Image imgUnchecked;
		internal Hashtable m_htCheckBoxesChecked;
		internal Hashtable m_htCheckBoxesUnchecked;

		/// <summary>
		/// Created on first access through EditingTextBox and discarded by DeleteEditingTextBox;
		/// always use the property so that a box exists.
		/// </summary>
		TextBox m_tb = null;  // For editing

		/// <summary>
		/// Set by EditSelectedCell and read by RedrawBackBuffer to decide whether to place the
		/// editor. It is cleared when an edit ends, when rows are cleared or the edited row is
		/// removed, and when BeforeCustomEdit cancels showing the custom control.
		/// </summary>
		bool m_bIsInEditMode = false;

		/// <summary>
		/// Both are -1 when no cell is being edited; IsInEditMode and EndEdit check that both are
		/// non-negative.
		/// </summary>
		int m_nEditedRow = -1;
		int m_nEditedColumn = -1;
		/// <summary>
		/// -1 means no selection; OnRowsChanged, OnColumnsChanged and EndInit shift or reset these
		/// so they keep pointing at the same row and column, or at nothing.
		/// </summary>
		int m_activeRowIndex = -1;           // Activated (selected) cell's row index
		int m_activeColumnIndex = -1;        // Activated (selected) cell's column index

		/// <summary>
		/// Tell Validate to recompute the scroll bar ranges on the next redraw; ScrollHUpdate and
		/// ScrollVUpdate clear them once the range has been applied.
		/// </summary>
		bool m_bHScrollBarNeedsUpdating = true;
		bool m_bVScrollBarNeedsUpdating = true;

		bool m_bKeyNavigation = false;			// Keyboard navigation while non-editing

		/// <summary>
		/// EndEdit sets this when an AfterCustomEdit handler cancels; ActivateCell reads it
		/// straight after calling EndEdit and abandons the selection change so the editor stays
		/// open.
		/// </summary>
		bool m_bCancelingEdit = false;

		/// <summary>
		/// True between BeginInit and EndInit. While it is set, Validate reports success without
		/// rebuilding, OnPaint skips the redraw, row and column change notifications return early,
		/// and scroll bar updates do nothing.
		/// </summary>
		bool m_bIsInit = false;					// For parmanence purposes, is control ready to draw?

		/// <summary>
		/// -1 also results when every visible row is docked, meaning no scrollable row is shown.
		/// </summary>
		int m_nTopmostRowIndex = -1;			// Which visible row is topmost (not header, not docked)?
		object m_dataSource = null;				// store binging datasource
		CurrencyManager m_listManager = null;	// CurrencyManager for the bind datasource
		/// <summary>
		/// Kept after the connector opens so that every later chunk, including chunks loaded while
		/// scrolling, builds its Row objects with the same mapping.
		/// </summary>
		Mapping m_mapLast = null;				// Mapping of the last opened DataConnector

		DataConnector m_dbConnector;			// DataConnector for LoadData()

		/// <summary>
		/// When true, LoadData stops after about two screenfuls and leaves the connector open.
		/// Further rows then arrive through DoDelayLoad during painting or when ActiveRowIndex
		/// moves past the loaded rows.
		/// </summary>
		bool m_bDelayLoad;						// do not load rows on loading time
		/// <summary>
		/// m_bmpBuffer is the finished frame that OnPaint copies to the screen. m_bmpTmp has the
		/// same size, and FastScroll copies the previous frame into it so the shift reads unchanged
		/// pixels. UpdateDoubleBuffering recreates all four objects together.
		/// </summary>
		private Bitmap m_bmpBuffer = null;
		Graphics m_grBuffer = null;
		Bitmap m_bmpTmp = null;
		Graphics m_grTmp = null;
		/// <summary>
		/// Empty forces a full rebuild, Scrolled means only scroll offsets are pending, Changed
		/// means the layout is current but pixels must be redrawn, and Valid means the buffer
		/// already matches. SetChangeScroll and SetChangeLocal only ever raise this toward Empty
		/// before a paint.
		/// </summary>
		DrawState m_drawState = DrawState.Empty;
		/// <summary>
		/// The last vertical scroll bar value seen; OnScrollVertical sends the difference from it
		/// to SetChangeScroll, so the difference is in rows.
		/// </summary>
		int m_scrollLastV = 0;
		/// <summary>
		/// Sums every vertical delta passed to SetChangeScroll, whatever the draw state, and
		/// Validate resets it after a rebuild.
		/// </summary>
		int m_nMyOwnScrollDifV = 0;
		/// <summary>
		/// These sums only grow while the buffer is Valid or Scrolled. Validate zeroes them, which
		/// is why RedrawBackBuffer copies the vertical one before calling Validate.
		/// </summary>
		int m_scrollDifV = 0;
		int m_scrollDifH = 0;

		/// <summary>
		/// When true, the next RedrawBackBuffer recomputes TopmostRowIndex from ScrollVPos;
		/// scrolling and resizing set it.
		/// </summary>
		bool m_bCountTopMostRowIndex = true;

		// Scroll stuff
		HScrollBar m_hScrollBar = null;
		VScrollBar m_vScrollBar = null;
		/// <summary>
		/// Thickness of the vertical and horizontal bars in pixels; ScaleControl multiplies both by
		/// the scale factor.
		/// </summary>
		int m_iScrollWidth = DefaultScrollWidth;
		int m_iScrollHeight = DefaultScrollWidth;
		int m_cDockedCols = 0;     // Count of docked columns at left side
		int m_cDockedRows = 0;     // Count of docked rows at top from ColumnHeaderRow
		ColumnCollection m_colColumns;
		RowCollection m_colRows;
		CellCollection m_colCells;
		/// <summary>
		/// Extra pixels added to the grid width, both when deciding whether the horizontal bar is
		/// needed and in its range, so the user can scroll past the last column.
		/// </summary>
		int m_cxFreeSpaceWidth = 0;
		int m_nRowHeight = DefaultRowHeight;			// Height of the actual rows

		StyleCollection m_colStyles;
		bool m_bGridLines = true;
		bool m_bAllowResize = true;
		bool m_bFullRowSelect = false;

		Style m_DefaultStyle = null;
		Style m_DefaultHeaderStyle = null;
		bool m_bColumnHeadersVisible = true;
		bool m_bRowHeadersVisible = false;

		/// <summary>Colors for different purpuses</summary>
		Color[] m_Colors = new Color[10];

		/// <summary>Start local event handling</summary>
		ColumnResizeHandler ColumnResizeEvent;
		RowResizeHandler RowResizeEvent;
		EventHandler ScrollEvent;
		CustomizeCellHandler CustomizeCellEvent;
		CellClickHandler CellClickEvent;
		CellClickHandler HeaderClickEvent;
		TextBoxEditHandler TextBoxEditEvent;
		CheckBoxEditHandler CheckBoxEditEvent;
		CustomEditHandler BeforeCustomEditEvent;
		CustomEditHandler AfterCustomEditEvent;

		/// <summary>Public end event handling</summary>


		EventHandler SelectionChangedEvent;
		SelectionChangingHandler SelectionChangingEvent;

		#endregion

		/// <summary>
		/// Non-null only while a resize drag is in progress: OnMouseDown creates it when the cell
		/// collection accepts a resize at the pointer, and OnMouseUp finishes the resize and clears
		/// it. OnClick raises no HeaderClick while it is set.
		/// </summary>
		clsDragDrop m_dragDrop = null;

		#region Public interface


		/// <summary>
		/// Static, so it affects every grid. When true, BindTo clears the columns and builds one
		/// column for each item property of the bound list.
		/// </summary>
		public static bool AutoColumns = false; // if true then the columns wil be generated automatically
		/// <summary>
		/// Used only with AutoColumns: each column is then as wide as its header text in HeaderFont
		/// plus 8 pixels.
		/// </summary>
		public static bool AutoColumnWidth = false;

		/// <summary>
		/// The last horizontal scroll bar value, in pixels; OnScrollHorizontal sends the change to
		/// SetChangeScroll.
		/// </summary>
		int m_scrollLastH = 0;

		/// <summary>
		/// Exists only while LoadXml(XmlReader) runs; the Read methods use it to apply named
		/// properties and to find image lists.
		/// </summary>
		Conversion m_conversion;

		public static Font DefaultHeaderFont = new Font("Tahoma", 8, FontStyle.Bold);

		public static Font DefaultFont = new Font("Tahoma", 8, FontStyle.Regular);
	
		public static Color DefaultForeColor = SystemColors.WindowText;

		public static Color DefaultBackColor = SystemColors.Window;

		/// <summary>
		/// Each collection gets a reference back to this grid, and the grid in turn receives its
		/// change notifications through OnRowsChanged and OnColumnsChanged.
		/// </summary>
		public SmartGrid()
		{
			m_colColumns = new ColumnCollection(this);
			m_colRows = new RowCollection(this);
			m_colCells = new CellCollection(this);
			m_colStyles = new StyleCollection(this);
			BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			m_nRowHeight = DefaultRowHeight;
			// Created here even if never used. Dispose releases it, and LoadData, DelayLoad and
			// DoDelayLoad open and close it.
			m_dbConnector = new DataConnector();

			// Slots are read by index throughout: 0 back, 1 alternating back, 2 selection back, 3
			// header back, 4 fore, 5 alternating fore, 6 selection fore, 7 header fore, 8 area
			// without cells, 9 grid lines. The color properties below read and write these same
			// slots.
			m_Colors[0] = SystemColors.Window;
			m_Colors[1] = SystemColors.Window;
			m_Colors[2] = SystemColors.Highlight;
			m_Colors[3] = SystemColors.Control;
			m_Colors[4] = SystemColors.WindowText;
			m_Colors[5] = SystemColors.WindowText;
			m_Colors[6] = SystemColors.HighlightText;
			m_Colors[7] = SystemColors.ControlText;
			m_Colors[8] = SystemColors.AppWorkspace;
			m_Colors[9] = Color.Gray;

			// GetStyle falls back to these when a cell names no style or names one that Styles
			// lacks: header cells get the header style and all others the plain one.
			m_DefaultStyle = new Style();
			m_DefaultHeaderStyle = new Style();
			m_DefaultHeaderStyle.Font = DefaultHeaderFont;
			// Any change to a default style, such as a new font through the Font or HeaderFont
			// property, causes a full relayout through OnStyleChanged.
			m_DefaultStyle.Changed += new EventHandler(OnStyleChanged);
			m_DefaultHeaderStyle.Changed += new EventHandler(OnStyleChanged);

			// The names passed to GetManifestResourceStream must match the resource names embedded
			// in this assembly, including namespace and folder.
			Assembly assembly = Assembly.GetExecutingAssembly();
			imgChecked = new Bitmap(assembly.GetManifestResourceStream("Renvaren.Controls.SmartGrid.Bitmaps.cb_check.bmp"));
			imgUnchecked = new Bitmap(assembly.GetManifestResourceStream("Renvaren.Controls.SmartGrid.Bitmaps.cb_uncheck.bmp"));
			m_htCheckBoxesChecked = new Hashtable();
			m_htCheckBoxesUnchecked = new Hashtable();
		}

		/// <summary>
		/// Releases the data connector, both double buffers with their Graphics objects, and the
		/// checkbox images before handing over to the base class.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (m_dbConnector != null)
			{
				m_dbConnector.Dispose();
				m_dbConnector = null;
			}
			if (m_bmpBuffer != null)
			{
				m_bmpBuffer.Dispose();
				m_bmpBuffer = null;
			}
			if (m_grBuffer != null)
			{
				m_grBuffer.Dispose();
				m_grBuffer = null;
			}
			if (m_bmpTmp != null)
			{
				m_bmpTmp.Dispose();
				m_bmpTmp = null;
			}
			if (m_grTmp != null)
			{
				m_grTmp.Dispose();
				m_grTmp = null;
			}
			imgChecked.Dispose();
			imgUnchecked.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// The grid default column width for new grids.
		/// </summary>
		/// <remarks>the default column width is scaled by the .Net CF framework</remarks>
		public static int DefaultColumnWidth
		{
			// The stored value is unscaled. With 75 stored and a width factor of 1.5 the getter
			// returns 112, and setting 112 stores (int)(112 / 1.5) = 74, so round trips can lose a
			// pixel.
			get { return (int)(s_defaultColumnWidth * ScaleFactor.Width); }
			set { s_defaultColumnWidth = (int)(value / ScaleFactor.Width); }
		}

		/// <summary>
		/// The grid default row height for new grids.
		/// </summary>
		public static int DefaultRowHeight
		{
			// With the stored 16 and a height factor of 1.25 the getter returns 20; a new grid
			// takes this as its initial row height.
			get { return (int)(s_defaultRowHeight * ScaleFactor.Height); }
			set { s_defaultRowHeight = (int)(value / ScaleFactor.Height); }
		}

		/// <summary>
		/// Row height of the grid (they are all the same).
		/// </summary>
		public int RowHeight
		{
			get
			{
				return m_nRowHeight;
			}
			set
			{
				// The new height is pushed to every existing row through Rows.SetHeight; rows
				// added later get it because LoadDataChunk and ReloadDataSource pass RowHeight to
				// each new Row.
				m_nRowHeight = value;
				Rows.SetHeight(m_nRowHeight);
			}
		}

		/// <summary>
		/// KeyNavigation = true means that user can browse the grid using the keyboard arrows.
		/// </summary>
		public bool KeyNavigation
		{
			get
			{
				return m_bKeyNavigation;
			}
			set
			{
				// The handler goes on the editing TextBox so that arrow keys also move between
				// cells while a cell is edited. Removal works with a fresh delegate because
				// delegates compare equal by target and method.
				m_bKeyNavigation = value;
				if (m_bKeyNavigation) EditingTextBox.KeyDown += new KeyEventHandler(m_tb_KeyDown);
				else EditingTextBox.KeyDown -= new KeyEventHandler(m_tb_KeyDown);
			}
		}

		/// <summary>
		/// Text box used for editing the cells.
		/// </summary>
		public TextBox EditingTextBox
		{
			get
			{
				// The box is added to this control's Controls and hidden at once; DrawTextBox
				// shows it and sets its bounds when an edit begins.
				if (m_tb != null) return m_tb;
				m_tb = new TextBox();
				m_tb.Font = new Font("Tahoma", 8, FontStyle.Regular);
				Controls.Add(m_tb);
				m_tb.Hide();
				return m_tb;
			}
		}

		// Keydown handler for m_tb
		private void m_tb_KeyDown(object sender, KeyEventArgs e)
		{
			// Keys already marked Handled are ignored. Left leaves the cell only when caret and
			// selection are at the start of the text, and Right only when they end at the text's
			// end. For text "abc" with the caret after "c", Right moves to the next column, while
			// with the caret after "a" it just moves the caret. After a move, TextBox and Custom
			// columns in Auto mode start editing the new cell.
			if (!e.Handled)
			{
				Cell cell = SelectedCell;
				if (cell.Column.EditMode != EditMode.None)
				{
					switch (e.KeyData)
					{
						case (Keys.Up):
							{
								if (ActiveRowIndex > 0)
								{
									--ActiveRowIndex;
									e.Handled = true;
									Column currentColumn = Columns[m_activeColumnIndex];
									if ((currentColumn.CellEdit == CellEditType.TextBox ||
										currentColumn.CellEdit == CellEditType.Custom) &&
										currentColumn.EditMode == EditMode.Auto)
									{
										EditSelectedCell();
									}
								}
								break;
							}
						case (Keys.Down):
							{
								// Down may go past the last loaded row while the connector is
								// open, because the ActiveRowIndex setter then loads further
								// chunks until that row exists.
								if (ActiveRowIndex < m_colRows.Count - 1 || m_dbConnector.IsOpen)
								{
									++ActiveRowIndex;
									e.Handled = true;
									Column currentColumn = Columns[m_activeColumnIndex];
									if ((currentColumn.CellEdit == CellEditType.TextBox ||
										currentColumn.CellEdit == CellEditType.Custom) &&
										currentColumn.EditMode == EditMode.Auto)
									{
										EditSelectedCell();
									}
								}
								break;
							}
						case (Keys.Left):
							{
								if (m_tb.SelectionStart + m_tb.SelectionLength == 0)
								{
									if (ActiveColumnIndex > 0)
									{
										--ActiveColumnIndex;
										e.Handled = true;
										Column currentColumn = Columns[m_activeColumnIndex];
										if ((currentColumn.CellEdit == CellEditType.TextBox ||
											currentColumn.CellEdit == CellEditType.Custom) &&
											currentColumn.EditMode == EditMode.Auto)
										{
											EditSelectedCell();
										}
									}
								}
								break;
							}
						case (Keys.Right):
							{
								if (m_tb.SelectionStart + m_tb.SelectionLength == m_tb.Text.Length)
								{
									if (ActiveColumnIndex < Columns.Count - 1)
									{
										++ActiveColumnIndex;
										e.Handled = true;
										Column currentColumn = Columns[m_activeColumnIndex];
										if (currentColumn.CellEdit == CellEditType.TextBox ||
											currentColumn.CellEdit == CellEditType.Custom)
										{
											if (currentColumn.EditMode == EditMode.Auto)
											{
												EditSelectedCell();
											}
										}
									}
								}
								break;
							}
					}
				}
				// In OnEnter columns, Return commits the edit through EndEdit. This check runs
				// even after an arrow key has moved the selection.
				if (cell.Column.EditMode == EditMode.OnEnter && e.KeyData == Keys.Return)
				{
					EndEdit();
				}
			}
		}

		/// <summary>The width of the head column</summary>
		public int RowHeaderWidth
		{
			get
			{
				// The row header width is stored as the width of the collection's special header
				// column.
				return m_colColumns.HeaderColumn.Width;
			}
			set
			{
				m_colColumns.HeaderColumn.Width = value;
			}
		}

		/// <summary>The height of header row</summary>
		public int ColumnHeaderHeight
		{
			get
			{
				return m_colRows.HeaderRow.Height;
			}
			set
			{
				// The header height lives on the header row; UpdateLayout forces a full rebuild so
				// the rows below move.
				m_colRows.HeaderRow.Height = value;
				UpdateLayout();
			}
		}

		/// <summary>Database connector</summary>
		public DataConnector DbConnector
		{
			get
			{
				return m_dbConnector;
			}
		}

		/// <summary>Count of columns which can't be scrolled horizontally.</summary>
		public int DockedColumns
		{
			get { return m_cDockedCols; }
			set
			{
				// Negative counts become 0, and nothing is recalculated when the count does not
				// change.
				if (value < 0) value = 0;
				if (m_cDockedCols != value)
				{
					m_cDockedCols = value;
					m_bHScrollBarNeedsUpdating = true;
					UpdateLayout();
				}
			}
		}

		/// <summary>Count of rows which can't be scrolled vertically.</summary>
		public int DockedRows
		{
			get
			{
				return m_cDockedRows;
			}

			set
			{
				if (value < 0) value = 0;
				if (m_cDockedRows != value)
				{
					// The old count is passed so RecalculateTopmostRowIndex can shift the topmost
					// scrollable row by the difference instead of recounting from the scroll
					// position.
					int nOldDockedRows = m_cDockedRows;
					m_cDockedRows = value;
					RecalculateTopmostRowIndex(nOldDockedRows, value);
					m_bVScrollBarNeedsUpdating = true;
					UpdateLayout();
				}
			}
		}

		///// <summary>All styles.</summary>
		public StyleCollection Styles
		{
			get { return m_colStyles; }
		}

		/// <summary>Columns for this grid.</summary>
		public ColumnCollection Columns
		{
			get { return m_colColumns; }
		}

		/// <summary>Rows for the grid.</summary>
		public RowCollection Rows
		{
			get { return m_colRows; }
		}

		/// <summary>Cells of the grid, it is two dimensional accessable array.</summary>
		public CellCollection Cells
		{
			get
			{
				return m_colCells;
			}
		}

		/// <summary>Column headers are visible?</summary>
		public bool ColumnHeadersVisible
		{
			get { return m_bColumnHeadersVisible; }
			set
			{
				if (m_bColumnHeadersVisible != value)
				{
					m_bColumnHeadersVisible = value;
					UpdateLayout();
					m_bVScrollBarNeedsUpdating = true;
				}
			}
		}

		/// <summary>Are GridLines visible?</summary>
		public bool GridLines
		{
			get { return m_bGridLines; }
			set
			{
				if (m_bGridLines != value)
				{
					m_bGridLines = value;
					UpdateLayout();
				}
			}
		}

		/// <summary>Is allowed resizing columns and rows.</summary>
		public bool AllowResize
		{
			get { return m_bAllowResize; }
			set { m_bAllowResize = value; }
		}

		/// <summary>Fonts for Cells</summary>
		public override Font Font
		{
			get { return m_DefaultStyle.Font; }
			set
			{
				// Null restores DefaultFont; Equals is compared first so assigning the same font
				// does not force a relayout.
				if (value == null) value = DefaultFont;
				if (!m_DefaultStyle.Font.Equals(value))
				{
					m_DefaultStyle.Font = value;
					UpdateLayout();
				}
			}
		}

		/// <summary> Fonts for header Cells</summary>
		public Font HeaderFont
		{
			get { return m_DefaultHeaderStyle.Font; }
			set
			{
				if (value == null) value = DefaultHeaderFont;
				if (!m_DefaultHeaderStyle.Font.Equals(value))
				{
					m_DefaultHeaderStyle.Font = value;
					UpdateLayout();
				}
			}
		}

		/// <summary>Are row headers visible?</summary>
		public bool RowHeadersVisible
		{
			get { return m_bRowHeadersVisible; }
			set
			{
				if (m_bRowHeadersVisible != value)
				{
					m_bRowHeadersVisible = value;
					// The row header column takes horizontal space, so column offsets are
					// recomputed before the scroll range and layout.
					Columns.UpdateColumnDistances();
					m_bHScrollBarNeedsUpdating = true;
					UpdateLayout();
				}
			}
		}

		/// <summary>Is the border drawed?</summary>
		public bool Border
		{
			get { return BorderStyle != System.Windows.Forms.BorderStyle.None; }
			set { BorderStyle = value ? System.Windows.Forms.BorderStyle.FixedSingle : System.Windows.Forms.BorderStyle.None; }
		}

		/// <summary>Select entire row instead of the active row.</summary>
		/// <remarks>Note, if you select a row using the mouse, it doesn't mean
		/// full row select on.</remarks>
		public bool FullRowSelect
		{
			get { return m_bFullRowSelect; }
			set
			{
				if (value != m_bFullRowSelect)
				{
					m_bFullRowSelect = value;
					UpdateLayout();
				}
			}
		}

		/// <summary>Width between the grid and area.</summary>
		public int FreeSpaceWidth
		{
			get { return m_cxFreeSpaceWidth; }
			set
			{
				// Negative values are stored as 0. Only scroll bar visibility is recomputed here;
				// the range follows in the next Validate because the update flag is set.
				if (value < 0) m_cxFreeSpaceWidth = 0;
				else m_cxFreeSpaceWidth = value;

				m_bHScrollBarNeedsUpdating = true;
				ComputeScrollVisibility();
			}
		}

		/// <summary>Alternating background color of the cells.</summary>
		public Color AlternatingBackColor
		{
			get { return m_Colors[1]; }
			set
			{
				if (m_Colors[1] != value)
				{
					m_Colors[1] = value;
					UpdateLayout();
				}
			}
		}

		/// <summary>Background color of the cells (are not in edit, selection or alternating mode).</summary>
		public Color BackColor
		{
			// Reads and writes color slot 0 rather than the inherited property; like every color
			// property here, it triggers a full relayout only when the value actually changes.
			get { return m_Colors[0]; }
			set
			{
				if (m_Colors[0] != value)
				{
					m_Colors[0] = value;
					UpdateLayout();
				}
			}
		}

		/// <summary>Background color of the header cells (are not in edit, selection or alternating mode).</summary>
		public Color HeaderBackColor
		{
			get { return m_Colors[3]; }
			set
			{
				if (m_Colors[3] != value)
				{
					m_Colors[3] = value;
					UpdateLayout();
				}
			}
		}

		/// <summary>Background color of a selected cell.</summary>
		public Color SelectionBackColor
		{
			get { return m_Colors[2]; }
			set
			{
				if (m_Colors[2] != value)
				{
					m_Colors[2] = value;
					UpdateLayout();
				}
			}
		}

		/// <summary>Foreground color of the cells (are not in edit, selection or alternating mode).</summary>
		public Color AlternatingForeColor
		{
			get { return m_Colors[5]; }
			set
			{
				if (m_Colors[5] != value)
				{
					m_Colors[5] = value;
					UpdateLayout();
				}
			}
		}

		/// <summary>Foreground color of the cells (are not in edit, selection or alternating mode).</summary>
		public Color ForeColor
		{
			get { return m_Colors[4]; }
			set
			{
				if (m_Colors[4] != value)
				{
					m_Colors[4] = value;
					UpdateLayout();
				}
			}
		}

		/// <summary>Foreground color of the header cells (are not in edit, selection or alternating mode).</summary>
		public Color HeaderForeColor
		{
			get { return m_Colors[7]; }
			set
			{
				if (m_Colors[7] != value)
				{
					m_Colors[7] = value;
					UpdateLayout();
				}
			}
		}

		/// <summary>Foreground color of a selected cell.</summary>
		public Color SelectionForeColor
		{
			get { return m_Colors[6]; }
			set
			{
				if (m_Colors[6] != value)
				{
					m_Colors[6] = value;
					UpdateLayout();
				}
			}
		}
		/// <summary>Background color of the area without cells.</summary>
		public Color BackgroundColor
		{
			get { return m_Colors[8]; }
			set
			{
				if (m_Colors[8] != value)
				{
					m_Colors[8] = value;
					UpdateLayout();
				}
			}
		}

		/// <summary>GridLineColor will be used only if GridLines = true</summary>
		public Color GridLineColor
		{
			get { return m_Colors[9]; }
			set
			{
				if (m_Colors[9] != value)
				{
					m_Colors[9] = value;
					UpdateLayout();
				}
			}
		}


		/// <summary>Reload data after LoadData, keeps columns.</summary>
		public void Reload()
		{
			// Passing false keeps the current columns, so only the rows are reread from the
			// connector.
			LoadData(false);
		}


		/// <summary>Call this method after setting DataConnector.
		/// <p>Set bCreateColumns to true only if you would like to create default columns.</p>
		/// <p>Set bCreateColumns to false only if you would like keep columns, you will Reload().</p></summary>
		/// <param name="bCreateColumns">Should it create columns?</param>
		public void LoadData(bool bCreateColumns)
		{
			// Existing rows are dropped before anything is read, so if Open fails the grid stays
			// empty and no columns are created. m_iInsertIndex is -1 here, so the delay argument
			// equals DelayLoad. If the first chunk stops early, a second one is read at once. With
			// Height 200 and 16-pixel rows each chunk stops after 13 rows (200 - 208 < 0), giving
			// 26 rows, and the connector stays open for later chunks.
			m_colRows.Clear();
			try
			{
				CloseConnector();
				if (!m_dbConnector.Open()) return;
				m_mapLast = m_dbConnector.Mapping;
				m_iInsertIndex = -1; //means append at end

				if (LoadDataChunk(DelayLoad && !(m_iInsertIndex > m_colRows.Count)))
				{
					// we loaded everything, close now
					CloseConnector();
				}
				else
				{
					// we didn't load everything, probably because of
					// delay loading, update screen and continue in delay loading
					if (LoadDataChunk(DelayLoad && !(m_iInsertIndex > m_colRows.Count)))
					{
						CloseConnector();
					}
				}
			}
			catch (Exception e)
			{
				CloseConnector();
				throw e;
			}
			// Columns come from the mapping names after the rows are loaded, using each name as
			// both header text and field name. Columns already present are kept, so the new ones
			// are appended after them.
			if (bCreateColumns)
			{
				foreach (String key in m_mapLast.Names)
				{
					m_colColumns.Add(new Column(DefaultColumnWidth, key, key));
				}
			}
		}

		/// <summary>Close controller, it is not opened then.</summary>
		public void CloseConnector()
		{
			// Closing only when open lets callers call this at any time.
			if (m_dbConnector.IsOpen) m_dbConnector.Close();
		}

		/// <summary>Delay load is recomanded for large datasets, the grid is loaded when scrolling (no waiting needed).</summary>
		public bool DelayLoad
		{
			get { return m_bDelayLoad; }
			set
			{
				if (m_bDelayLoad != value)
				{
					m_bDelayLoad = value;
					// Turning delay loading off while rows are still pending reads all remaining
					// rows in one pass and closes the connector even if reading fails.
					if (!m_bDelayLoad && m_dbConnector.IsOpen)
					{
						try
						{
							LoadDataChunk(false);
						}
						finally
						{
							CloseConnector();
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads records until MoveNext fails, building each row with RowHeight and m_mapLast and
		/// subtracting its height from the control height. In delay mode it stops once that budget
		/// drops below zero, which is one screen plus one row, and returns false to say more may
		/// remain. It returns true at end of data; if the last record exactly ends a chunk, the
		/// next call returns true at once.
		/// </summary>
		private bool LoadDataChunk(bool bDelay)
		{
			int iAllowedHeight = this.Height;
			while (m_dbConnector.MoveNext())
			{
				Row row = new Row(RowHeight, m_dbConnector.Current, m_mapLast);
				m_colRows.Add(row);
				iAllowedHeight -= row.Height;
				if (bDelay && iAllowedHeight < 0)
				{
					m_bVScrollBarNeedsUpdating = true;
					return false;

				}
			}
			return true;
		}

		/// <summary>Cannot be used in public. Style for the cell.</summary>
		internal Style GetStyle(string name, Cell cell)
		{
			// A style name that is null or not found falls back to the default header or default
			// style, so the cell argument is needed in that case.
			Style style = null;
			if (name != null) style = m_colStyles[name];
			if (style == null)
			{
				if (cell.Header) style = m_DefaultHeaderStyle;
				else style = m_DefaultStyle;
			}
			return style;
		}

		/// <summary>An user or the grid need know if there is something to repaint for redrawing.</summary>
		protected internal bool Dirty
		{
			// True when the next Validate will rebuild: after a full invalidation or a pending
			// scroll.
			get { return m_drawState == DrawState.Scrolled || m_drawState == DrawState.Empty; }
		}

		#region Event handling

		/// <summary>When column resized, the parameter of Columns.Column.Width is updated.</summary>
		public event ColumnResizeHandler ColumnResize
		{
			add { ColumnResizeEvent += value; }
			remove { ColumnResizeEvent -= value; }
		}

		/// <summary>Internal OnColumnResize, called when the column is resized.</summary>
		protected internal virtual void OnColumnResize(ColumnResizeEventArgs e)
		{
			// Column offsets are refreshed and both bars flagged before handlers run, so handlers
			// see the new layout.
			Columns.UpdateColumnDistances();
			m_bHScrollBarNeedsUpdating = m_bVScrollBarNeedsUpdating = true;
			if (ColumnResizeEvent != null) ColumnResizeEvent(this, e);
		}

		/// <summary>When row resized, the parameter of Rows.Row.Height is updated.</summary>
		public event RowResizeHandler RowResize
		{
			add { RowResizeEvent += value; }
			remove { RowResizeEvent -= value; }
		}

		/// <summary>Internal OnRowResize, called when the row is resized.</summary>
		protected internal virtual void OnRowResize(RowResizeEventArgs e)
		{
			m_bVScrollBarNeedsUpdating = true;
			if (RowResizeEvent != null) RowResizeEvent(this, e);
		}

		/// <summary>Called when the scrollbar was moved.</summary>
		public event EventHandler Scroll
		{
			add { ScrollEvent += value; }
			remove { ScrollEvent -= value; }
		}

		/// <summary>Protected OnScroll, called when the scrollbar was moved.</summary>
		protected virtual void OnScroll(EventArgs e)
		{
			if (ScrollEvent != null) ScrollEvent(this, e);
		}

		/// <summary>Called when the cell is loaded.</summary>
		public event CustomizeCellHandler CustomizeCell
		{
			add { CustomizeCellEvent += value; }
			remove { CustomizeCellEvent -= value; }
		}

		/// <summary>Internal OnCustomizeCell, called when the cell is loaded.</summary>
		protected internal virtual void OnCustomizeCell(CustomizeCellEventArgs e)
		{
			if (CustomizeCellEvent != null) CustomizeCellEvent(this, e);
		}

		/// <summary>Called when the cell is clicked.</summary>
		public event CellClickHandler CellClick
		{
			add { CellClickEvent += value; }
			remove { CellClickEvent -= value; }
		}

		/// <summary>Called when the cell is clicked.</summary>
		public event CellClickHandler HeaderClick
		{
			add { HeaderClickEvent += value; }
			remove { HeaderClickEvent -= value; }
		}

		/// <summary>Called when EndEdit occurred a cell is editing, it is a cell's textbox.</summary>
		public event TextBoxEditHandler TextBoxEdit
		{
			add { TextBoxEditEvent += value; }
			remove { TextBoxEditEvent -= value; }
		}

		/// <summary>Internal OnTextBoxEdit, called when EndEdit occurred a cell is editing, it is a cell's textbox.</summary>
		protected virtual void OnTextBoxEdit(TextBoxEditEventArgs e)
		{
			if (TextBoxEditEvent != null) TextBoxEditEvent(this, e);
		}

		/// <summary>Called when a cell is checked / unchecked, you can change the state to: checked = null, unchecked = false, checked = true</summary>
		public event CheckBoxEditHandler CheckBoxEdit
		{
			add { CheckBoxEditEvent += value; }
			remove { CheckBoxEditEvent -= value; }
		}

		/// <summary>Internal OnCheckBoxEdit, called when a cell is checked / unchecked, you can change the state to: checked = null, unchecked = false, checked = true</summary>
		protected virtual void OnCheckBoxEdit(CheckBoxEditEventArgs e)
		{
			if (CheckBoxEditEvent != null) CheckBoxEditEvent(this, e);
		}

		/// <summary>Called when cell's custom control is beginning to edit.</summary>
		public event CustomEditHandler BeforeCustomEdit
		{
			add { BeforeCustomEditEvent += value; }
			remove { BeforeCustomEditEvent -= value; }
		}

		/// <summary>Internal OnBeforeCustomEdit, called when cell's custom control is beginning to edit.</summary>
		protected virtual void OnBeforeCustomEdit(CustomEditEventArgs e)
		{
			if (BeforeCustomEditEvent != null) BeforeCustomEditEvent(this, e);
		}
		/// <summary>Called when cell's custom control is ended to edit.</summary>
		public event CustomEditHandler AfterCustomEdit
		{
			add { AfterCustomEditEvent += value; }
			remove { AfterCustomEditEvent -= value; }
		}

		/// <summary>Internal OnAfterCustomEdit, called when cell's custom control is ended to edit.</summary>
		protected virtual void OnAfterCustomEdit(CustomEditEventArgs e)
		{
			if (AfterCustomEditEvent != null) AfterCustomEditEvent(this, e);
		}
		#endregion

		/// <summary>Get color by index</summary>
		/// <remarks>internal use only</remarks>
		internal Color GetColor(int colorIndex) { return m_Colors[colorIndex]; }

		/// <summary>Get activated (selected) cell.</summary>
		public Cell SelectedCell
		{
			// Indexed with the active indices as they are, which are -1 when there is no
			// selection.
			get { return m_colCells[m_activeRowIndex, m_activeColumnIndex]; }
		}

		/// <summary>The row index of the activated (selected) cell.</summary>
		public int ActiveRowIndex
		{
			get { return m_activeRowIndex; }
			set
			{
				if (value != m_activeRowIndex)
				{
					// In delay mode, chunks are loaded until the requested row exists or the
					// connector closes. Only then is the index checked against the row count, so
					// asking for a row beyond the data throws even after loading.
					if (DelayLoad)
					{
						while (m_dbConnector.IsOpen && value >= m_colRows.Count) DoDelayLoad();
					}
					if (value >= m_colRows.Count) throw new ArgumentOutOfRangeException("value", "There are not so many rows in the collection.");
					ActivateCell(value, m_activeColumnIndex);
				}
			}
		}

		/// <summary>The column index of the activated (selected) cell.</summary>
		public int ActiveColumnIndex
		{
			get { return m_activeColumnIndex; }
			set
			{
				ActivateCell(m_activeRowIndex, value);
			}
		}

		/// <summary>Occurs when activated (selected) cell changes.</summary>
		public event EventHandler SelectionChanged
		{
			add { SelectionChangedEvent += value; }
			remove { SelectionChangedEvent -= value; }
		}

		/// <summary>Internal OnSelectionChanged, occurs when activated (selected) cell changes.</summary>
		protected virtual void OnSelectionChanged(EventArgs e)
		{
			if (SelectionChangedEvent != null) SelectionChangedEvent(this, e);
		}

		/// <summary>Occurs when activated (selected) cell is changing.</summary>
		public event SelectionChangingHandler SelectionChanging
		{
			add { SelectionChangingEvent += value; }
			remove { SelectionChangingEvent -= value; }
		}

		/// <summary>Internal OnSelectionChanging, occurs when activated (selected) cell is changing.</summary>
		protected virtual void OnSelectionChanging(SelectionChangingEventArgs e)
		{
			if (SelectionChangingEvent != null) SelectionChangingEvent(this, e);
		}

		/// <summary>
		/// A null cell, such as a click on empty area, clears the selection by activating -1, -1.
		/// </summary>
		private void ActivateCell(Cell cell)
		{
			if (cell != null) ActivateCell(cell.RowIndex, cell.ColumnIndex);
			else ActivateCell(-1, -1);
		}

		/// <summary>
		/// Derived only from the edited indices, unlike m_bIsInEditMode, which can be cleared while
		/// the indices still name a cell.
		/// </summary>
		private bool IsInEditMode
		{
			get { return m_nEditedColumn >= 0 && m_nEditedRow >= 0; }
		}

		/// <summary>Toggles check of the gridcell, inverts 1-->0 and 0-->1</summary>
		/// <param name="c">the cell to toggle check</param>
		private void ToggleCheck(CheckBoxCell c)
		{
			// Reads the current state from the cell data: an integer string is true when non-zero
			// and an empty string is false. If the string is not an integer, a "True" or "False"
			// string is parsed. The CheckBoxEdit handler receives that state and may cancel.
			// Otherwise the data becomes the negated OldState as a bool, so data "1" becomes
			// false, not "0".
			Column column = c.Column;
			if (column.CellEdit == CellEditType.CheckBox)
			{
				bool b = false;
				try
				{
					string val = Convert.ToString(c.Data);
					if (val != String.Empty)
						b = Convert.ToInt32(val) != 0;
				}
				catch
				{
					try
					{
						b = Convert.ToBoolean(Convert.ToString(c.Data));
					}
					catch
					{
                        b = Convert.ToBoolean(int.Parse(Convert.ToString(c.Data)));
					}
				}

				CheckBoxEditEventArgs args = new CheckBoxEditEventArgs(b);
				OnCheckBoxEdit(args);
				if (!args.Cancel)
				{
					c.Data = !args.OldState;
				}
			}
		}

		/// <summary>Begin editing of SelectedCell.</summary>
		public void EditSelectedCell()
		{
			// Proceeds only with an active cell whose row and whose column each differ from the
			// ones being edited; after EndEdit both edited indices are -1, so this holds. Checkbox
			// cells toggle at once and never enter edit mode. Other editable cells record the
			// edited position and request a redraw, during which RedrawBackBuffer places the
			// textbox or custom control.
			Cell cell = SelectedCell; // get Cell object

			if (m_activeRowIndex >= 0 && m_activeColumnIndex >= 0 && m_nEditedColumn != m_activeColumnIndex && m_nEditedRow != m_activeRowIndex)
			{
				if (cell.Column.CellEdit != CellEditType.None || cell is CheckBoxCell)
				{
					// Scrolling first means the editor is laid out over an on-screen cell during
					// the redraw that follows.
					EnsureVisible(m_activeRowIndex, m_activeColumnIndex);
					if (cell is CheckBoxCell)
					{
						ToggleCheck((CheckBoxCell)cell);
						return;
					}
					m_nEditedRow = m_activeRowIndex;
					m_nEditedColumn = m_activeColumnIndex;
					m_bIsInEditMode = true;
					SetChangeLocal(SelectedCell);
				}
			}
		}

		/// <summary>End editing of SelectedCell.</summary>
		public void EndEdit()
		{
			// Does nothing unless a cell is recorded as being edited, so it is safe to call before
			// every selection change.
			if (m_nEditedColumn < 0 || m_nEditedRow < 0) return;
			Cell cl = Cells[m_nEditedRow, m_nEditedColumn];

			Column column = cl.Column;
			if (column.CellEdit == CellEditType.TextBox)
			{
				// The handler sees the old data as a string and the typed text. The data is
				// written only when the handler does not cancel and the text differs. A cancel
				// still hides the box, which discards the typed text.
				TextBoxEditEventArgs args = new TextBoxEditEventArgs(Convert.ToString(cl.Data), EditingTextBox.Text, cl);
				OnTextBoxEdit(args);
				if (!args.Cancel)
				{
					if (args.NewText != args.OldText) cl.Data = args.NewText;
				}
				m_bIsInEditMode = false; // hiding repaints at once under Mono: the paint must not show it again
				EditingTextBox.Hide();
				Focus();
			}
			// A custom editor whose AfterCustomEdit handler cancels stays visible with the edited
			// indices unchanged, and m_bCancelingEdit tells ActivateCell to keep the current
			// selection.
			if (column.CellEdit == CellEditType.Custom)
			{
				Control c = column.CellEditCustomControl;
				if (c != null)
				{
					if (c.Visible)
					{
						CustomEditEventArgs args = new CustomEditEventArgs(cl, c);
						OnAfterCustomEdit(args);
						if (!args.Cancel)
						{
							m_bIsInEditMode = false; // hiding repaints at once under Mono: the paint must not show it again
							c.Hide();
							Focus();
						}
						else
						{
							m_bCancelingEdit = true;
							return;
						}
					}
				}
			}
			m_bIsInEditMode = false;
			m_nEditedColumn = m_nEditedRow = -1;
		}

		/// <summary>Get activated (selected) cell.</summary>
		public void ActivateCell(int rowIndex, int columnIndex)
		{

			// Runs on a change of row or column, and also on every activation in a CheckBox
			// column, so clicking an active checkbox cell toggles it again. SelectionChanging can
			// veto, then any edit is ended, which may also veto. After that the cell collection,
			// scroll position, stored indices and the CurrencyManager position are updated,
			// editing may start, and SelectionChanged is raised.
			int nOldRowIndex = m_activeRowIndex;
			int nOldColumnIndex = m_activeColumnIndex;

			if (columnIndex != nOldColumnIndex || rowIndex != nOldRowIndex || Columns[columnIndex].CellEdit == CellEditType.CheckBox)
			{
				SelectionChangingEventArgs e = new SelectionChangingEventArgs(nOldRowIndex, nOldColumnIndex, rowIndex, columnIndex);
				OnSelectionChanging(e);
				if (e.Cancel) return;
				m_bCancelingEdit = false;
				EndEdit();
				if (m_bCancelingEdit)
				{
					m_bCancelingEdit = false;
					return;
				}

				m_colCells.ChangeActiveCell(nOldRowIndex, nOldColumnIndex, rowIndex, columnIndex);
				EnsureVisible(rowIndex, columnIndex);
				m_activeRowIndex = rowIndex;
				m_activeColumnIndex = columnIndex;
				if (m_listManager != null && m_activeRowIndex != -1)
				{
					// Keeps the binding's current item in step; OnListCurrentChanged does the
					// reverse and compares positions first, so the two do not call each other
					// endlessly.
					m_listManager.Position = m_activeRowIndex;
				}
				if (m_activeRowIndex != -1 && m_activeColumnIndex != -1)
				{
					EditSelectedCell();
				}

				OnSelectionChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Sums the heights of the first DockedRows rows that have a positive height, skipping
		/// hidden rows. With 2 docked rows and heights 16, 0, 20 the result is 36.
		/// </summary>
		private int GetDockedRowsHeight()
		{
			int nDockedRows = DockedRows;
			if (nDockedRows <= 0) return 0;
			int nHeight = 0;
			int nTmp = 0;
			for (int i = 0, n = Rows.Count; i < n && nDockedRows > 0; ++i)
			{
				nTmp = Rows[i].Height;
				if (nTmp > 0)
				{
					nHeight += nTmp;
					--nDockedRows;
				}
			}
			return nHeight;
		}

		/// <summary>
		/// Scrolls the grid so that the given cell is visible.
		/// </summary>
		public void EnsureVisible(int rowIndex, int columnIndex)
		{
			// The vertical part works in rows and moves ScrollVPos; the horizontal part works in
			// pixels and moves ScrollHPos. A negative or hidden row skips the vertical part.
			if (m_colCells == null) return;

			if (rowIndex >= 0 && Rows[rowIndex].Height > 0)
			{
				// if the row is not the current cell and there are more rows than just the docked, than show it
				if (rowIndex < m_colCells.FirstVisibleRowIndex && Rows.GetVisibleRowsUpTo(rowIndex + 1) > DockedRows)
				{
					// A row above the first visible one is scrolled straight to the top of the
					// scrollable area, since ScrollVPos counts visible rows after the docked ones.
					ScrollVPos = Rows.GetVisibleRowsUpTo(rowIndex) - DockedRows;
				}
				else
				{
					int nAllowedHeight;
					int nHeaderIndex = ColumnHeadersVisible ? 1 : 0; // skip the header row
					int nLastHeaderIndex = Cells.GetLength(0) - 1;

					bool bFound = false;
					// Looks for the row among the laid-out cell rows in the first column. The last
					// laid-out row is excluded, so a row that is only partly shown at the bottom
					// counts as not found.
					for (; nHeaderIndex < nLastHeaderIndex; ++nHeaderIndex)
					{
						if (Cells.GetCell(nHeaderIndex, 0).RowIndex == rowIndex)
						{
							bFound = true;
							break;
						}
					}

					if (!bFound)
					{
						// Room for scrollable rows is the client height minus the header, the
						// docked rows and the horizontal bar.
						nAllowedHeight = ClientRectangle.Height;
						if (ColumnHeadersVisible)
						{
							nAllowedHeight -= ColumnHeaderHeight;
						}
						if (DockedRows > 0)
						{
							nAllowedHeight -= GetDockedRowsHeight();
						}

						if (ScrollHVisible)
						{
							nAllowedHeight -= ScrollHeight;
						}
						if (nAllowedHeight > 0)
						{
							int i = m_colCells.FirstVisibleRowIndex;
							int nCellsToScroll = 0;
							// Subtracts row heights from the first visible row down to the target.
							// With 100 pixels free, 20-pixel rows, first visible row 5 and target
							// row 10, rows 5 to 9 use all 100 and row 10 overshoots by 20. The
							// inner loop then frees laid-out rows from the top until the overshoot
							// is covered: one row here, so ScrollVPos grows by 1.
							for (; i <= rowIndex; ) // add sizes of rows to figure out needed size of cells
							{
								nAllowedHeight -= Rows[i].Height;
								++i;
								if (nAllowedHeight < 0) // step backwards to figure out how many cells we need to scroll
								{
									i = (ColumnHeadersVisible ? 1 : 0) + DockedRows;
									for (; i < nLastHeaderIndex; ++i) // start from the first visible cells (not counting docked rows)
									{
										nAllowedHeight += Cells.GetCell(i, 0).Height;
										++nCellsToScroll;
										if (nAllowedHeight >= 0) break;
									}
									break;
								}
							}

							ScrollVPos += nCellsToScroll;
						}
					}
				}
			}

			// Docked columns never scroll horizontally, so nothing more is needed for them.
			if (columnIndex < DockedColumns) return;

			int nScrollWidth;
			if (m_vScrollBar != null && m_vScrollBar.Visible)
				nScrollWidth = m_vScrollBar.Width;
			else
				nScrollWidth = 0;


			// cx1 and cx2 are the column's left and right edges measured from the first scrollable
			// column; cxDocked is the fixed width of the row header and the docked columns.
			int cx1 = 0;
			for (int i = DockedColumns; i < columnIndex; ++i)
				cx1 += Columns[i].Width;

			int cx2 = cx1 + Columns[columnIndex].Width;
			int cxDocked = RowHeadersVisible ? Columns.HeaderColumn.Width : 0;
			for (int i = 0; i < DockedColumns; ++i) cxDocked += Columns[i].Width;

			if (columnIndex >= DockedColumns)
			{
				// A column left of the view, or wider than the control, is aligned to the left. A
				// column that ends past the right edge is aligned to the right. With Width 300, no
				// vertical bar, cxDocked 50, ScrollHPos 0 and edges 200 to 300, 300 > 250, so
				// ScrollHPos becomes 300 - 300 + 0 + 50 = 50.
				if ((m_hScrollBar != null && cx1 <= ScrollHPos) ||
					cx2 - cx1 > Width)
					ScrollHPos = cx1;

				else if (m_hScrollBar != null && cx2 > ScrollHPos + Width - nScrollWidth - cxDocked)
					ScrollHPos = cx2 - Width + nScrollWidth + cxDocked;
			}
		}

		/// <summary>
		/// The cell is found from the current mouse position. A single CellArgs instance is reused
		/// for every click, so handlers must not keep it. Header clicks raise HeaderClick only
		/// while no resize drag is recorded.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			Point pclient = PointToClient(MousePosition);
			Cell cell = m_colCells.GetCellAtPoint(pclient.X, pclient.Y);
			if (cell != null)
			{
				CellArgs.m_Cell = cell;

				if (!cell.Header)
					OnCellClick(CellArgs);
				else
                    if (m_dragDrop == null)
                        OnHeaderClick(CellArgs);
			}
			base.OnClick(e);
		}

		protected virtual void OnCellClick(CellEventArgs e)
		{
			if (CellClickEvent != null) CellClickEvent(this, e);
		}

		protected virtual void OnHeaderClick(CellEventArgs e)
		{
			if (HeaderClickEvent != null) HeaderClickEvent(this, e);
		}

		/// <summary>Overrides IsInputKey, is protected.</summary>
		protected override bool IsInputKey(Keys keyData)
		{
			// Claiming the arrow keys as input keys stops the form from using them to move focus,
			// so they reach OnKeyDown.
			if (KeyNavigation && (keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Left || keyData == Keys.Right)) return true;
			return base.IsInputKey(keyData);
		}

		/// <summary>Overrides OnKeyDown, is protected.</summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Works only outside edit mode; while editing, arrows are handled by m_tb_KeyDown.
			// Left and Right skip columns of zero width, and Up and Down move one row within the
			// loaded rows. Enter raises CellClick and starts editing in OnEnter columns. After any
			// move, TextBox and Custom columns in Auto mode start editing at once.
			base.OnKeyDown(e);
			if (KeyNavigation && !e.Handled)
			{
				if (!m_bIsInEditMode)
				{
					bool b = false;
					switch (e.KeyData)
					{
						case (Keys.Left):
							{
								int newindex = m_activeColumnIndex;
								// From column 3, with column 2 at width 0 and column 1 at width
								// 50, the new index is 1. If no column to the left has width, the
								// index falls to -1 and is clamped to 0.
								while (--newindex >= 0) { if (m_colColumns[newindex].Width > 0) break; }
								if (newindex < 0) newindex = 0;
								if (newindex != m_activeColumnIndex)
								{
									ActiveColumnIndex = newindex;
									b = true;
								}

								break;
							}
						case (Keys.Right):
							{
								int cols = Columns.Count;
								int newindex = m_activeColumnIndex;
								while (++newindex < cols) { if (m_colColumns[newindex].Width > 0) break; }
								// If every column to the right has zero width, the selection stays
								// where it is.
								if (newindex == cols) newindex = m_activeColumnIndex;
								else { ActiveColumnIndex = newindex; b = true; }
								break;
							}
						case (Keys.Up):
							{
								if (ActiveRowIndex > 0)
								{
									--ActiveRowIndex;
									b = true;
								}
								break;
							}
						case (Keys.Down):
							{
								if (ActiveRowIndex < m_colRows.Count - 1)
								{
									++ActiveRowIndex;
									b = true;
								}
								break;
							}
						case (Keys.Enter):
							{
								Cell scell = SelectedCell;
								if (scell != null)
								{
									OnCellClick(new CellEventArgs(scell));
									if (scell.Column.EditMode == EditMode.OnEnter)
									{
										EditSelectedCell();
									}
								}
								break;
							}
					}
					if (b)
					{
						Cell cell = SelectedCell;

						if (cell.Column.CellEdit == CellEditType.Custom || cell.Column.CellEdit == CellEditType.TextBox)
						{
							if (cell.Column.EditMode == EditMode.Auto)
							{
								EditSelectedCell();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// A press on a resize border starts a drag and skips selection. Any other press activates
		/// the cell under the pointer, or clears the selection when there is none.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			if (AllowResize)
			{
                if (m_colCells.BeginResize(e.X, e.Y))
                {
                    m_dragDrop = new clsDragDrop(e.X, e.Y);
                    Invalidate();
                    return;
                }
            }

			Cell cell = m_colCells.GetCellAtPoint(e.X, e.Y);
			ActivateCell(cell);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if (m_dragDrop != null)
			{
				// The offset is start minus current, so dragging from x 100 to 130 gives dx -30.
				// Invalidate makes OnPaint draw the drag feedback.
				m_dragDrop.Update(e.X, e.Y);
				Invalidate();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (m_dragDrop != null)
			{
				m_dragDrop.Update(e.X, e.Y);
                // FinishResize reports whether any size changed, and a relayout happens only then;
                // the drag state is cleared either way.
                if (m_colCells.FinishResize(m_dragDrop.dx, m_dragDrop.dy))
                {
                    UpdateLayout();
                    m_bHScrollBarNeedsUpdating = true;
                }
				m_dragDrop = null;
			}
		}

		/// <summary>
		/// Left empty: OnPaint covers the whole control with the full-size buffer, so erasing the
		/// background first would only add flicker.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		internal int TopmostRowIndex
		{
			get
			{
				return m_nTopmostRowIndex;
			}
			set
			{
				m_nTopmostRowIndex = value;
			}
		}

		/// <summary>
		/// Loads one chunk with a wait cursor and closes the connector once the data ends. A
		/// failure also closes the connector and is not passed on, so the grid simply keeps the
		/// rows it has.
		/// </summary>
		private void DoDelayLoad()
		{
			if (m_dbConnector.IsOpen)
			{
				Cursor.Current = Cursors.WaitCursor;
				try
				{
					if (LoadDataChunk(true)) CloseConnector();
				}
				catch
				{
					CloseConnector();
				}
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Redraws the buffer only outside BeginInit/EndInit and when it is out of date. When
		/// Validate reports failure and rows are still pending from a delayed load, the next chunk
		/// is read.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			if (!m_bIsInit && m_drawState != DrawState.Valid)
			{
				if (!RedrawBackBuffer())
				{
					if (DelayLoad && m_dbConnector.IsOpen)
						DoDelayLoad();
				}
			}

			// The buffer is copied even when nothing changed, so repaints caused by other windows
			// cost only this copy.
			e.Graphics.DrawImage(m_bmpBuffer, 0, 0);

			if (m_dragDrop != null)
			{
				// The drag feedback goes straight to the screen, not into the buffer, so the next
				// paint erases it without extra work.
				m_colCells.DrawDragDrop(e.Graphics, m_dragDrop.dx, m_dragDrop.dy);
			}
		}

		/// <summary>
		/// Buffers are recreated only if they already exist; the first ones are made in
		/// RedrawBackBuffer. Visible bars are moved to the new edges, and the vertical position is
		/// pulled back so that growing the control does not leave empty space below the last row.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			if (m_grBuffer != null)
				UpdateDoubleBuffering();

			if (ScrollVVisible)
			{
				ScrollVSetBounds();
				AdjustVScrollBarAfterResize();
				m_bVScrollBarNeedsUpdating = true;
				m_bCountTopMostRowIndex = true;
			}

			if (ScrollHVisible)
			{
				ScrollHSetBounds();
				m_bHScrollBarNeedsUpdating = true;
			}

			Invalidate();
		}

		/// <summary>
		/// If more rows now fit at the bottom than are shown from the topmost row, the grid scrolls
		/// up by the difference: 12 fitting against 9 shown moves ScrollVPos back by 3.
		/// </summary>
		private void AdjustVScrollBarAfterResize()
		{
			int visibleRowsNew = GetLastVisibleRowsCount();
			int visibleRowsOld = 0;
			if (TopmostRowIndex >= 0)
				visibleRowsOld = Rows.GetVisibleRowsUpFrom(TopmostRowIndex - 1);

			if (visibleRowsNew > visibleRowsOld)
			{
				ScrollVPos -= visibleRowsNew - visibleRowsOld;
			}
		}

		/// <summary>
		/// Get the cell from the point. If there is no cell null is returned.
		/// </summary>
		/// <returns>The needed cell.</returns>
		public Cell GetCellAtPoint(Point clientCoords)
		{
			return m_colCells.GetCellAtPoint(clientCoords.X, clientCoords.Y);
		}

		/// <summary>
		/// Going through EditingTextBox creates a box if none exists before disposing it; the next
		/// access creates a fresh one.
		/// </summary>
		internal void DeleteEditingTextBox()
		{
			EditingTextBox.Dispose();
			m_tb = null;
		}

		/// <summary>
		/// Marking the state Empty forces a full rebuild of the layout on the repaint that Refresh
		/// triggers.
		/// </summary>
		public override void Refresh()
		{
			m_drawState = DrawState.Empty;
			base.Refresh();
		}


		/// <summary>
		/// bHScrollable is true when the grid width fits beside a vertical bar, and bVScrollable
		/// when the grid height fits above a horizontal bar. A bar's visibility changes only while
		/// its position is 0, so a scrolled bar is never hidden under the user. With a 200x200
		/// client area, 12-pixel bars, a grid 150 wide and 300 high, and DocumentFitsVertically
		/// false, the vertical bar is shown and the horizontal one hidden.
		/// </summary>
		private void ComputeScrollVisibility()
		{
			Rectangle rectClient = ClientRectangle;

			int cyScreen = rectClient.Height;
			int cxScreen = rectClient.Width;
			int cyDoc = cyScreen - ScrollHeight;              // At this time, if scrollbar is visible, steals its room
			int cxDoc = cxScreen - ScrollWidth;               // from the client area
			int cxFree = m_colCells.GridWidth + m_cxFreeSpaceWidth;

			bool bHScrollable = cxDoc > cxFree;
			bool bVScrollable = cyDoc > m_colCells.GridHeight;

			bool bScrollHOnBefore = ScrollVPos == 0 ? cxScreen > cxFree : bHScrollable;
			bool bScrollVOnBefore = ScrollHPos == 0 ? m_colCells.DocumentFitsVertically : bVScrollable;

			if (ScrollVPos == 0)
			{
				bool bNewShowScrollV = !bVScrollable && (!bScrollVOnBefore || !bScrollHOnBefore);
				ShowScrollV(bNewShowScrollV);
			}
			if (ScrollHPos == 0)
			{
				bool bNewShowScrollH = !bHScrollable && (!bScrollHOnBefore || !bScrollVOnBefore);
				ShowScrollH(bNewShowScrollH);
			}
		}

		/// <summary>
		/// Only Empty or Scrolled states cause a rebuild: the cell layout is recreated, bar
		/// visibility and any flagged ranges are recomputed, scroll sums reset, and the state
		/// becomes Changed. The result of Create is returned so OnPaint can tell when more rows are
		/// wanted.
		/// </summary>
		internal bool Validate()
		{
			if (m_bIsInit)
			{
				return true;
			}
			bool bOk = true;
			if (m_drawState == DrawState.Empty || m_drawState == DrawState.Scrolled)
			{
				bOk = m_colCells.Create();
				ComputeScrollVisibility();
				if (m_bVScrollBarNeedsUpdating) ScrollVUpdate(ScrollVPos);
				if (m_bHScrollBarNeedsUpdating) ScrollHUpdate(ScrollHPos);
				m_scrollDifH = 0;
				m_scrollDifV = 0;
				m_nMyOwnScrollDifV = 0;
				m_drawState = DrawState.Changed;
			}
			return bOk;
		}

		/// <summary>Deletes old double buffer, creates new one and sets bounds.</summary>
		private void UpdateDoubleBuffering()
		{
			// Bitmap rejects zero or negative sizes, so a collapsed control still gets 1x1
			// buffers. New buffers are blank, hence the state is set to Empty.
			int cx = Width;
			int cy = Height;
			if (cx < 1) cx = 1;
			if (cy < 1) cy = 1;

			if (m_grBuffer != null) m_grBuffer.Dispose();
			if (m_bmpBuffer != null) m_bmpBuffer.Dispose();
			if (m_grTmp != null) m_grTmp.Dispose();
			if (m_bmpTmp != null) m_bmpTmp.Dispose();
			m_bmpBuffer = new Bitmap(cx, cy);
			m_grBuffer = Graphics.FromImage(m_bmpBuffer);
			m_bmpTmp = new Bitmap(cx, cy);
			m_grTmp = Graphics.FromImage(m_bmpTmp);
			m_drawState = DrawState.Empty;
		}

		/// <summary>
		/// Places the editing box over the selected cell. A row that is scrolled away moves the box
		/// above the top edge instead of hiding it, so it keeps focus and text. The left edge is
		/// clipped against the last docked column or the row header: with the docked edge at x 80,
		/// cell X 60 and width 75, the bounds become X 80 and width 75 - (80 - 59) = 54.
		/// </summary>
		private void DrawTextBox()
		{
			Cell cell = SelectedCell;
			int nDockedColumns = DockedColumns;
			if (cell.ColumnIndex >= 0 && cell.RowIndex >= 0)
			{
				if (cell.Column.CellEdit == CellEditType.TextBox)
				{
					// If Cell is not visible: bounds are off-screen
					Rectangle bounds;
					// Rows above the first visible row are off-screen only if they are not docked,
					// because docked rows are always drawn.
					if (m_nEditedRow > this.m_colCells.LastVisibleRowIndex ||
						(m_nEditedRow >= DockedRows && m_nEditedRow < m_colCells.FirstVisibleRowIndex) ||
						(cell.Y < 0 && cell.X < 0)) // empty cell bounds (-1,-1,0,0) when RowHeadersVisible = false and AllowResize = false
						bounds = new Rectangle(0, -cell.Height - 10, cell.Width, cell.Height);
					else
					{
						bounds = new Rectangle(cell.X - 1, cell.Y - 1, cell.Width, cell.Height);

						if (nDockedColumns > 0 && cell.ColumnIndex >= nDockedColumns)
						{
							Cell dockedCell = Cells[cell.RowIndex, nDockedColumns - 1];
							if (dockedCell.X + dockedCell.Width > cell.X)
							{
								bounds.Width -= dockedCell.X + dockedCell.Width - bounds.X;
								bounds.X = dockedCell.X + dockedCell.Width;
							}
						}
						else if (RowHeadersVisible)
						{
							Cell headerCell = Cells[cell.RowIndex, -1];
							if (headerCell.X + headerCell.Width > cell.X)
							{
								bounds.Width -= headerCell.X + headerCell.Width - bounds.X;
								bounds.X = headerCell.X + headerCell.Width;
							}
						}
					}
					// Text is loaded and selected only when the box first appears; later redraws
					// only move it, so typing survives scrolling.
					TextBox tb = this.EditingTextBox;
					tb.Bounds = bounds;
					if (!tb.Visible)
					{
						tb.Show();
						tb.Focus();
						if (cell.Data != null)
						{
							tb.Text = cell.Data.ToString();
							tb.SelectAll();
						}
						else
							tb.Text = "";
					}
				}
			}
			else if (cell.Column.CellEdit == CellEditType.TextBox)
			{
				EditingTextBox.Hide();
			}
		}

		/// <summary>
		/// Works like DrawTextBox but for the custom control of the edited cell, one pixel larger
		/// in each direction. The first time the control would appear, BeforeCustomEdit may cancel;
		/// m_bIsInEditMode is then cleared so redraws stop placing it.
		/// </summary>
		private void DrawControl(Control control)
		{
			Cell cell = Cells[m_nEditedRow, m_nEditedColumn];
			int nDockedColumns = DockedColumns;
			if (cell.ColumnIndex >= 0 && cell.RowIndex >= 0)
			{
				if (cell.Column.CellEdit == CellEditType.Custom)
				{
					// If Cell is not visible: bounds are off-screen
					Rectangle bounds;
					if (m_nEditedRow > this.m_colCells.LastVisibleRowIndex ||
						(m_nEditedRow >= DockedRows && m_nEditedRow < m_colCells.FirstVisibleRowIndex) ||
						(cell.Y < 0 && cell.X < 0)) // empty cell bounds (-1,-1,0,0) when RowHeadersVisible = false and AllowResize = false
						bounds = new Rectangle(0, -cell.Height - 10, cell.Width, cell.Height);
					else
					{
						bounds = new Rectangle(cell.X - 1, cell.Y - 1, cell.Width + 1, cell.Height + 1);

						if (nDockedColumns > 0 && cell.ColumnIndex >= nDockedColumns)
						{
							Cell dockedCell = Cells[cell.RowIndex, nDockedColumns - 1];
							if (dockedCell.X + dockedCell.Width > cell.X)
							{
								bounds.Width -= dockedCell.X + dockedCell.Width - bounds.X;
								bounds.X = dockedCell.X + dockedCell.Width;
							}
						}
						else if (RowHeadersVisible)
						{
							Cell headerCell = Cells[cell.RowIndex, -1];
							if (headerCell.X + headerCell.Width > cell.X)
							{
								bounds.Width -= headerCell.X + headerCell.Width - bounds.X;
								bounds.X = headerCell.X + headerCell.Width;
							}
						}
					}

					control.Bounds = bounds;
					if (!control.Visible)
					{
						CustomEditEventArgs args = new CustomEditEventArgs(cell, cell.Column.CellEditCustomControl);
						OnBeforeCustomEdit(args);
						if (!args.Cancel)
						{
							control.Show();
							control.Focus();
						}
						else
						{
							m_bIsInEditMode = false;
							return;
						}
					}
				}
			}
			else if (cell.Column.CellEdit == CellEditType.Custom)
			{
				if (cell.Column.CellEditCustomControl != null)
				{
					cell.Column.CellEditCustomControl.Hide();
				}
			}
		}

		/// <summary>
		/// Reuses the previous frame when the scroll distance, in rows, is no more than the number
		/// of rows that were visible. The scrollable area below the header and docked rows is
		/// shifted by the summed height of the rows scrolled past, skipping hidden rows. The count
		/// it returns goes to m_colCells.Draw; 0 is returned when there was no scroll or the jump
		/// was too large.
		/// </summary>
		private int FastScroll(int iScrollDifV, int iPrevFirstVisibleRowIndex, int iPrevLastVisibleRowIndex)
		{
			if (iScrollDifV != 0 && m_colCells != null)
			{
				int nDockedRows = DockedRows;
				int fast_index = m_colCells.FirstVisibleRowIndex;
				int recount_scroll = 0;


				int visible_count = 0;
				for (int i = iPrevFirstVisibleRowIndex; i <= iPrevLastVisibleRowIndex; i++)
					if (Rows[i].Height > 0)
						++visible_count;

				//do not do this effect when scrolling quickly
				if (visible_count >= Math.Abs(iScrollDifV))
				{
					int width = m_bmpBuffer.Width;

					// -- calculate the sizes of the real scrollable area (without docked) --
					int top = ColumnHeadersVisible ? ColumnHeaderHeight : 0; // start of the scrollable traffic
					int bottom = top;
					int skipscroll = 0;
					int index = ColumnHeadersVisible ? 1 : 0;

					// Docked rows may differ in height, so their heights are taken from the
					// laid-out cells to find where the scrollable area starts.
					for (int i = 0; i < nDockedRows; ++i) // not to scroll, calculate dynamically sized docked rows
					{
						bottom += m_colCells.GetCell(index, 0).Height;
						++index;
					}

					// The copy lets the shift below read the unchanged previous frame while
					// writing into m_bmpBuffer.
					m_grTmp.DrawImage(m_bmpBuffer, 0, 0);

					// Scrolling down sums the heights of the rows just above the new first visible
					// row, which are the ones that left the view. With a 20-pixel header, no
					// docked rows and two 20-pixel rows, pixels from y 60 move up to y 20.
					if (iScrollDifV > 0)
					{
						fast_index--;
						for (int count = 0; count < iScrollDifV; )
						{
							while (Rows[fast_index].Height <= 0) fast_index--;
							skipscroll += Rows[fast_index].Height;
							fast_index--;
							count++;
						}
						Rectangle dest = new Rectangle(0, bottom, width, Height - bottom - skipscroll);
						Rectangle src = new Rectangle(0, bottom + skipscroll, width, Height - bottom - skipscroll);
						m_grBuffer.DrawImage(m_bmpTmp, dest, src, GraphicsUnit.Pixel);
						recount_scroll = iPrevLastVisibleRowIndex - iPrevFirstVisibleRowIndex + (ColumnHeadersVisible ? 1 : 0)
							+ nDockedRows - iScrollDifV;
					}
					else
					{
						// Scrolling up sums the heights of the rows just above the previous first
						// visible row, which are coming into view, and moves the old content down
						// by that amount.
						int cellnum = iPrevFirstVisibleRowIndex - 1;
						while (Rows[cellnum].Height <= 0)
							cellnum--;
						Rectangle src = new Rectangle(0, bottom, width, Height - bottom);
						for (int i = 0; i < -iScrollDifV; i++)
						{
							skipscroll += Rows[cellnum].Height;
							cellnum--;
							while (i < -iScrollDifV - 1 && Rows[cellnum].Height <= 0)
								cellnum--;
						}
						Rectangle dest = new Rectangle(0, bottom + skipscroll, width, src.Height);
						m_grBuffer.DrawImage(m_bmpTmp, dest, src, GraphicsUnit.Pixel);
						recount_scroll = iScrollDifV - nDockedRows - (ColumnHeadersVisible ? 1 : 0);
					}
					// Each hidden row in the previous visible range lowers the count by one.
					for (int i = iPrevFirstVisibleRowIndex; i <= iPrevLastVisibleRowIndex; ++i)
						if (Rows[i].Height <= 0)
							recount_scroll--;

					return recount_scroll;
				}

			}
			return 0;
		}

		/// <summary>
		/// Order matters: the old visible range and scroll delta are captured before Validate
		/// rebuilds the layout and zeroes the delta, and FastScroll must shift the old pixels
		/// before Draw paints over them. The editor is placed last so it follows the new layout.
		/// Returns Validate's result for OnPaint.
		/// </summary>
		private bool RedrawBackBuffer()
		{

			if (m_grBuffer == null) UpdateDoubleBuffering();

			int iPrevFirstVisibleRowIndex = m_colCells.FirstVisibleRowIndex;
			int iPrevLastVisibleRowIndex = m_colCells.LastVisibleRowIndex;
			int iScrollDifV = m_scrollDifV;

			if (m_bCountTopMostRowIndex) CountTopmostRowIndexFromScrollPos();

			bool bToDraw = Validate();
			int RecountScroll = FastScroll(iScrollDifV, iPrevFirstVisibleRowIndex, iPrevLastVisibleRowIndex);

			m_colCells.Draw(m_grBuffer, bToDraw ? RecountScroll : 0);

			if (m_bIsInEditMode)
			{
				Column column = Columns[m_nEditedColumn];
				if (column.CellEdit == CellEditType.TextBox)
				{
					DrawTextBox();
				}
				if (column.CellEdit == CellEditType.Custom)
				{

					DrawControl(column.CellEditCustomControl);
				}
			}
			m_drawState = DrawState.Valid;
			return bToDraw;
		}

		/// <summary>
		/// Starting from -1, steps through visible rows ScrollVPos + docked + 1 times. With
		/// ScrollVPos 3, 1 docked row and nothing hidden, five steps land on row 4. If every
		/// visible row is docked, the index stays -1.
		/// </summary>
		private void CountTopmostRowIndexFromScrollPos()
		{
			int nDockedRows = DockedRows;
			TopmostRowIndex = -1;                           //set to the end, nothing to show
			int iRow = -1;                                  //invisible
			int iNeedDifV = ScrollVPos + nDockedRows + 1;    // must count always from 0 (invisible and docked columns are counted)
			if (Rows.VisibleCount > nDockedRows)
				for (; iNeedDifV > 0; iNeedDifV--)
					iRow = Rows.GetNextVisibleRowIndex(iRow);
			TopmostRowIndex = iRow;

			m_bCountTopMostRowIndex = false;
		}

		/// <summary>
		/// Moves TopmostRowIndex by the accumulated own scroll delta, counting only visible rows:
		/// forward it stops at the last row, backward it steps over hidden rows.
		/// </summary>
		private void CountTopmostRowIndex()
		{
			if (m_nMyOwnScrollDifV > 0)
			{
				int iNeedDifV = m_nMyOwnScrollDifV;
				int nRow = TopmostRowIndex;
				while (nRow < (Rows.Count - 1) && iNeedDifV > 0)
				{
					++nRow;
					if (Rows[nRow].Height > 0)
					{
						TopmostRowIndex = nRow;
						--iNeedDifV;
					}
				}
			}
			if (m_nMyOwnScrollDifV < 0)
			{
				int iNeedDifV = -m_nMyOwnScrollDifV;
				int nRow = TopmostRowIndex;
				while (iNeedDifV > 0)
				{
					do
					{ --nRow; } while (Rows[nRow].Height <= 0);
					TopmostRowIndex = nRow;
					--iNeedDifV;
				}
			}
		}

		/// <summary>
		/// Same reductions as GetLastVisibleRowsCount but without clamping, so the result can be
		/// negative on a very small control.
		/// </summary>
		private int GetScrollableAreaHeight()
		{
			int nScreenHeight = ClientRectangle.Height;
			if (ColumnHeadersVisible)
			{
				nScreenHeight -= ColumnHeaderHeight;   // ommiting column header height
			}
			if (ScrollHVisible)
			{
				nScreenHeight -= ScrollHeight;         // ommiting horizontal scrollbar
			}
			nScreenHeight -= GetDockedRowsHeight();
			return nScreenHeight;
		}

		/// <summary>
		/// Growing the docked count pushes the topmost scrollable row down by the increase,
		/// skipping hidden rows: topmost 5 with docked going from 2 to 4 gives row 7. Shrinking
		/// pulls it back up, but stops at the row after a docked one. If every visible row is now
		/// docked, the result is -1.
		/// </summary>
		private void RecalculateTopmostRowIndex(int nOldDockedRows, int nNewDockedRows)
		{
			if (nNewDockedRows >= Rows.VisibleCount)
			{
				TopmostRowIndex = -1; // Nothing to draw
				return;
			}

			int nDif = Math.Abs(nNewDockedRows - nOldDockedRows);
			int nRow;
			if (nNewDockedRows > nOldDockedRows)
			{
				nRow = TopmostRowIndex;
				for (; nDif > 0; --nDif)
				{
					++nRow;
					if (nRow == Rows.Count)
					{
						if (nNewDockedRows < nRow)
							TopmostRowIndex = nRow - 1;
						else
							TopmostRowIndex = -1;
						return;
					}
					while (Rows[nRow].Height <= 0) ++nRow;
				}
			}
			else
			{
				nRow = TopmostRowIndex;
				if (nRow == -1) nRow = Rows.Count;
				if (!Rows.IsDockedRow(nRow - 1))
				{
					for (; nDif > 0; --nDif)
					{
						--nRow;
						while (Rows[nRow].Height <= 0) --nRow;
						if (Rows.IsDockedRow(nRow))
						{
							TopmostRowIndex = Rows.GetNextVisibleRowIndex(nRow);
							return;
						}
					}
				}
				else return;
			}
			TopmostRowIndex = nRow;
		}


		/// <summary>Always call this method in the end of fastscrolling + here!</summary>
		private void SetChangeScroll(int difH, int difV)
		{
			// The own delta always accumulates. An Empty buffer needs nothing more. A Changed
			// buffer is escalated to Empty because pixels cannot be shifted over an unpainted
			// change. Otherwise deltas add up, and scrolling +2 then -2 before a paint nets to 0
			// and leaves the state Valid.
			m_nMyOwnScrollDifV += difV;
			m_bCountTopMostRowIndex = true;
			if (m_drawState == DrawState.Empty) return;
			if (m_drawState == DrawState.Changed)
			{
				m_drawState = DrawState.Empty;
				return;
			}
			m_scrollDifH += difH;
			m_scrollDifV += difV;
			if (m_scrollDifH == 0 && m_scrollDifV == 0) m_drawState = DrawState.Valid;
			else m_drawState = DrawState.Scrolled;
			Invalidate();
		}

		/// <summary>Call this method only in end of changes.</summary>
		internal void SetChangeLocal(Cell cell)
		{
			// A pending scroll is escalated to a full rebuild, because a local redraw would not
			// shift the pixels.
			if (m_drawState == DrawState.Empty) return;
			if (m_drawState == DrawState.Scrolled) { m_drawState = DrawState.Empty; return; }
			m_drawState = DrawState.Changed;
			Invalidate();
		}


		/// <summary>Structure or sizes changed.</summary>
		public void UpdateLayout()
		{
			// A visible editing box is moved to the selected cell or hidden when no cell is
			// selected, and a visible custom editor is re-placed. The state is then set to Empty
			// so everything is rebuilt on the next paint.
			if (EditingTextBox != null)
				if (EditingTextBox.Visible)
				{
					Cell cell = SelectedCell;
					if (cell.RowIndex >= 0 && cell.ColumnIndex >= 0)
						EditingTextBox.Bounds = new Rectangle(cell.X, cell.Y, cell.Width, cell.Height);
					else
						EditingTextBox.Hide();
				}

			if (Columns.Count > 0 && Rows.Count > 0)
			{
				Column column = Columns[m_activeColumnIndex];
				if (column.CellEditCustomControl != null)
				{
					if (column.CellEditCustomControl.Visible)
					{
						DrawControl(column.CellEditCustomControl);
					}
				}
			}

			m_drawState = DrawState.Empty;
			Invalidate();
		}

		/// <summary>Vertical scrollbar width in pixels</summary>
		public int ScrollWidth
		{
			get { return m_iScrollWidth; }
			set
			{
				if (m_iScrollWidth != value)
				{
					m_iScrollWidth = value;
					if (ScrollVVisible) ScrollVSetBounds();
				}
			}
		}

		/// <summary>Scrollbar height in pixels</summary>
		public int ScrollHeight
		{
			get { return m_iScrollHeight; }
			set
			{
				if (m_iScrollHeight != value)
				{
					m_iScrollHeight = value;
					if (ScrollHVisible) ScrollHSetBounds();
				}
			}
		}

		/// <summary>
		/// Keeps the active index on the same column: with active 3, an insert at 1 gives 4 and a
		/// removal at 1 gives 2. Removing the active column itself leaves index 3, now the next
		/// column, unless that is past the end, in which case it becomes -1.
		/// </summary>
		internal void OnColumnsChanged(int index, ChangeType change)
		{
			if (m_bIsInit)
				return;

			if (change == ChangeType.Clear || index <= m_activeColumnIndex)
			{
				if (change == ChangeType.Insert)
					m_activeColumnIndex++;
				else
				{
					if (index < m_activeColumnIndex)
						--m_activeColumnIndex;
					if (m_activeColumnIndex >= m_colColumns.Count)
						m_activeColumnIndex = -1;
				}
			}

			UpdateLayout();
			m_bHScrollBarNeedsUpdating = true;
		}

		/// <summary>Are scrollbar visible?</summary>
		public bool ScrollHVisible
		{
			get { return m_hScrollBar != null && m_hScrollBar.Visible; }
		}

		/// <summary>Set bounds scroll scroll bar (internal use only)</summary>
		private void ScrollHSetBounds()
		{
			// The horizontal bar spans the full client width along the bottom edge; the vertical
			// bar is shortened instead, so they do not overlap.
			m_hScrollBar.Bounds = new Rectangle(0, ClientRectangle.Height - m_iScrollHeight, ClientRectangle.Width, m_iScrollHeight);
		}

		/// <summary>Calcules parameters of horizontal scroll bar</summary>
		private void ScrollHUpdate(int value)
		{
			// Works in pixels. Scroll bars can reach only Maximum - LargeChange + 1, so the range
			// is padded by the page size. With total distance 600, width and client width 300,
			// vertical bar 12, docked width 50 and no free space, the page is 228, Maximum is 539
			// and the largest reachable value is 312.
			if (m_bIsInit || m_hScrollBar == null)
				return;

			int cx = Columns.m_ColumnDistances[Columns.Count];
			int dockedLen = Columns.m_ColumnDistances[DockedColumns];

			int vbarlen = ScrollVVisible ? ScrollWidth : 0;
			int docvis = Width - dockedLen - vbarlen - 10;
			if (docvis < 1) docvis = 1;                             // Not to scroll more than white paper

			m_hScrollBar.Minimum = 0;
			m_hScrollBar.Maximum = cx + docvis + vbarlen + m_cxFreeSpaceWidth - ClientRectangle.Width - 1;
			m_hScrollBar.LargeChange = docvis;
			if (value > m_hScrollBar.Maximum) value = m_hScrollBar.Maximum;
			if (value < m_hScrollBar.Minimum) value = m_hScrollBar.Minimum;
			m_hScrollBar.Value = value;
			m_bHScrollBarNeedsUpdating = false;
		}

		/// <summary>
		/// The bar is created on first show and wired to ScrollHandler. Showing or hiding it
		/// changes the height available to the vertical bar, which is moved to match.
		/// </summary>
		private void ShowScrollH(bool bShow)
		{
			if (!bShow && ScrollHVisible)
			{
				m_hScrollBar.Visible = false;
				if (ScrollVVisible)
					ScrollVSetBounds();
			}
			else if (bShow && !ScrollHVisible)
			{
				if (m_hScrollBar == null)
				{
					m_hScrollBar = new HScrollBar();
					m_hScrollBar.TabStop = false;
					ScrollHSetBounds();
					m_hScrollBar.SmallChange = s_nScrollHSmallChange;
					ScrollHUpdate(0);
					Controls.Add(m_hScrollBar);
					m_hScrollBar.ValueChanged += new EventHandler(ScrollHandler);
					m_hScrollBar.BringToFront();
				}
				else
				{
					ScrollHSetBounds();
					m_bVScrollBarNeedsUpdating = true;
				}
				m_hScrollBar.Visible = true;

				if (ScrollVVisible)
					ScrollVSetBounds();
			}
		}

		/// <summary>Event handler for horizontal scrollbar.</summary>
		private void OnScrollHorizontal()
		{
			// The difference is in pixels and goes only to the horizontal sum.
			int nPos = m_hScrollBar.Value;
			SetChangeScroll(nPos - m_scrollLastH, 0);
			m_scrollLastH = nPos;
		}

		/// <summary>The current position of horizontal scroll bar. Set this => scrolling.</summary>
		public int ScrollHPos
		{
			// Without a bar the position is 0, and setting it does nothing; the scroll bar itself
			// rejects values outside its range.
			get { return m_hScrollBar == null ? 0 : m_hScrollBar.Value; }
			set
			{
				if (m_hScrollBar != null) m_hScrollBar.Value = value;
			}
		}

		/// <summary>
		/// Keeps the active and edited rows pointing at the same data rows after inserts and
		/// removals. A Clear, or a change at index -1 other than an insert, drops the selection and
		/// ends editing without committing. With active row 5, an insert at 2 gives 6; removing row
		/// 5 itself keeps 5 unless that is past the end.
		/// </summary>
		internal void OnRowsChanged(int index, ChangeType change)
		{
			if (m_bIsInit)
				return;

			if (change == ChangeType.Clear || index <= m_activeRowIndex)
			{
				if (change == ChangeType.Insert)
					m_activeRowIndex++;
				else if (change == ChangeType.Clear)
				{
					m_bIsInEditMode = false;
					m_activeColumnIndex = m_activeRowIndex = m_nEditedColumn = m_nEditedRow = -1;
				}
				else
				{
					if (index < m_activeRowIndex)
						--m_activeRowIndex;
					if (m_activeRowIndex >= m_colRows.Count || index == -1)
						m_activeRowIndex = -1;

					if (index < m_nEditedRow)
						--m_nEditedRow;
					if (m_nEditedRow >= m_colRows.Count || index == -1)
					{
						m_nEditedRow = m_nEditedColumn = -1;
						m_bIsInEditMode = false;
					}
				}
			}
			m_bVScrollBarNeedsUpdating = true;
			UpdateLayout();
		}

		/// <summary>Are vertical scrollbar visible?</summary>
		public bool ScrollVVisible
		{
			get { return m_vScrollBar != null && m_vScrollBar.Visible; }
		}

		/// <summary>Sets bounds for vertical scrollbar (don't use this method)</summary>
		private void ScrollVSetBounds()
		{
			// Height leaves room for a visible horizontal bar so the corner is not covered twice.
			int nHeight = ClientRectangle.Height;
			if (m_hScrollBar != null && m_hScrollBar.Visible) nHeight -= m_iScrollHeight;
			m_vScrollBar.Bounds = new Rectangle(ClientRectangle.Width - m_iScrollWidth, 0,
				m_iScrollWidth, nHeight);
		}

		/// <summary>
		/// Counts rows which could be shown from down to up if scrollbar would be at
		/// bottom (last). If scrollbars need it also docked rows are excluded from slot.
		/// </summary>
		private int GetLastVisibleRowsCount()
		{
			// Counts visible rows upward from the last row until the free height is used,
			// including a partly fitting row, and excludes hidden rows. With 100 free pixels and
			// 20-pixel rows, five rows are counted and the result is 3.
			int nVisibleRows = 0, nScreenHeight = ClientRectangle.Height, nH;
			int nRow;
			int nDockedRows = DockedRows;

			if (ColumnHeadersVisible)
			{
				nScreenHeight -= ColumnHeaderHeight;   // ommiting column header height
			}
			if (ScrollHVisible)
			{
				nScreenHeight -= ScrollHeight;         // ommiting horizontal scrollbar
			}
			if (nDockedRows > 0)
			{
				nScreenHeight -= GetDockedRowsHeight();          // ommiting docked rows
			}

			if (nScreenHeight < 0) return 0;

			nRow = Rows.Count;
			nH = 0; // height of current row
			while (nScreenHeight > 0 && nRow > 0)
			{
				--nRow;
				nH = Rows[nRow].Height;
				if (nH > 0) // there are hidden rows and they has to be ignored
				{
					++nVisibleRows;
					nScreenHeight -= nH;
				}
			}

			nVisibleRows -= 2; // the last row is not visible and the page is less than m_colCells.CountVisibleRows
			if (nVisibleRows < 0) nVisibleRows = 0;
			return nVisibleRows;
		}

		/// <summary>Calculates parameters of vertical scrollbar.</summary>
		private void ScrollVUpdate(int value)
		{
			// Works in visible, non-docked rows. The page is the number of laid-out scrollable
			// rows, and Maximum is set to iMax + page - 1 so the bar's top value reaches exactly
			// iMax. With 50 visible rows, 1 docked, 8 fitting at the bottom and a page of 10: iMax
			// 40, Maximum 49, top value 40.
			if (m_bIsInit || m_vScrollBar == null) return;

			m_vScrollBar.Minimum = 0;
			int cyPage = m_colCells.GetLength(0) - (ColumnHeadersVisible ? 1 : 0) - DockedRows;
			if (cyPage < 1) cyPage = 1;
			m_vScrollBar.LargeChange = cyPage;

			int nLastVisibleRowsCount = GetLastVisibleRowsCount();

			int iMax = m_colRows.VisibleCount - m_cDockedRows - 1 - nLastVisibleRowsCount;
			// Hiding this bar widens the room for columns, so the horizontal range must be
			// recomputed too.
			if (iMax == 0) // no scrolling needed
			{
				m_vScrollBar.Visible = false; //clear values
				m_bHScrollBarNeedsUpdating = true;
				return;
			}
			int iMaximum = iMax + cyPage - 1;
			if (iMaximum <= 0) iMaximum = 0; // could happen with cyPage == 1
			m_vScrollBar.Maximum = iMaximum;
			if (value > iMax) value = iMax;
			if (value < 0) value = 0;
			m_vScrollBar.Value = value;
			m_bVScrollBarNeedsUpdating = false;
		}

		/// <summary>
		/// Mirrors ShowScrollH; the bar steps one row per arrow click, and a visible horizontal bar
		/// is flagged because its range depends on the vertical bar's width.
		/// </summary>
		private void ShowScrollV(bool bShow)
		{
			if (!bShow && ScrollVVisible)
			{
				m_vScrollBar.Visible = false;
				if (m_hScrollBar != null && m_hScrollBar.Visible) { m_bHScrollBarNeedsUpdating = true; }
			}
			else if (bShow && !ScrollVVisible)
			{
				if (m_vScrollBar == null)
				{
					m_vScrollBar = new VScrollBar();
					m_vScrollBar.TabStop = false;
					ScrollVSetBounds();
					m_vScrollBar.SmallChange = 1;
					m_bVScrollBarNeedsUpdating = true;
					Controls.Add(m_vScrollBar);
					m_vScrollBar.ValueChanged += new EventHandler(ScrollHandler);
					m_vScrollBar.BringToFront();
				}
				else ScrollVSetBounds();
				m_vScrollBar.Visible = true;
				if (m_hScrollBar != null && m_hScrollBar.Visible)
					m_bHScrollBarNeedsUpdating = true;
			}
		}

		/// <summary>Event handler for vertical scroll bar.</summary>
		private void OnScrollVertical()
		{

			// The difference is in rows and goes only to the vertical sum.
			int nPos = m_vScrollBar.Value;
			SetChangeScroll(0, nPos - m_scrollLastV);

			m_scrollLastV = nPos;
		}

		/// <summary>Get position of vertical scroll bar.</summary>
		public int ScrollVPos
		{
			get { return m_vScrollBar == null ? 0 : m_vScrollBar.Value; }
			set
			{
				if (m_vScrollBar != null) m_vScrollBar.Value = value;
			}
		}

		/// <summary>Bind data from the datasource.</summary>
		public object DataSource
		{
			get { return m_dataSource; }
			set
			{
				BindTo(value);
			}
		}

		/// <summary>
		/// ListChanged is available only on IBindingList sources; CurrentChanged exists on every
		/// CurrencyManager. Removal uses new delegate instances, which match by target and method.
		/// </summary>
		private void RemoveActiveHandlers()
		{
			if (m_listManager != null)
			{
				if (m_listManager.List is IBindingList)
				{
					((IBindingList)m_listManager.List).ListChanged -= new ListChangedEventHandler(this.OnListChanged);
				}
				m_listManager.CurrentChanged -= new EventHandler(this.OnListCurrentChanged);
			}
		}

		private void SetActiveHandlers()
		{
			if (m_listManager != null)
			{
				if (m_listManager.List is IBindingList)
				{
					((IBindingList)m_listManager.List).ListChanged += new ListChangedEventHandler(this.OnListChanged);
				}
				m_listManager.CurrentChanged += new EventHandler(this.OnListCurrentChanged);
			}
		}

		/// <summary>
		/// All work runs between BeginInit and EndInit, and EndInit also runs on the early return
		/// for null. Null unbinds and clears the rows. Anything that is not IList or IListSource is
		/// rejected. Without a BindingContext the source is only stored; OnBindingContextChanged
		/// binds it later. Rows are loaded before handlers are attached, so the initial load raises
		/// no list events here.
		/// </summary>
		private void BindTo(object dataSource)
		{
			try
			{
				BeginInit();

				if (AutoColumns)
				{
					ActivateCell(-1, -1);
					m_colColumns.Clear();
				}

				if (BindingContext != null)
				{
					if (dataSource == null)
					{
						RemoveActiveHandlers();
						m_listManager = null;
						m_dataSource = null;
						ReloadDataSource();
						return;
					}
					if (!(dataSource is IList) && !(dataSource is IListSource))
					{
						throw new ArgumentException("Not an IList or IListSource");
					}
					RemoveActiveHandlers();
					m_dataSource = dataSource;
					// BindingContext hands out one CurrencyManager per source, which supplies the
					// item properties, the list and the current position.
					m_listManager = ((CurrencyManager)BindingContext[dataSource]);
					m_listManager.Refresh();

					ReloadDataSource();

					SetActiveHandlers();
				}
				else
				{
					m_dataSource = dataSource;
				}

				// generate the columns automatically
				if (AutoColumns && m_listManager != null)
				{
					PropertyDescriptorCollection d = m_listManager.GetItemProperties();

					for (int i = 0; i < d.Count; i++)
					{
						PropertyDescriptor pd = d[i];
						string sHeader = pd.DisplayName;

						int width = DefaultColumnWidth;
						if (AutoColumnWidth)
						{
							if (m_grBuffer == null) UpdateDoubleBuffering();
							// MeasureString needs a Graphics object, so the buffers are created
							// early if needed; a header measuring 52.3 pixels gives a column of
							// 60.
							width = (int)m_grBuffer.MeasureString(sHeader, HeaderFont).Width + 8;
						}
						m_colColumns.Add(new Column(width, d[i].DisplayName, d[i].Name));
					}
				}
			}
			finally
			{
				EndInit();
			}
		}

		// called for initial load of DataSource
		private void ReloadDataSource()
		{
			// Rows are always rebuilt from scratch, each referring to its list item through a
			// mapping built from the current item properties.
			m_colRows.Clear();
			if (m_listManager != null)
			{
				Mapping mapping = new Mapping(m_listManager.GetItemProperties());
				for (int i = 0; i < m_listManager.List.Count; i++)
				{
					Row rw = new Row(RowHeight, m_listManager.List[i], mapping);
					m_colRows.Add(rw);
				}
			}
		}

		/// <summary>
		/// Structural changes rebuild every row under BeginInit/EndInit. A changed item only
		/// redraws. Schema changes rebind completely, which also regenerates columns when
		/// AutoColumns is set. Other change types are ignored.
		/// </summary>
		internal void OnListChanged(object sender, ListChangedEventArgs args)
		{
			switch (args.ListChangedType)
			{
				case ListChangedType.Reset:
				case ListChangedType.ItemAdded:
				case ListChangedType.ItemDeleted:
				case ListChangedType.ItemMoved:
					try
					{
						this.BeginInit();
						this.ReloadDataSource();
					}
					finally
					{
						this.EndInit();
					}
					return;

				case ListChangedType.ItemChanged:
					this.SetChangeLocal(null);
					return;

				case ListChangedType.PropertyDescriptorAdded:
				case ListChangedType.PropertyDescriptorDeleted:
				case ListChangedType.PropertyDescriptorChanged:
					this.BindTo(m_dataSource);
					return;
			}
		}


		/// <summary>
		/// Not counted: one EndInit ends the init phase however many BeginInit calls came before.
		/// </summary>
		public void BeginInit()
		{
			m_bIsInit = true;
		}

		public void EndInit()
		{
			// Indices past the end after bulk changes are reset to -1 before the single relayout,
			// and both bars are flagged for new ranges.
			m_bIsInit = false;

			if (m_activeColumnIndex >= m_colColumns.Count)
				m_activeColumnIndex = -1;

			if (m_activeRowIndex >= m_colRows.Count)
				m_activeRowIndex = -1;

			UpdateLayout();
			m_bHScrollBarNeedsUpdating = m_bVScrollBarNeedsUpdating = true;
		}

		/// <summary>
		/// Each BindingContext has its own CurrencyManager, so a stored source is rebound when the
		/// context changes.
		/// </summary>
		protected override void OnBindingContextChanged(EventArgs e)
		{
			if (m_dataSource != null)
			{
				BindTo(m_dataSource);
			}
			base.OnBindingContextChanged(e);
		}

		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			if (m_dbConnector != null)
			{
				// A component with a Site is treated as being in the designer.
				m_dbConnector.IsDesignTime = Site != null;
			}
		}

		/// <summary>Event handler for horizontal and vertical scroll bars.</summary>
		private void ScrollHandler(object sender, EventArgs e)
		{
			// Both bars share this handler; the sender tells which scroll sum to update, and
			// Scroll is raised for either.
			if (sender == m_vScrollBar)
				OnScrollVertical();
			else if (sender == m_hScrollBar)
				OnScrollHorizontal();

			OnScroll(e);
		}

		private void OnStyleChanged(object sender, EventArgs e)
		{
			UpdateLayout();
		}


		public void LoadXml(string location)
		{
			XmlTextReader r = null;
			try
			{
				r = new XmlTextReader(location);
				// A null XmlResolver stops the reader from fetching external resources, and
				// skipping whitespace means only element and text nodes reach the Read methods.
				r.XmlResolver = null;
				r.WhitespaceHandling = WhitespaceHandling.None;
				LoadXml(r);
			}
			finally
			{
				if (r != null) r.Close();
				r = null;
			}
		}

		public void LoadXml(string location, DesignTimeCallback dtc)
		{
			XmlTextReader r = null;
			// The callback stays in effect only during this load and is cleared in finally, even
			// on failure.
			_designTimeCallback = dtc;
			try
			{
				r = new XmlTextReader(location);
				r.XmlResolver = null;
				r.WhitespaceHandling = WhitespaceHandling.None;
				LoadXml(r);
			}
			finally
			{
				if (r != null) r.Close();
				r = null;
				_designTimeCallback = null;
			}
		}

		public delegate void DesignTimeCallback(object o, object o2);

		DesignTimeCallback _designTimeCallback = null;

		public void LoadXml(XmlReader reader)
		{
			try
			{
				BeginInit();
				// Conversion.DesignTimeCallback is set through the type, so it applies to every
				// Conversion object, not just this one. Only top-level ImageList and SmartGrid
				// elements are handled; other nodes are skipped.
				m_conversion = new Conversion(Site);
				Conversion.DesignTimeCallback = _designTimeCallback;
				while (reader.Read())
				{
					switch (reader.Name)
					{
						case "ImageList":
							ReadImageList(reader);
							break;

						case "SmartGrid":
							ReadSmartGrid(reader);
							break;
					}
				}
				m_conversion = null;
			}
			finally
			{
				EndInit();
			}
		}

		/// <summary>
		/// Finds the target list by name through Conversion and returns if it does not exist.
		/// ImageSize falls back to 16x16 when the size string cannot be parsed. Existing images are
		/// removed before new ones are added. Each Data element is decoded from base64 into a
		/// Bitmap; an image that fails to decode is skipped, and any other error ends the read
		/// quietly.
		/// </summary>
		private void ReadImageList(XmlReader reader)
		{
			try
			{
				string strName = reader["Name"];
				string strSize = reader["ImageSize"];
				ImageList list = m_conversion.GetImageList(strName);
				if (list == null) return;
				Size size;
				try
				{
					size = Conversion.SizeFromString(strSize);
					list.ImageSize = size;
				}
				catch
				{
					list.ImageSize = new Size(16, 16);
				}

				if (list.Images.Count > 0)
				{
					PropertyDescriptor pd = TypeDescriptor.GetProperties(list)["Images"];
					if (pd != null)
					{
						IList ilist = (IList)pd.GetValue(list);
						ilist.Clear();
					}
				}

				if (reader.IsEmptyElement) return;
				// ReadBase64 decodes in chunks of up to 1000 bytes and returns 0 at the end of the
				// element content.
				byte[] buffer = new byte[1000];
				while (reader.Read())
				{
					if (reader.Name == "Data")
					{
						try
						{
							MemoryStream ms;
							int nbase64read;
							if (reader is XmlTextReader)
							{
								ms = new MemoryStream();
								while ((nbase64read = ((XmlTextReader)reader).ReadBase64(buffer, 0, buffer.Length)) > 0)
								{
									ms.Write(buffer, 0, nbase64read);
								}

								ms.Position = 0;
							}
							else
							{
								ms = new MemoryStream(System.Convert.FromBase64String(
									reader.ReadString()));
							}

							Bitmap b = new Bitmap(ms);
							if (_designTimeCallback != null)
								_designTimeCallback(b, list);
							else
								list.Images.Add(b);
						}
						catch
						{
						}
						finally
						{
							// Moving past the Data end tag in finally keeps the reader aligned
							// whether or not the image decoded.
							reader.ReadEndElement();
						}
					}
					if (reader.NodeType == XmlNodeType.EndElement &&
						reader.Name == "ImageList")
					{
						break;
					}
				}

			}
			catch
			{
			}
		}

		/// <summary>
		/// Styles and columns are cleared first, so a file fully replaces them. Each child node is
		/// handled separately, and an error in one Property is swallowed so the rest still load.
		/// </summary>
		private void ReadSmartGrid(XmlReader reader)
		{
			Styles.Clear();
			Columns.Clear();
			if (reader.IsEmptyElement) return;
			while (reader.Read())
			{
				try
				{
					switch (reader.Name)
					{
						case "Style":
							Style style = ReadStyle(reader);
							if (style != null) Styles.Add(style);
							break;

						// Matched by name alone, so this is the closing SmartGrid tag that ends
						// the section.
						case "SmartGrid":
							return; // we are done

						case "Column":
							Column column = ReadColumn(reader);
							if (column != null) Columns.Add(column);
							break;

						case "Property":
							m_conversion.SetProperty(this, reader["Name"], reader["Value"]);
							break;
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// An empty Style element yields null, so nothing is added. The callback sees the new style
		/// before its properties are set, and reading stops at the closing Style tag.
		/// </summary>
		private Style ReadStyle(XmlReader reader)
		{
			if (reader.IsEmptyElement) return null;

			string name = reader["Name"];
			Style style = new Style();
			if (_designTimeCallback != null) _designTimeCallback(style, null);
			style.Name = name;
			while (reader.Read())
			{
				try
				{
					switch (reader.Name)
					{
						case "Property":
							m_conversion.SetProperty(style, reader["Name"], reader["Value"]);
							break;

						case "Style":
							return style;
					}
				}
				catch
				{
				}
			}
			return style;
		}

		private Column ReadColumn(XmlReader reader)
		{
			// An empty Column element still adds a column with default settings, unlike an empty
			// Style.
			if (reader.IsEmptyElement) return new Column();

			Column column = new Column();
			if (_designTimeCallback != null) _designTimeCallback(column, null);
			while (reader.Read())
			{
				try
				{
					switch (reader.Name)
					{
						case "Property":
							m_conversion.SetProperty(column, reader["Name"], reader["Value"]);
							break;

						case "Column":
							return column;
					}
				}
				catch
				{
				}
			}
			return column;
		}

		/// <summary>
		/// Follows the binding's current item; the check avoids reactivating a row already active,
		/// since ActivateCell itself sets Position.
		/// </summary>
		private void OnListCurrentChanged(object sender, EventArgs e)
		{
			if (m_activeRowIndex != m_listManager.Position)
			{
				ActivateCell(m_listManager.Position, m_activeColumnIndex);
			}
		}

		/// <summary>
		/// Draws the image into a new 24-bit bitmap scaled by each factor, truncating: a 13x13
		/// image at 1.5 becomes 19x19. The Graphics object is disposed, and the caller owns the
		/// result.
		/// </summary>
		private Image ScaleImage(Image imgPhoto, float factorx, float factory)
		{
			int sourceWidth = imgPhoto.Width;
			int sourceHeight = imgPhoto.Height;

			int sourceX = 0;
			int sourceY = 0;
			int destX = 0, destY = 0;

			int destWidth = (int)(sourceWidth * factorx);
			int destHeight = (int)(sourceHeight * factory);

			Bitmap bmPhoto = new Bitmap(destWidth, destHeight,
				PixelFormat.Format24bppRgb);

			Graphics grPhoto = Graphics.FromImage(bmPhoto);

			grPhoto.DrawImage(imgPhoto,
				new Rectangle(destX, destY, destWidth, destHeight),
				new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight),
				GraphicsUnit.Pixel);

			grPhoto.Dispose();
			return bmPhoto;
		}

		/// <summary>
		/// Records the factor for the static defaults, then scales bar thickness, column widths,
		/// row heights and RowHeight, each only when its factor is not 1.
		/// </summary>
		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			ScaleFactor = factor;
			float fwidth = factor.Width;
			float fheight = factor.Height;
			if (fwidth != 1)
			{
				ScrollWidth = (int)(ScrollWidth * fwidth);
				Columns.Scale(fwidth);
			}
			if (fheight != 1)
			{
				ScrollHeight = (int)(ScrollHeight * fheight);
				Rows.Scale(fheight);
				RowHeight = (int)(RowHeight * fheight);
			}

			if (fwidth != 1.0f || fheight != 1.0f)
			{
				// The old images are disposed only after their replacements exist, so imgChecked
				// and imgUnchecked always refer to live images.
				Image imgOldChecked = imgChecked, imgOldUnchecked = imgUnchecked;
				imgChecked = ScaleImage(imgChecked, fwidth, fheight);
				imgUnchecked = ScaleImage(imgUnchecked, fwidth, fheight);
				imgOldChecked.Dispose();
				imgOldUnchecked.Dispose();
			}
			base.ScaleControl(factor, specified);
		}

		#region Private members and internal enums

		// Values of member variable: DrawState
		private enum DrawState { Empty = -1, Valid = 0, Scrolled = 1, Changed = 2 };

		/// <summary>
		/// Stored unscaled; read them through DefaultRowHeight and DefaultColumnWidth, which apply
		/// ScaleFactor.
		/// </summary>
		static int s_defaultRowHeight = 16;
		static int s_defaultColumnWidth = 75;

		/// <summary>
		/// The horizontal bar is in pixels, so an arrow click moves 16 pixels, while the vertical
		/// bar steps one row.
		/// </summary>
		static int s_nScrollHSmallChange = 16;				// Smallchange of the horizontal scroll bar, in pixels


		/// <summary>
		/// One brush and one pen are shared by all grids and only recolored on each request, so a
		/// caller must use the returned object before the next GetBrush or GetPen call changes its
		/// color.
		/// </summary>
		static SolidBrush s_Brush;

		static Pen s_Pen;

		internal static Brush GetBrush(Color c)
		{
			if (s_Brush == null) s_Brush = new SolidBrush(c);
			s_Brush.Color = c;
			return s_Brush;
		}

		internal static Pen GetPen(Color c)
		{
			if (s_Pen == null) s_Pen = new Pen(c);
			s_Pen.Color = c;
			return s_Pen;
		}


		#endregion

		#endregion

		/// <summary>
		/// LoadData sets this to -1, meaning new rows are appended at the end.
		/// </summary>
		private int m_iInsertIndex = -1;
		/// <summary>
		/// Reused for every click so that OnClick allocates nothing.
		/// </summary>
		private CellEventArgs CellArgs = new CellEventArgs();

		/// <summary>
		/// Holds the press point of a resize drag and the offset from it to the latest pointer
		/// position.
		/// </summary>
		internal class clsDragDrop
		{
			public int xs;
			public int ys;
			public int dx;
			public int dy;

			public clsDragDrop(int x, int y)
			{
				xs = x;
				ys = y;
			}

			/// <summary>
			/// The offset is start minus current, so it is positive when the pointer moved left or
			/// up.
			/// </summary>
			public void Update(int x, int y)
			{
				dx = xs - x;
				dy = ys - y;
			}
		}
	} // class
} // namespace
