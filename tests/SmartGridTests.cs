/*
 * Exercises the SmartGrid control on a real form on the shared window thread: WithGrid builds a
 * form filled by a TestGrid, runs the test body and disposes the form. TestGrid subclasses the
 * grid to call its protected mouse, key, click and paint handlers directly, and reads the grid's
 * private back buffer through reflection to check pixel colours. Pump lets queued messages run and
 * then paints, so data and layout changes are in place before assertions. Data comes from a
 * DataTable, a BindingList, a SQLite command or an XML layout file.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Renvaren.Controls.SmartGrid;
using Xunit;

namespace Tests
{
	public class SmartGridTests : InTempDirectory
	{
		/// <summary>The grid as the window system drives it: mouse and keys reach its protected handlers.</summary>
		class TestGrid : SmartGrid
		{
			/// <summary>
			/// MouseDownAt followed by DragTo makes a press, move and release gesture, which the
			/// resize test uses on header borders.
			/// </summary>
			public void MouseDownAt(int x, int y)
			{
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
			}

			public void DragTo(int x, int y)
			{
				OnMouseMove(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
				OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
			}

			public void ClickCell(int row, int column)
			{
				// The press and release land 3 pixels inside the cell's top-left corner, inside
				// the cell rather than on a grid line.
				Cell cell = Cells[row, column];
				MouseDownAt(cell.X + 3, cell.Y + 3);
				OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, cell.X + 3, cell.Y + 3, 0));
			}

			/// <summary>A click where the mouse pointer is.</summary>
			public void ClickAtPointer(int x, int y)
			{
				// OnClick carries no position, so the real pointer is moved over the point first;
				// the HeaderClick check in the selection test depends on this.
				Cursor.Position = PointToScreen(new Point(x, y));
				OnClick(EventArgs.Empty);
			}

			/// <summary>A key pressed in the form: pre-processing may take it as a dialog key first.</summary>
			public void Key(Keys key)
			{
				// When PreProcessMessage reports the key as handled, OnKeyDown is skipped, so no
				// key is handled twice.
				Message message = Message.Create(Handle, 0x100, (IntPtr)(int)key, IntPtr.Zero); // WM_KEYDOWN
				if (!PreProcessMessage(ref message)) OnKeyDown(new KeyEventArgs(key));
			}

			/// <summary>Paints the grid as its window would.</summary>
			public void PaintNow()
			{
				// The bitmap only supplies a Graphics and is thrown away; PixelAt reads the grid's
				// own m_bmpBuffer instead.
				using (Bitmap screen = new Bitmap(Width, Height))
				using (Graphics g = Graphics.FromImage(screen))
				{
					OnPaint(new PaintEventArgs(g, ClientRectangle));
				}
			}

			public Color PixelAt(int x, int y)
			{
				// The field is read through reflection, so renaming m_bmpBuffer makes this throw.
				return ((Bitmap)Field(typeof(SmartGrid), this, "m_bmpBuffer")).GetPixel(x, y);
			}
		}

		/// <summary>
		/// Ages 30, 41, 52, 23 and 64 put rows 2 and 4 over 50, and Done is true only at rows 1 and
		/// 4; several tests rely on these values.
		/// </summary>
		static DataTable People()
		{
			DataTable table = new DataTable();
			table.Columns.Add("Name", typeof(string));
			table.Columns.Add("Age", typeof(int));
			table.Columns.Add("Done", typeof(bool));
			table.Rows.Add("Ann", 30, false);
			table.Rows.Add("Bob", 41, true);
			table.Rows.Add("Cid", 52, false);
			table.Rows.Add("Dee", 23, false);
			table.Rows.Add("Eve", 64, true);
			return table;
		}

		public class Person
		{
			public string Name { get; set; }
			public int Age { get; set; }
		}

		static void AddPeopleColumns(SmartGrid grid)
		{
			// Column widths are 80, 60 and 40, with data members matching the DataTable's column
			// names.
			grid.Columns.Add(new Column(80, "Name", "Name"));
			grid.Columns.Add(new Column(60, "Age", "Age"));
			grid.Columns.Add(new Column(40, "Done", "Done"));
		}

		/// <summary>Shows a grid on a form on the window thread, runs the test on it, then closes the form.</summary>
		static void WithGrid(Action<TestGrid> test, int width = 300, int height = 200)
		{
			// Everything runs through Ui.Run, which waits up to 60 seconds; the finally disposes
			// the form even when an assertion throws, so no window stays open for the next test.
			Ui.Run(delegate()
			{
				Form form = new Form();
				form.ClientSize = new Size(width, height);
				TestGrid grid = new TestGrid();
				grid.Dock = DockStyle.Fill;
				// Without a border, cell coordinates start at the client edge, so the first
				// column's X is 0.
				grid.Border = false;
				form.Controls.Add(grid);
				form.Show();
				try
				{
					test(grid);
				}
				finally
				{
					form.Dispose();
				}
			});
		}

		/// <summary>Lets the grid handle its messages and paint what changed.</summary>
		static void Pump(TestGrid grid)
		{
			// DoEvents runs pending messages, such as those from data source changes, before the
			// paint.
			Application.DoEvents();
			grid.PaintNow();
		}

		static void AssertColor(Color expected, Color actual)
		{
			// ARGB values are compared because Color equality also compares the colour's name, so
			// a named colour and a pixel read back would differ.
			Assert.Equal(expected.ToArgb(), actual.ToArgb());
		}

		[Fact]
		public void ShowsBoundDataTableWithColoursAndItsChanges()
		{
			WithGrid(grid =>
			{
				DataTable table = People();
				AddPeopleColumns(grid);
				grid.BackColor = Color.White;
				grid.AlternatingBackColor = Color.Yellow;
				grid.SelectionBackColor = Color.Blue;
				grid.HeaderBackColor = Color.Green;
				grid.GridLineColor = Color.Red;
				grid.DataSource = table;
				// Activating row 0, column 1 selects that cell, which is where the blue pixel is
				// checked.
				grid.ActivateCell(0, 1);
				Pump(grid);

				Assert.Equal(5, grid.Rows.Count);
				Assert.Equal("Bob", grid.Cells[1, 0].Data);
				Assert.Equal("Name", grid.Cells[-1, 0].Data);
				Cell ann = grid.Cells[0, 0];
				// The first data row starts right below the header.
				Assert.Equal(SmartGrid.DefaultColumnHeaderHeight, ann.Y);
				// The x offset 70 stays inside the 80-pixel Name column, away from its grid line;
				// y = 5 is in the header.
				AssertColor(Color.Green, grid.PixelAt(ann.X + 70, 5));
				AssertColor(Color.White, grid.PixelAt(ann.X + 70, ann.Y + 5));
				AssertColor(Color.Yellow, grid.PixelAt(ann.X + 70, grid.Cells[1, 0].Y + 5));
				AssertColor(Color.Blue, grid.PixelAt(grid.Cells[0, 1].X + 50, ann.Y + 5));
				// The last pixel column of a cell is its grid line.
				AssertColor(Color.Red, grid.PixelAt(ann.X + ann.Width - 1, ann.Y + 5));

				// Changes made on the bound table after binding show up after a Pump.
				table.Rows[2]["Name"] = "Zed";
				table.Rows.Add("Fay", 19, false);
				Pump(grid);
				Assert.Equal("Zed", grid.Cells[2, 0].Data);
				Assert.Equal(6, grid.Rows.Count);
				Assert.Equal("Fay", grid.Cells[5, 0].Data);

				// Column 2 is active, and cutting the columns down to one leaves it out of range,
				// so the grid resets it to -1.
				grid.ActivateCell(0, 2);
				grid.Columns.Clear();
				grid.Columns.Add(new Column(80, "Name", "Name"));	// fewer columns given again
				Pump(grid);
				Assert.Equal(-1, grid.ActiveColumnIndex);
			});
		}

		[Fact]
		public void AutoColumnsFromBoundListAndItsAddedItems()
		{
			WithGrid(grid =>
			{
				BindingList<Person> people = new BindingList<Person>();
				people.Add(new Person { Name = "Ann", Age = 30 });
				// AutoColumns is static, so it is reset in a finally to keep other tests from
				// building their columns automatically.
				SmartGrid.AutoColumns = true;
				try
				{
					grid.DataSource = people;
				}
				finally
				{
					SmartGrid.AutoColumns = false;
				}
				Assert.Equal(2, grid.Columns.Count);
				Assert.Equal("Name", grid.Columns[0].HeaderText);
				// Column header texts and data members come from Person's property names, in
				// declaration order.
				Assert.Equal("Age", grid.Columns[1].DataMember);

				people.Add(new Person { Name = "Bob", Age = 41 });
				Pump(grid);
				Assert.Equal(2, grid.Rows.Count);
				Assert.Equal(41, grid.Cells[1, 1].Data);
			});
		}

		[Fact]
		public void LoadDataFromCommandWithDelayLoadOnScrollingAndReload()
		{
			using (SqliteConnection connection = new SqliteConnection("Data Source=:memory:"))
			{
				connection.Open();
				using (IDbCommand create = connection.CreateCommand())
				{
					create.CommandText = "CREATE TABLE parts (name TEXT, qty INTEGER);";
					// 200 rows with qty 0 to 199 are inserted by one multi-statement command.
					for (int i = 0; i < 200; ++i) create.CommandText += "INSERT INTO parts VALUES ('part" + i + "', " + i + ");";
					create.ExecuteNonQuery();
				}
				IDbCommand select = connection.CreateCommand();
				select.CommandText = "SELECT name, qty FROM parts ORDER BY qty";

				WithGrid(grid =>
				{
					grid.DbConnector.Command = select;
					// With DelayLoad, LoadData(true) reads only part of the result and keeps the
					// connector open, loading more rows as the view scrolls down.
					grid.DelayLoad = true;
					grid.LoadData(true);
					Assert.Equal(2, grid.Columns.Count);
					Assert.Equal("qty", grid.Columns[1].HeaderText);
					Assert.True(grid.DbConnector.IsOpen);
					Pump(grid);
					int loaded = grid.Rows.Count;
					Assert.InRange(loaded, 1, 199);

					// Scrolls to the last loaded row up to five times, stopping early once the
					// connector closes after reading every row.
					for (int i = 0; i < 5 && grid.DbConnector.IsOpen; ++i)
					{
						grid.ScrollVPos = grid.Rows.VisibleCount - 1;
						Pump(grid);
					}
					Assert.True(grid.Rows.Count > loaded, "scrolling loaded no rows");
					// Rows are ordered by qty, so each row's qty equals its index; SQLite returns
					// INTEGER as long, hence the cast.
					Assert.Equal((long)grid.Rows.Count - 1, grid.Cells[grid.Rows.Count - 1, 1].Data);	// in order

					// Turning DelayLoad off reads the remaining rows at once and closes the
					// connector.
					grid.DelayLoad = false;
					Assert.Equal(200, grid.Rows.Count);
					Assert.False(grid.DbConnector.IsOpen);
					grid.Reload();
					Assert.Equal(200, grid.Rows.Count);
					Assert.Equal(2, grid.Columns.Count);

					// Row 150 is selected, but the new query returns only 10 rows, so the reload
					// clears the selection.
					grid.ActivateCell(150, 1);
					select.CommandText = "SELECT name, qty FROM parts WHERE qty < 10";
					grid.Reload();
					Assert.Equal(10, grid.Rows.Count);
					Assert.Equal(-1, grid.ActiveRowIndex);	// the selection went with the cleared rows
				});
			}
		}

		[Fact]
		public void LoadXmlReadsStylesColumnsPropertiesAndImageList()
		{
			string image;
			using (Bitmap bitmap = new Bitmap(16, 16))
			using (MemoryStream png = new MemoryStream())
			{
				// A 16 × 16 PNG, base64 encoded, becomes the ImageList's data.
				bitmap.Save(png, ImageFormat.Png);
				image = Convert.ToBase64String(png.ToArray());
			}
			// the image list last: Mono's XmlTextReader.ReadBase64 stops past the Data element's end
			File.WriteAllText("layout.xml",
				"<Layout><SmartGrid><Style Name=\"big\"><Property Name=\"Font\" Value=\"Tahoma, 12pt, style=Bold\"/></Style>" +
				"<Column><Property Name=\"HeaderText\" Value=\"Part\"/><Property Name=\"DataMember\" Value=\"Name\"/>" +
				"<Property Name=\"Width\" Value=\"120\"/><Property Name=\"StyleName\" Value=\"big\"/><Property Name=\"CellEdit\" Value=\"TextBox\"/></Column>" +
				"<Property Name=\"RowHeadersVisible\" Value=\"True\"/><Property Name=\"GridLineColor\" Value=\"Red\"/></SmartGrid>" +
				"<ImageList Name=\"icons\" ImageSize=\"16, 16\"><Data>" + image + "</Data></ImageList></Layout>");

			WithGrid(grid =>
			{
				// The container names the components, and LoadXml fills the ImageList named
				// "icons" through the grid's container; the grid is removed before the container
				// is disposed so that it is not disposed along with it.
				using (Container container = new Container())
				{
					ImageList icons = new ImageList();
					container.Add(icons, "icons");
					container.Add(grid, "grid");
					grid.LoadXml("layout.xml");
					Assert.Single(icons.Images);
					container.Remove(grid);
				}
				// The style's font comes from the XML string "Tahoma, 12pt, style=Bold".
				Assert.True(grid.Styles["big"].Font.Bold);
				Assert.Equal(12, grid.Styles["big"].Font.Size);
				Assert.Equal(1, grid.Columns.Count);
				Assert.Equal("Part", grid.Columns[0].HeaderText);
				Assert.Equal(120, grid.Columns[0].Width);
				Assert.Equal(CellEditType.TextBox, grid.Columns[0].CellEdit);
				Assert.True(grid.RowHeadersVisible);
				AssertColor(Color.Red, grid.GridLineColor);

				grid.DataSource = People();
				Pump(grid);
				Assert.Equal("Ann", grid.Cells[0, 0].Data);
				// The column's StyleName is passed on to its cells.
				Assert.Equal("big", grid.Cells[0, 0].StyleName);
			});
		}

		[Fact]
		public void SelectsByClickAndArrowKeysUnlessSelectionChangingCancels()
		{
			WithGrid(grid =>
			{
				AddPeopleColumns(grid);
				grid.DataSource = People();
				// KeyNavigation lets the arrow keys move the active cell.
				grid.KeyNavigation = true;
				Pump(grid);
				int changed = 0;
				Cell clicked = null, header = null;
				grid.SelectionChanged += (s, e) => ++changed;
				grid.CellClick += (s, e) => clicked = e.Cell;
				grid.HeaderClick += (s, e) => header = e.Cell;

				// The click selects (2, 1) and raises SelectionChanged once.
				grid.ClickCell(2, 1);
				Assert.Equal(2, grid.ActiveRowIndex);
				Assert.Equal(1, grid.ActiveColumnIndex);
				Assert.Equal(1, changed);
				// Down then Left moves from (2, 1) to (3, 1) and then to (3, 0).
				grid.Key(Keys.Down);
				grid.Key(Keys.Left);
				Assert.Equal(3, grid.ActiveRowIndex);
				Assert.Equal(0, grid.ActiveColumnIndex);

				// The handler cancels any move to row 4, so Down from row 3 stays put; Enter then
				// raises CellClick for the active cell.
				grid.SelectionChanging += (s, e) => e.Cancel = e.NewRowIndex == 4;
				grid.Key(Keys.Down);
				Assert.Equal(3, grid.ActiveRowIndex);
				grid.Key(Keys.Enter);
				Assert.Equal(3, clicked.RowIndex);

				Cell age = grid.Cells[-1, 1];
				// The Age header is row -1, and the pointer click over it raises HeaderClick for
				// column 1.
				grid.ClickAtPointer(age.X + 5, age.Y + 5);
				Assert.Equal(1, header.ColumnIndex);
			});
		}

		[Fact]
		public void TextBoxEditWritesTheNewTextUnlessCancelled()
		{
			WithGrid(grid =>
			{
				DataTable table = People();
				AddPeopleColumns(grid);
				grid.Columns[0].CellEdit = CellEditType.TextBox;
				grid.Columns[1].CellEdit = CellEditType.TextBox;
				grid.DataSource = table;
				Pump(grid);
				TextBoxEditEventArgs edit = null;
				grid.TextBoxEdit += (s, e) => edit = e;

				// Clicking an editable cell shows EditingTextBox with the cell's text; clicking
				// another cell commits the edit, raises TextBoxEdit with the old and new text, and
				// moves the box to (1, 1) with "41".
				grid.ClickCell(0, 0);
				Pump(grid);
				Assert.True(grid.EditingTextBox.Visible);
				Assert.Equal("Ann", grid.EditingTextBox.Text);
				grid.EditingTextBox.Text = "Anna";
				grid.ClickCell(1, 1);
				Pump(grid);
				Assert.Equal("Ann", edit.OldText);
				Assert.Equal("Anna", edit.NewText);
				Assert.Equal("Anna", table.Rows[0]["Name"]);
				Assert.Equal("41", grid.EditingTextBox.Text);	// the box moved to the next cell with its text

				// Handlers run in the order they were added, so the first still records the edit
				// while the second cancels it, and Age keeps 41.
				grid.TextBoxEdit += (s, e) => e.Cancel = true;
				grid.EditingTextBox.Text = "99";
				grid.ClickCell(2, 0);
				Assert.Equal(41, table.Rows[1]["Age"]);
			});
		}

		[Fact]
		public void CheckBoxCellTogglesUnlessCancelled()
		{
			WithGrid(grid =>
			{
				DataTable table = People();
				AddPeopleColumns(grid);
				grid.Columns[2].CellEdit = CellEditType.CheckBox;
				grid.DataSource = table;
				Pump(grid);
				CheckBoxEditEventArgs edit = null;
				grid.CheckBoxEdit += (s, e) => edit = e;

				// Each click toggles the bound bool and CheckBoxEdit reports the state before the
				// click: false to true, then back to false.
				grid.ClickCell(0, 2);
				Assert.False(edit.OldState);
				Assert.Equal(true, table.Rows[0]["Done"]);
				Assert.True(((CheckBoxCell)grid.Cells[0, 2]).Checked);
				grid.ClickCell(0, 2);
				Assert.Equal(false, table.Rows[0]["Done"]);

				// With the edit cancelled, Bob's true stays.
				grid.CheckBoxEdit += (s, e) => e.Cancel = true;
				grid.ClickCell(1, 2);
				Assert.Equal(true, table.Rows[1]["Done"]);
			});
		}

		[Fact]
		public void CustomControlEditsTheCell()
		{
			WithGrid(grid =>
			{
				DataTable table = People();
				AddPeopleColumns(grid);
				// The custom editor starts hidden inside the grid; BeforeCustomEdit fills it from
				// the cell and AfterCustomEdit writes back unless it cancels.
				TextBox custom = new TextBox();
				custom.Hide();
				grid.Controls.Add(custom);
				grid.Columns[0].CellEdit = CellEditType.Custom;
				grid.Columns[0].CellEditCustomControl = custom;
				grid.DataSource = table;
				Pump(grid);
				bool cancelAfter = false;
				grid.BeforeCustomEdit += (s, e) => e.Control.Text = Convert.ToString(e.Cell.Data);
				grid.AfterCustomEdit += (s, e) =>
				{
					e.Cancel = cancelAfter;
					if (!cancelAfter) e.Cell.Data = e.Control.Text;
				};

				grid.ClickCell(1, 0);
				Pump(grid);
				Assert.True(custom.Visible);
				Assert.Equal("Bob", custom.Text);
				Cell bob = grid.Cells[1, 0];
				// The editor is placed over Bob's cell and covers its full height.
				Assert.True(bob.X <= custom.Left + 1 && custom.Top <= bob.Y && custom.Bottom >= bob.Y + bob.Height);

				// Cancelling AfterCustomEdit keeps the editor open and the selection on row 1.
				cancelAfter = true;
				grid.ClickCell(2, 1);
				Assert.True(custom.Visible);
				Assert.Equal(1, grid.ActiveRowIndex);

				cancelAfter = false;
				custom.Text = "Robert";
				// Once the edit is accepted the editor hides, "Robert" is written to the table and
				// the selection moves to row 2.
				grid.ClickCell(2, 1);
				Assert.False(custom.Visible);
				Assert.Equal("Robert", table.Rows[1]["Name"]);
				Assert.Equal(2, grid.ActiveRowIndex);
			});
		}

		[Fact]
		public void ScrollBarsAndEnsureVisibleKeepDockedRowsAndColumns()
		{
			WithGrid(grid =>
			{
				// 60 rows and four columns of 120 pixels each exceed a 300 × 200 client, so both
				// scroll bars appear.
				DataTable table = new DataTable();
				for (int c = 0; c < 4; ++c) table.Columns.Add("C" + c, typeof(int));
				for (int r = 0; r < 60; ++r) table.Rows.Add(r, r, r, r);
				for (int c = 0; c < 4; ++c) grid.Columns.Add(new Column(120, "C" + c, "C" + c));
				// One docked row and one docked column stay in place while the rest scrolls.
				grid.DockedRows = 1;
				grid.DockedColumns = 1;
				grid.DataSource = table;
				Pump(grid);
				Assert.True(grid.ScrollVVisible);
				Assert.True(grid.ScrollHVisible);

				// The row just below the view and the rightmost column are out of sight, so
				// EnsureVisible has to scroll both ways.
				int below = grid.Cells.LastVisibleRowIndex + 1;
				grid.EnsureVisible(below, 3);
				Pump(grid);
				Assert.InRange(below, grid.Cells.FirstVisibleRowIndex, grid.Cells.LastVisibleRowIndex);
				Cell cell = grid.Cells[below, 3];
				Assert.True(cell.X + cell.Width <= grid.ClientSize.Width, "column 3 is not in view");
				Assert.True(grid.ScrollHPos > 0);
				Assert.Equal(0, grid.Cells[below, 0].X);				// the docked column did not scroll

				// After scrolling down to 30, EnsureVisible(5, 0) scrolls back until row 5 is the
				// first visible row; layout row 1, just under the header, still holds docked row
				// 0.
				grid.ScrollVPos = 30;
				Pump(grid);
				grid.EnsureVisible(5, 0);
				Pump(grid);
				Assert.Equal(5, grid.Cells.FirstVisibleRowIndex);
				Assert.Equal(0, grid.Cells.GetCell(1, 0).RowIndex);	// the docked row under the header
			});
		}

		[Fact]
		public void DraggingHeaderBordersResizesColumnAndRow()
		{
			WithGrid(grid =>
			{
				AddPeopleColumns(grid);
				grid.RowHeadersVisible = true;
				grid.DataSource = People();
				Pump(grid);
				ColumnResizeEventArgs column = null;
				RowResizeEventArgs row = null;
				grid.ColumnResize += (s, e) => column = e;
				grid.RowResize += (s, e) => row = e;

				Cell name = grid.Cells[-1, 0];
				// The border is the last pixel of the Name header, and dragging it 30 to the right
				// gives 80 + 30 = 110.
				int border = name.X + name.Width - 1;
				grid.MouseDownAt(border, 5);
				grid.DragTo(border + 30, 5);
				Assert.Equal(110, grid.Columns[0].Width);
				Assert.Equal(0, column.ColumnIndex);
				Assert.Equal(110, column.Width);

				// With row headers shown, x = 3 lies on row 0's header, and dragging its bottom
				// edge down 10 adds 10 to DefaultRowHeight.
				Cell first = grid.Cells[0, -1];
				int bottom = first.Y + first.Height - 1;
				grid.MouseDownAt(3, bottom);
				grid.DragTo(3, bottom + 10);
				Assert.Equal(SmartGrid.DefaultRowHeight + 10, grid.Rows[0].Height);
				Assert.Equal(0, row.RowIndex);
				Assert.Equal(grid.Rows[0].Height, row.Height);
			});
		}

		[Fact]
		public void CustomizeCellChangesCellsAsTheyAreLaidOut()
		{
			WithGrid(grid =>
			{
				// The style is registered before use; CustomizeCell sets it on Age cells over 50,
				// so row 2 (52) gets it and row 1 (41) does not.
				Style late = new Style();
				late.Name = "late";
				grid.Styles.Add(late);
				AddPeopleColumns(grid);
				grid.CustomizeCell += (s, e) =>
				{
					if (e.Cell.ColumnIndex == 1 && (int)e.Cell.Data > 50) e.Cell.StyleName = "late";
				};
				grid.DataSource = People();
				Pump(grid);
				Assert.Equal("late", grid.Cells[2, 1].StyleName);
				Assert.Null(grid.Cells[1, 1].StyleName);
			});
		}

		[Fact]
		public void HiddenRowsAreSkipped()
		{
			WithGrid(grid =>
			{
				AddPeopleColumns(grid);
				grid.DataSource = People();
				// A height of 0 hides row 1: four rows stay visible, the next visible row after 0
				// is 2, two visible rows (0 and 2) lie before 3, and three (2, 3 and 4) lie after
				// 0.
				grid.Rows[1].Height = 0;
				Pump(grid);

				Assert.Equal(4, grid.Rows.VisibleCount);
				Assert.Equal(2, grid.Rows.GetNextVisibleRowIndex(0));
				Assert.Equal(2, grid.Rows.GetVisibleRowsUpTo(3));
				Assert.Equal(3, grid.Rows.GetVisibleRowsUpFrom(0));
				Assert.Equal(5, grid.Cells.GetLength(0));	// header and four rows
				for (int i = 0; i < grid.Cells.GetLength(0); ++i) Assert.NotEqual(1, grid.Cells.GetCell(i, 0).RowIndex);
				// Row 2 is laid out directly under row 0.
				Assert.Equal(grid.Cells[0, 0].Y + grid.Cells[0, 0].Height, grid.Cells[2, 0].Y);
				// A point just below the last laid-out row hits no cell.
				Assert.Null(grid.GetCellAtPoint(new Point(5, grid.Cells[4, 0].Y + grid.Cells[4, 0].Height)));
			});
		}

		[Fact]
		public void ColumnDistancesWithAndWithoutRowHeaders()
		{
			WithGrid(grid =>
			{
				grid.Columns.Add(new Column(50, "A", "Name"));
				grid.Columns.Add(new Column(70, "B", "Age"));
				grid.DataSource = People();
				Pump(grid);
				// Column 1 starts where column 0's 50 pixels end, and GridWidth is 50 + 70 = 120.
				Assert.Equal(50, grid.Cells[0, 1].X);
				Assert.Equal(120, grid.Cells.GridWidth);

				// Row headers shift every column by DefaultRowHeaderWidth; widening column 0 to 60
				// adds 10 to GridWidth without a Pump.
				grid.RowHeadersVisible = true;
				Pump(grid);
				Assert.Equal(SmartGrid.DefaultRowHeaderWidth + 50, grid.Cells[0, 1].X);
				Assert.Equal(SmartGrid.DefaultRowHeaderWidth + 120, grid.Cells.GridWidth);
				grid.Columns[0].Width = 60;
				Assert.Equal(SmartGrid.DefaultRowHeaderWidth + 130, grid.Cells.GridWidth);
			});
		}

		[Fact]
		public void CellAtPointAtTheEdges()
		{
			WithGrid(grid =>
			{
				AddPeopleColumns(grid);
				grid.DataSource = People();
				Pump(grid);
				Cell ann = grid.Cells[0, 0];

				// A cell covers X up to X + Width - 1: one pixel further is column 1, one pixel
				// above is the header (-1), and GridWidth is the first x past the last column, so
				// it hits nothing.
				Assert.Equal(0, grid.GetCellAtPoint(new Point(ann.X, ann.Y)).ColumnIndex);
				Assert.Equal(0, grid.GetCellAtPoint(new Point(ann.X + ann.Width - 1, ann.Y)).ColumnIndex);
				Assert.Equal(1, grid.GetCellAtPoint(new Point(ann.X + ann.Width, ann.Y)).ColumnIndex);
				Assert.Equal(-1, grid.GetCellAtPoint(new Point(ann.X, ann.Y - 1)).RowIndex);
				Assert.Equal(1, grid.GetCellAtPoint(new Point(ann.X, ann.Y + ann.Height)).RowIndex);
				Assert.Null(grid.GetCellAtPoint(new Point(grid.Cells.GridWidth, ann.Y)));

				// Column 1 is widened to 400 so that the grid scrolls; with ScrollHPos 40, docked
				// column 0 still covers x 0 to 79 and x = 80 hits the scrolled column 1.
				grid.DockedColumns = 1;
				grid.Columns[1].Width = 400;	// wide enough to scroll
				Pump(grid);
				grid.ScrollHPos = 40;
				Pump(grid);
				Assert.Equal(0, grid.GetCellAtPoint(new Point(ann.Width - 1, ann.Y)).ColumnIndex);	// docked over the scrolled one
				Assert.Equal(1, grid.GetCellAtPoint(new Point(ann.Width, ann.Y)).ColumnIndex);
			});
		}
	}
}
