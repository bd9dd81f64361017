/*
 * Drives the station dialog end to end. Each test may write a stations file into a temporary
 * config folder, opens the form, and works its grid and toolbar buttons by control name. It then
 * reopens the form to read back what was saved. Tests run one at a time because each one sets a
 * process-wide environment variable. Dispose closes the form and removes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RadioPlayer.Tests
{
	/// <summary>
	/// Drives the Stations dialog as Program opens it, with XDG_CONFIG_HOME (Mono's application
	/// data folder) pointed at a fresh temporary folder.
	/// </summary>
	public class FormStationsTests : IDisposable
	{
		/// <summary>
		/// B comes before A in the file, so the listing test shows sorting by order. Cancel
		/// compares the file against this exact text.
		/// </summary>
		private const string TwoStations = "<stations><station><name>B</name><url>http://b</url><order>2</order></station>"
			+ "<station><name>A</name><url>http://a</url><order>1</order></station></stations>";

		/// <summary>
		/// A new random folder for each test instance keeps the tests from seeing each other's
		/// files.
		/// </summary>
		private string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private FormStations _form;

		public FormStationsTests()
		{
			// This is set before open creates any form, so the station list resolves its path
			// under this folder.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", this._folder);
		}

		public void Dispose()
		{
			this._form?.Dispose();
			Directory.Delete(this._folder, true);
		}

		private string file => Path.Combine(this._folder, "RadioPlayer", "stations.xml");

		/// <summary>
		/// Writes the file when xml is given, then replaces any open form with a new one so the
		/// list is reloaded from disk. Returns that form's grid.
		/// </summary>
		private DataGridView open(string xml = null)
		{
			if (xml != null)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(this.file));
				File.WriteAllText(this.file, xml);
			}
			this._form?.Dispose();
			this._form = new FormStations();
			this._form.Show();
			return (DataGridView) this._form.Controls.Find("gridStations", true)[0];
		}

		private ToolStripItem tool(string name) => ((ToolStrip) this._form.Controls.Find("toolStrip1", true)[0]).Items[name];

		private void clickOK() => ((Button) this._form.Controls.Find("btnOK", true)[0]).PerformClick();

		/// <summary>
		/// Joins the first two cells as "name url", the form the assertions use.
		/// </summary>
		private static string[] rows(DataGridView grid) => grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value + " " + r.Cells[1].Value).ToArray();

		/// <summary>
		/// Clicks Add, then fills in the last row, which is the new one as
		/// Add_EditsTheNewRowsNameCell shows.
		/// </summary>
		private void addStation(DataGridView grid, string name, string url)
		{
			this.tool("btnAdd").PerformClick();
			var row = grid.Rows[grid.Rows.Count - 1];
			row.Cells[0].Value = name;
			row.Cells[1].Value = url;
		}

		[Fact]
		public void Open_ListsSavedStationsByOrder()
		{
			Assert.Equal(new[] { "A http://a", "B http://b" }, rows(this.open(TwoStations)));
		}

		[Fact]
		public void Add_ThenOK_SavesTheStationLast()
		{
			this.addStation(this.open(TwoStations), "C", "http://c");
			this.clickOK();
			Assert.Equal(new[] { "A http://a", "B http://b", "C http://c" }, rows(this.open()));
		}

		[Fact]
		public void FirstSave_CreatesTheFolderAndFile()
		{
			var grid = this.open();
			Assert.Empty(rows(grid));
			this.addStation(grid, "C", "http://c");
			this.clickOK();
			Assert.Equal(new[] { "C http://c" }, rows(this.open()));
		}

		[Fact]
		public void Delete_ThenOK_RemovesTheSelectedStation()
		{
			this.open(TwoStations);
			// Deletes the row that is current on opening, the first one, A.
			this.tool("btnDelete").PerformClick();
			this.clickOK();
			Assert.Equal(new[] { "B http://b" }, rows(this.open()));
		}

		[Fact]
		public void UpAndDown_ThenOK_SaveTheNewOrder()
		{
			var grid = this.open(TwoStations);
			// Selects B, the second row after sorting. Up should move B to the top and the current
			// cell should follow it.
			grid.CurrentCell = grid.Rows[1].Cells[1];
			this.tool("btnUp").PerformClick();
			Assert.Same(grid.Rows[0].Cells[1], grid.CurrentCell);
			this.clickOK();
			grid = this.open();
			Assert.Equal(new[] { "B http://b", "A http://a" }, rows(grid));
			// After reopening, the first row, B, is current, so Down moves it back below A.
			this.tool("btnDown").PerformClick();
			this.clickOK();
			Assert.Equal(new[] { "A http://a", "B http://b" }, rows(this.open()));
		}

		[Fact]
		public void Cancel_LeavesTheFileAsItWas()
		{
			var grid = this.open(TwoStations);
			this.addStation(grid, "C", "http://c");
			// An add, an edit and a delete all happen before Cancel, so each kind of change must
			// be discarded.
			grid.Rows[0].Cells[0].Value = "Z";
			this.tool("btnDelete").PerformClick();
			((Button) this._form.Controls.Find("btnCancel", true)[0]).PerformClick();
			// An exact text match, so the file must not be rewritten at all.
			Assert.Equal(TwoStations, File.ReadAllText(this.file));
		}

		[Fact]
		public void Add_EditsTheNewRowsNameCell()
		{
			var grid = this.open(TwoStations);
			this.tool("btnAdd").PerformClick();
			Assert.True(grid.IsCurrentCellInEditMode);
			// Row 2 is the new third row after the two loaded ones.
			Assert.Same(grid.Rows[2].Cells[0], grid.CurrentCell);
		}

		[Fact]
		public void Buttons_FollowTheCurrentRow()
		{
			var grid = this.open(TwoStations);
			Assert.True(this.tool("btnDelete").Enabled);
			Assert.False(this.tool("btnUp").Enabled);
			Assert.True(this.tool("btnDown").Enabled);
			grid.CurrentCell = grid.Rows[1].Cells[0];
			Assert.True(this.tool("btnUp").Enabled);
			Assert.False(this.tool("btnDown").Enabled);
		}
	}
}
