using System;
using System.Collections;
using System.Windows.Forms;

namespace Renvaren.Controls.SmartGrid
{
	/// <summary>A column of the grid: its width, header text, the data member it shows and how it is edited.</summary>
	public class Column
	{
		int m_nWidth;
		string m_strHeaderText;
		string m_strDataMember;
		string m_strStyleName = null;
		CellEditType m_cellEdit = CellEditType.None;
		EditMode m_editMode = EditMode.None;
		Control m_customControl = null;
		internal ColumnCollection m_Columns = null;	// the collection this column belongs to

		public Column() : this(SmartGrid.DefaultColumnWidth, null, null)
		{
		}

		public Column(int width, string headerText, string dataMember)
		{
			m_nWidth = width;
			m_strHeaderText = headerText;
			m_strDataMember = dataMember;
		}

		/// <summary>Width in pixels; a column of width 0 is hidden.</summary>
		public int Width
		{
			get { return m_nWidth; }
			set
			{
				m_nWidth = value;
				if (m_Columns != null) m_Columns.UpdateColumnDistances();
			}
		}

		/// <summary>Text of the column header.</summary>
		public string HeaderText
		{
			get { return m_strHeaderText; }
			set { m_strHeaderText = value; }
		}

		/// <summary>Name of the value in the row's data (the name in the Mapping).</summary>
		public string DataMember
		{
			get { return m_strDataMember; }
			set { m_strDataMember = value; }
		}

		/// <summary>Name of the style in the grid's Styles used for the cells of this column.</summary>
		public string StyleName
		{
			get { return m_strStyleName; }
			set { m_strStyleName = value; }
		}

		public CellEditType CellEdit
		{
			get { return m_cellEdit; }
			set { m_cellEdit = value; }
		}

		public EditMode EditMode
		{
			get { return m_editMode; }
			set { m_editMode = value; }
		}

		/// <summary>Control (a child of the grid) shown over the cell being edited when CellEdit is Custom.</summary>
		public Control CellEditCustomControl
		{
			get { return m_customControl; }
			set { m_customControl = value; }
		}
	}

	/// <summary>Columns of the grid; index -1 is the header column (the row headers).</summary>
	public class ColumnCollection
	{
		SmartGrid m_grid;
		ArrayList m_list = new ArrayList();
		Column m_HeaderColumn;

		/// <summary>x where each column starts, the row-header width first when row headers are visible; the last is the whole width.</summary>
		internal int[] m_ColumnDistances;

		public ColumnCollection(SmartGrid grid)
		{
			m_grid = grid;
			m_HeaderColumn = new Column(SmartGrid.DefaultRowHeaderWidth, null, null);
			m_HeaderColumn.m_Columns = this;
			UpdateColumnDistances();
		}

		public int Count
		{
			get { return m_list.Count; }
		}

		public Column this[int index]
		{
			get { return index == -1 ? m_HeaderColumn : (Column)m_list[index]; }
		}

		public Column HeaderColumn
		{
			get { return m_HeaderColumn; }
		}

		public int Add(Column column)
		{
			int index = m_list.Add(column);
			column.m_Columns = this;
			UpdateColumnDistances();
			m_grid.OnColumnsChanged(index, ChangeType.Insert);
			return index;
		}

		public void Clear()
		{
			foreach (Column column in m_list) column.m_Columns = null;
			m_list.Clear();
			UpdateColumnDistances();
			m_grid.OnColumnsChanged(-1, ChangeType.Clear);
		}

		public void UpdateColumnDistances()
		{
			int[] distances = new int[m_list.Count + 1];
			distances[0] = m_grid.RowHeadersVisible ? m_HeaderColumn.Width : 0;
			for (int i = 0; i < m_list.Count; ++i)
			{
				distances[i + 1] = distances[i] + this[i].Width;
			}
			m_ColumnDistances = distances;
		}

		internal void Scale(float factor)
		{
			for (int i = -1; i < m_list.Count; ++i)
			{
				this[i].Width = (int)(this[i].Width * factor);
			}
		}
	}
}
