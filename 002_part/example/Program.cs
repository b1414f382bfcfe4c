// Example: a form with a SmartGrid showing a DataTable; select with the mouse or the arrow keys, click a Name or
// Quantity cell to edit it, click a Done cell to toggle it, scroll with the scroll bars.
using System;
using System.Data;
using System.Windows.Forms;
using Renvaren.Controls.SmartGrid;

namespace SmartGridExample
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			DataTable table = new DataTable("Parts");
			table.Columns.Add("Name", typeof(string));
			table.Columns.Add("Quantity", typeof(int));
			table.Columns.Add("Done", typeof(bool));
			for (int i = 1; i <= 40; ++i) table.Rows.Add("Part " + i, i * 10, i % 3 == 0);

			SmartGrid grid = new SmartGrid();
			grid.Dock = DockStyle.Fill;
			grid.KeyNavigation = true;
			grid.RowHeadersVisible = true;
			grid.AlternatingBackColor = System.Drawing.Color.LightCyan;
			grid.Columns.Add(new Column(140, "Name", "Name"));
			grid.Columns.Add(new Column(90, "Quantity", "Quantity"));
			grid.Columns.Add(new Column(60, "Done", "Done"));
			grid.Columns[0].CellEdit = CellEditType.TextBox;
			grid.Columns[1].CellEdit = CellEditType.TextBox;
			grid.Columns[2].CellEdit = CellEditType.CheckBox;
			grid.TextBoxEdit += delegate(object sender, TextBoxEditEventArgs e)
			{
				int quantity;
				if (e.Cell.ColumnIndex == 1 && !int.TryParse(e.NewText, out quantity)) e.Cancel = true;	// the cell keeps its number
			};
			grid.DataSource = table;

			Form form = new Form();
			form.Text = "SmartGrid example";
			form.ClientSize = new System.Drawing.Size(320, 240);
			form.Controls.Add(grid);
			Application.Run(form);
		}
	}
}
