using System;
using System.Collections;

namespace Renvaren.Controls.SmartGrid
{
	/// <summary>A row of the grid: its height and the data object its cells show through the mapping.</summary>
	public class Row
	{
		int m_nHeight;
		internal object m_data;
		internal Mapping m_mapping;

		public Row(int height, object data, Mapping mapping)
		{
			m_nHeight = height;
			m_data = data;
			m_mapping = mapping;
		}

		/// <summary>Height in pixels; a row of height 0 or less is hidden.</summary>
		public int Height
		{
			get { return m_nHeight; }
			set { m_nHeight = value; }
		}
	}

	/// <summary>Rows of the grid; index -1 is the header row (the column headers).</summary>
	public class RowCollection
	{
		SmartGrid m_grid;
		ArrayList m_list = new ArrayList();
		Row m_HeaderRow;

		public RowCollection(SmartGrid grid)
		{
			m_grid = grid;
			m_HeaderRow = new Row(SmartGrid.DefaultColumnHeaderHeight, null, null);
		}

		public int Count
		{
			get { return m_list.Count; }
		}

		public Row this[int index]
		{
			get { return index == -1 ? m_HeaderRow : (Row)m_list[index]; }
		}

		public Row HeaderRow
		{
			get { return m_HeaderRow; }
		}

		public int Add(Row row)
		{
			int index = m_list.Add(row);
			m_grid.OnRowsChanged(index, ChangeType.Insert);
			return index;
		}

		public void Clear()
		{
			m_list.Clear();
			m_grid.OnRowsChanged(-1, ChangeType.Clear);
		}

		/// <summary>Sets the height of every row that is not hidden.</summary>
		public void SetHeight(int height)
		{
			foreach (Row row in m_list)
			{
				if (row.Height > 0) row.Height = height;
			}
		}

		/// <summary>Count of rows that are not hidden.</summary>
		public int VisibleCount
		{
			get { return GetVisibleRowsUpFrom(-1); }
		}

		/// <summary>Count of visible rows before the row index.</summary>
		public int GetVisibleRowsUpTo(int index)
		{
			int count = 0;
			for (int i = 0; i < index && i < m_list.Count; ++i)
			{
				if (this[i].Height > 0) ++count;
			}
			return count;
		}

		/// <summary>Count of visible rows after the row index.</summary>
		public int GetVisibleRowsUpFrom(int index)
		{
			int count = 0;
			for (int i = index + 1; i < m_list.Count; ++i)
			{
				if (this[i].Height > 0) ++count;
			}
			return count;
		}

		/// <summary>Index of the next visible row after the row index, -1 when there is none.</summary>
		public int GetNextVisibleRowIndex(int index)
		{
			for (int i = index + 1; i < m_list.Count; ++i)
			{
				if (this[i].Height > 0) return i;
			}
			return -1;
		}

		/// <summary>Is the row among the first DockedRows visible rows?</summary>
		public bool IsDockedRow(int index)
		{
			return index >= 0 && index < m_list.Count && this[index].Height > 0 &&
				GetVisibleRowsUpTo(index) < m_grid.DockedRows;
		}

		internal void Scale(float factor)
		{
			for (int i = -1; i < m_list.Count; ++i)
			{
				this[i].Height = (int)(this[i].Height * factor);
			}
		}
	}
}
