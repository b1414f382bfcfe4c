using System;
using System.Collections;
using System.Drawing;

namespace Renvaren.Controls.SmartGrid
{
	/// <summary>A cell of the grid. RowIndex or ColumnIndex is -1 in the header row or header column.</summary>
	public class Cell
	{
		SmartGrid m_grid;
		int m_nRowIndex;
		int m_nColumnIndex;
		string m_strStyleName;
		internal Rectangle m_rcBounds = new Rectangle(-1, -1, 0, 0);	// client coordinates, when laid out

		internal Cell(SmartGrid grid, int rowIndex, int columnIndex)
		{
			m_grid = grid;
			m_nRowIndex = rowIndex;
			m_nColumnIndex = columnIndex;
			m_strStyleName = Column.StyleName;
		}

		internal static Cell Create(SmartGrid grid, int rowIndex, int columnIndex)
		{
			if (rowIndex >= 0 && columnIndex >= 0 && grid.Columns[columnIndex].CellEdit == CellEditType.CheckBox)
				return new CheckBoxCell(grid, rowIndex, columnIndex);
			return new Cell(grid, rowIndex, columnIndex);
		}

		public int RowIndex
		{
			get { return m_nRowIndex; }
		}

		public int ColumnIndex
		{
			get { return m_nColumnIndex; }
		}

		public Column Column
		{
			get { return m_grid.Columns[m_nColumnIndex]; }
		}

		/// <summary>Is the cell in the header row or the header column?</summary>
		public bool Header
		{
			get { return m_nRowIndex == -1 || m_nColumnIndex == -1; }
		}

		/// <summary>Name of the style in the grid's Styles the cell is drawn with; the column's at first.</summary>
		public string StyleName
		{
			get { return m_strStyleName; }
			set { m_strStyleName = value; }
		}

		/// <summary>The value of the row's data object for the column; the header text in the header row.</summary>
		public object Data
		{
			get
			{
				if (m_nRowIndex == -1) return Column.HeaderText;
				if (m_nColumnIndex == -1) return null;
				Row row = m_grid.Rows[m_nRowIndex];
				return row.m_mapping.GetValue(row.m_data, Column.DataMember);
			}
			set
			{
				Row row = m_grid.Rows[m_nRowIndex];
				row.m_mapping.SetValue(row.m_data, Column.DataMember, value);
				m_grid.SetChangeLocal(this);
			}
		}

		public int X
		{
			get { return m_rcBounds.X; }
		}

		public int Y
		{
			get { return m_rcBounds.Y; }
		}

		public int Width
		{
			get { return m_rcBounds.Width; }
		}

		public int Height
		{
			get { return m_rcBounds.Height; }
		}
	}

	/// <summary>A cell of a CheckBox column, drawn checked or unchecked.</summary>
	public class CheckBoxCell : Cell
	{
		internal CheckBoxCell(SmartGrid grid, int rowIndex, int columnIndex) : base(grid, rowIndex, columnIndex)
		{
		}

		/// <summary>Checked for a number other than 0 or for true.</summary>
		public bool Checked
		{
			get
			{
				string val = Convert.ToString(Data);
				int n;
				bool b;
				if (int.TryParse(val, out n)) return n != 0;
				return bool.TryParse(val, out b) && b;
			}
		}
	}

	/// <summary>
	/// The cells on screen: the header row, the docked rows, then the rows from the topmost one until the
	/// client area is full; each laid-out row holds the header column's cell and a cell for every column.
	/// </summary>
	public class CellCollection
	{
		SmartGrid m_grid;
		ArrayList m_rows = new ArrayList();		// Cell[] of each laid-out row, index = column index + 1
		int m_nFirstVisibleRowIndex = -1;		// first laid-out row below the docked rows
		int m_nLastVisibleRowIndex = -1;
		int m_nActiveRowIndex = -1;
		int m_nActiveColumnIndex = -1;

		bool m_bResizeColumn = false;			// a drag on a column header border
		bool m_bResizeRow = false;				// a drag on a row header border
		int m_nResizeIndex;
		int m_nResizeEdge;						// x or y of the border at the start of the drag

		const int ResizeMargin = 3;				// distance from a border that starts a resize

		public CellCollection(SmartGrid grid)
		{
			m_grid = grid;
		}

		/// <summary>Any data cell, also off screen; column -1 is the row header.</summary>
		public Cell this[int rowIndex, int columnIndex]
		{
			get
			{
				foreach (Cell[] cells in m_rows)
				{
					if (cells[0].RowIndex == rowIndex) return cells[columnIndex + 1];
				}
				return Cell.Create(m_grid, rowIndex, columnIndex);
			}
		}

		/// <summary>Count of laid-out rows (dimension 0), header row included.</summary>
		public int GetLength(int dimension)
		{
			return dimension == 0 ? m_rows.Count : m_grid.Columns.Count + 1;
		}

		/// <summary>The cell of laid-out row i in column j.</summary>
		public Cell GetCell(int i, int j)
		{
			return ((Cell[])m_rows[i])[j + 1];
		}

		public int FirstVisibleRowIndex
		{
			get { return m_nFirstVisibleRowIndex; }
		}

		public int LastVisibleRowIndex
		{
			get { return m_nLastVisibleRowIndex; }
		}

		/// <summary>Width of all columns.</summary>
		public int GridWidth
		{
			get { return m_grid.Columns.m_ColumnDistances[m_grid.Columns.Count]; }
		}

		/// <summary>Height of all visible rows and the header row.</summary>
		public int GridHeight
		{
			get
			{
				RowCollection rows = m_grid.Rows;
				int height = m_grid.ColumnHeadersVisible ? rows.HeaderRow.Height : 0;
				for (int i = 0; i < rows.Count; ++i)
				{
					if (rows[i].Height > 0) height += rows[i].Height;
				}
				return height;
			}
		}

		public bool DocumentFitsVertically
		{
			get { return GridHeight <= m_grid.ClientRectangle.Height; }
		}

		/// <summary>Lays out the cells; false when the rows ran out before the client area was full.</summary>
		public bool Create()
		{
			RowCollection rows = m_grid.Rows;
			int height = m_grid.ClientRectangle.Height;
			int y = 0;
			m_rows.Clear();
			m_nFirstVisibleRowIndex = m_nLastVisibleRowIndex = -1;

			if (m_grid.ColumnHeadersVisible) y = LayoutRow(-1, y);
			int i = 0;
			for (int docked = 0; i < rows.Count && docked < m_grid.DockedRows; ++i)
			{
				if (rows[i].Height <= 0) continue;
				y = LayoutRow(i, y);
				m_nLastVisibleRowIndex = i;
				++docked;
			}
			// from the topmost row; the grid counts it when scrolled, before that the rows follow the docked ones
			if (m_grid.TopmostRowIndex >= 0) i = m_grid.TopmostRowIndex;
			for (; i < rows.Count && y < height; ++i)
			{
				if (rows[i].Height <= 0) continue;
				y = LayoutRow(i, y);
				if (m_nFirstVisibleRowIndex == -1) m_nFirstVisibleRowIndex = i;
				m_nLastVisibleRowIndex = i;
			}
			return y >= height;
		}

		private int LayoutRow(int rowIndex, int y)
		{
			ColumnCollection columns = m_grid.Columns;
			int height = m_grid.Rows[rowIndex].Height;
			Cell[] cells = new Cell[columns.Count + 1];
			for (int j = -1; j < columns.Count; ++j)
			{
				Cell cell = Cell.Create(m_grid, rowIndex, j);
				cell.m_rcBounds = new Rectangle(GetColumnX(j), y, GetColumnWidth(j), height);
				if (!cell.Header) m_grid.OnCustomizeCell(new CustomizeCellEventArgs(cell));
				cells[j + 1] = cell;
			}
			m_rows.Add(cells);
			return y + height;
		}

		private int GetColumnX(int columnIndex)
		{
			if (columnIndex == -1) return 0;
			int x = m_grid.Columns.m_ColumnDistances[columnIndex];
			return columnIndex < m_grid.DockedColumns ? x : x - m_grid.ScrollHPos;
		}

		private int GetColumnWidth(int columnIndex)
		{
			if (columnIndex == -1 && !m_grid.RowHeadersVisible) return 0;
			return m_grid.Columns[columnIndex].Width;
		}

		/// <summary>Paints every laid-out cell (nScrolledRows rows already moved by fast scrolling are painted again).</summary>
		public void Draw(Graphics g, int nScrolledRows)
		{
			Rectangle rcClient = m_grid.ClientRectangle;
			int nDockedColumns = m_grid.DockedColumns;
			int xScrolled = m_grid.Columns.m_ColumnDistances[nDockedColumns];

			g.FillRectangle(SmartGrid.GetBrush(m_grid.GetColor(8)), rcClient);
			foreach (Cell[] cells in m_rows)
			{
				int rowIndex = cells[0].RowIndex;
				bool bAlternate = rowIndex >= 0 && m_grid.Rows.GetVisibleRowsUpTo(rowIndex) % 2 == 1;

				// scrolled columns, then the docked ones and the header column over them
				g.SetClip(new Rectangle(xScrolled, 0, rcClient.Width, rcClient.Height));
				for (int j = nDockedColumns; j < cells.Length - 1; ++j) DrawCell(g, cells[j + 1], bAlternate);
				g.ResetClip();
				for (int j = -1; j < nDockedColumns && j < cells.Length - 1; ++j) DrawCell(g, cells[j + 1], bAlternate);
			}
		}

		private void DrawCell(Graphics g, Cell cell, bool bAlternate)
		{
			Rectangle rc = new Rectangle(cell.X, cell.Y, cell.Width, cell.Height);
			if (rc.Width <= 0 || rc.Height <= 0) return;

			bool bSelected = !cell.Header && cell.RowIndex == m_nActiveRowIndex &&
				(cell.ColumnIndex == m_nActiveColumnIndex || m_grid.FullRowSelect);
			int nBackColor = cell.Header ? 3 : bSelected ? 2 : bAlternate ? 1 : 0;	// fore color is 4 further
			g.FillRectangle(SmartGrid.GetBrush(m_grid.GetColor(nBackColor)), rc);

			if (cell is CheckBoxCell)
			{
				Image img = ((CheckBoxCell)cell).Checked ? m_grid.imgChecked : m_grid.imgUnchecked;
				g.DrawImage(img, rc.X + (rc.Width - img.Width) / 2, rc.Y + (rc.Height - img.Height) / 2);
			}
			else
			{
				Font font = m_grid.GetStyle(cell.StyleName, cell).Font;
				g.DrawString(Convert.ToString(cell.Data), font, SmartGrid.GetBrush(m_grid.GetColor(nBackColor + 4)),
					new RectangleF(rc.X + 1, rc.Y + 1, rc.Width - 2, rc.Height - 2));
			}

			if (m_grid.GridLines)
			{
				Pen pen = SmartGrid.GetPen(m_grid.GetColor(9));
				g.DrawLine(pen, rc.Right - 1, rc.Top, rc.Right - 1, rc.Bottom - 1);
				g.DrawLine(pen, rc.Left, rc.Bottom - 1, rc.Right - 1, rc.Bottom - 1);
			}
		}

		/// <summary>The laid-out cell at the client point, null when there is none.</summary>
		public Cell GetCellAtPoint(int x, int y)
		{
			foreach (Cell[] cells in m_rows)
			{
				if (y < cells[0].Y || y >= cells[0].Y + cells[0].Height) continue;
				foreach (Cell cell in cells)
				{
					if (!IsCovered(cell, x) && x >= cell.X && x < cell.X + cell.Width) return cell;
				}
				return null;
			}
			return null;
		}

		/// <summary>Is the cell's column at x hidden behind the docked columns and the header column?</summary>
		private bool IsCovered(Cell cell, int x)
		{
			return cell.ColumnIndex >= m_grid.DockedColumns && x < m_grid.Columns.m_ColumnDistances[m_grid.DockedColumns];
		}

		/// <summary>Starts a resize when the point is on the border of a column header or a row header.</summary>
		public bool BeginResize(int x, int y)
		{
			m_bResizeColumn = m_bResizeRow = false;
			foreach (Cell[] cells in m_rows)
			{
				foreach (Cell cell in cells)
				{
					if (cell.RowIndex == -1 && y < cell.Height && cell.Width > 0 && Math.Abs(cell.X + cell.Width - x) < ResizeMargin &&
						!IsCovered(cell, x))
					{
						m_bResizeColumn = true;
						m_nResizeIndex = cell.ColumnIndex;
						m_nResizeEdge = cell.X + cell.Width;
						return true;
					}
					if (cell.ColumnIndex == -1 && cell.RowIndex >= 0 && x < cell.Width && Math.Abs(cell.Y + cell.Height - y) < ResizeMargin)
					{
						m_bResizeRow = true;
						m_nResizeIndex = cell.RowIndex;
						m_nResizeEdge = cell.Y + cell.Height;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>Ends a resize moved by dx, dy (start - end); true when a width or height changed.</summary>
		public bool FinishResize(int dx, int dy)
		{
			bool bChanged = false;
			if (m_bResizeColumn && dx != 0)
			{
				Column column = m_grid.Columns[m_nResizeIndex];
				column.Width = Math.Max(0, column.Width - dx);
				m_grid.OnColumnResize(new ColumnResizeEventArgs(m_nResizeIndex, column.Width));
				bChanged = true;
			}
			if (m_bResizeRow && dy != 0)
			{
				Row row = m_grid.Rows[m_nResizeIndex];
				row.Height = Math.Max(0, row.Height - dy);
				m_grid.OnRowResize(new RowResizeEventArgs(m_nResizeIndex, row.Height));
				bChanged = true;
			}
			m_bResizeColumn = m_bResizeRow = false;
			return bChanged;
		}

		/// <summary>Draws the guide line where the dragged border would go.</summary>
		public void DrawDragDrop(Graphics g, int dx, int dy)
		{
			Rectangle rcClient = m_grid.ClientRectangle;
			Pen pen = SmartGrid.GetPen(m_grid.GetColor(9));
			if (m_bResizeColumn) g.DrawLine(pen, m_nResizeEdge - dx, 0, m_nResizeEdge - dx, rcClient.Height);
			if (m_bResizeRow) g.DrawLine(pen, 0, m_nResizeEdge - dy, rcClient.Width, m_nResizeEdge - dy);
		}

		public void ChangeActiveCell(int oldRowIndex, int oldColumnIndex, int newRowIndex, int newColumnIndex)
		{
			m_nActiveRowIndex = newRowIndex;
			m_nActiveColumnIndex = newColumnIndex;
			m_grid.SetChangeLocal(this[newRowIndex, newColumnIndex]);
		}
	}
}
