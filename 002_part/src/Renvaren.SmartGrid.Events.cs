using System;
using System.Windows.Forms;

namespace Renvaren.Controls.SmartGrid
{
	/// <summary>How the cells of a column are edited.</summary>
	public enum CellEditType { None, TextBox, CheckBox, Custom }

	/// <summary>When keyboard navigation begins editing: never, on arriving at the cell, or on Enter.</summary>
	public enum EditMode { None, Auto, OnEnter }

	/// <summary>Change of the columns or rows; all but Insert and Clear are removals.</summary>
	public enum ChangeType { Insert, Remove, Clear }

	public delegate void ColumnResizeHandler(object sender, ColumnResizeEventArgs e);
	public delegate void RowResizeHandler(object sender, RowResizeEventArgs e);
	public delegate void CustomizeCellHandler(object sender, CustomizeCellEventArgs e);
	public delegate void CellClickHandler(object sender, CellEventArgs e);
	public delegate void TextBoxEditHandler(object sender, TextBoxEditEventArgs e);
	public delegate void CheckBoxEditHandler(object sender, CheckBoxEditEventArgs e);
	public delegate void CustomEditHandler(object sender, CustomEditEventArgs e);
	public delegate void SelectionChangingHandler(object sender, SelectionChangingEventArgs e);

	/// <summary>Arguments of the events about one cell.</summary>
	public class CellEventArgs : EventArgs
	{
		internal Cell m_Cell;

		public CellEventArgs()
		{
		}

		public CellEventArgs(Cell cell)
		{
			m_Cell = cell;
		}

		/// <summary>The cell of the event.</summary>
		public Cell Cell
		{
			get { return m_Cell; }
		}
	}

	/// <summary>The cell being laid out; the handler may change it.</summary>
	public class CustomizeCellEventArgs : CellEventArgs
	{
		public CustomizeCellEventArgs(Cell cell) : base(cell)
		{
		}
	}

	/// <summary>End of a text box edit: NewText is written to the cell unless cancelled.</summary>
	public class TextBoxEditEventArgs : CellEventArgs
	{
		string m_strOldText;
		string m_strNewText;
		bool m_bCancel = false;

		public TextBoxEditEventArgs(string oldText, string newText, Cell cell) : base(cell)
		{
			m_strOldText = oldText;
			m_strNewText = newText;
		}

		public string OldText
		{
			get { return m_strOldText; }
		}

		public string NewText
		{
			get { return m_strNewText; }
			set { m_strNewText = value; }
		}

		public bool Cancel
		{
			get { return m_bCancel; }
			set { m_bCancel = value; }
		}
	}

	/// <summary>A check box cell is toggled from OldState unless cancelled.</summary>
	public class CheckBoxEditEventArgs : EventArgs
	{
		bool m_bOldState;
		bool m_bCancel = false;

		public CheckBoxEditEventArgs(bool oldState)
		{
			m_bOldState = oldState;
		}

		public bool OldState
		{
			get { return m_bOldState; }
		}

		public bool Cancel
		{
			get { return m_bCancel; }
			set { m_bCancel = value; }
		}
	}

	/// <summary>The custom control of a cell is shown (BeforeCustomEdit) or hidden (AfterCustomEdit) unless cancelled.</summary>
	public class CustomEditEventArgs : CellEventArgs
	{
		Control m_control;
		bool m_bCancel = false;

		public CustomEditEventArgs(Cell cell, Control control) : base(cell)
		{
			m_control = control;
		}

		public Control Control
		{
			get { return m_control; }
		}

		public bool Cancel
		{
			get { return m_bCancel; }
			set { m_bCancel = value; }
		}
	}

	/// <summary>The active cell changes from the old to the new one unless cancelled.</summary>
	public class SelectionChangingEventArgs : EventArgs
	{
		int m_nOldRowIndex;
		int m_nOldColumnIndex;
		int m_nNewRowIndex;
		int m_nNewColumnIndex;
		bool m_bCancel = false;

		public SelectionChangingEventArgs(int oldRowIndex, int oldColumnIndex, int newRowIndex, int newColumnIndex)
		{
			m_nOldRowIndex = oldRowIndex;
			m_nOldColumnIndex = oldColumnIndex;
			m_nNewRowIndex = newRowIndex;
			m_nNewColumnIndex = newColumnIndex;
		}

		public int OldRowIndex
		{
			get { return m_nOldRowIndex; }
		}

		public int OldColumnIndex
		{
			get { return m_nOldColumnIndex; }
		}

		public int NewRowIndex
		{
			get { return m_nNewRowIndex; }
		}

		public int NewColumnIndex
		{
			get { return m_nNewColumnIndex; }
		}

		public bool Cancel
		{
			get { return m_bCancel; }
			set { m_bCancel = value; }
		}
	}

	/// <summary>A column was resized by dragging its header border.</summary>
	public class ColumnResizeEventArgs : EventArgs
	{
		int m_nColumnIndex;
		int m_nWidth;

		public ColumnResizeEventArgs(int columnIndex, int width)
		{
			m_nColumnIndex = columnIndex;
			m_nWidth = width;
		}

		public int ColumnIndex
		{
			get { return m_nColumnIndex; }
		}

		public int Width
		{
			get { return m_nWidth; }
		}
	}

	/// <summary>A row was resized by dragging its header border.</summary>
	public class RowResizeEventArgs : EventArgs
	{
		int m_nRowIndex;
		int m_nHeight;

		public RowResizeEventArgs(int rowIndex, int height)
		{
			m_nRowIndex = rowIndex;
			m_nHeight = height;
		}

		public int RowIndex
		{
			get { return m_nRowIndex; }
		}

		public int Height
		{
			get { return m_nHeight; }
		}
	}
}
