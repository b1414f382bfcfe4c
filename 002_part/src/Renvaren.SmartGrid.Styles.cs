using System;
using System.Collections;
using System.Drawing;

namespace Renvaren.Controls.SmartGrid
{
	/// <summary>A named style: the font cells are drawn with.</summary>
	public class Style
	{
		string m_strName = null;
		Font m_font = SmartGrid.DefaultFont;

		public event EventHandler Changed;

		public string Name
		{
			get { return m_strName; }
			set { m_strName = value; }
		}

		public Font Font
		{
			get { return m_font; }
			// Only a font change raises Changed. Renaming a stored style leaves it under its old
			// key.
			set
			{
				m_font = value;
				if (Changed != null) Changed(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>The grid's styles by name; a change of one updates the grid.</summary>
	public class StyleCollection
	{
		SmartGrid m_grid;
		Hashtable m_styles = new Hashtable();

		public StyleCollection(SmartGrid grid)
		{
			m_grid = grid;
		}

		/// <summary>The style of that name, null when there is none.</summary>
		public Style this[string name]
		{
			get { return (Style)m_styles[name]; }
		}

		public void Add(Style style)
		{
			// Name must not be null, since Hashtable rejects a null key. A style under the same
			// name is replaced, and its handler is removed so its later changes no longer relayout
			// the grid.
			Style old = (Style)m_styles[style.Name];
			// A new delegate to the same target and method compares equal, so this removes the one
			// added in Add.
			if (old != null) old.Changed -= new EventHandler(OnStyleChanged);
			m_styles[style.Name] = style;
			style.Changed += new EventHandler(OnStyleChanged);
			m_grid.UpdateLayout();
		}

		public void Clear()
		{
			foreach (Style style in m_styles.Values) style.Changed -= new EventHandler(OnStyleChanged);
			m_styles.Clear();
			m_grid.UpdateLayout();
		}

		private void OnStyleChanged(object sender, EventArgs e)
		{
			m_grid.UpdateLayout();
		}
	}
}
