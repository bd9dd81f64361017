/*
 * Dialog for editing the station list: a grid shows one row per station, each row holding its
 * Station object, and cell edits are written straight back to that object. Toolbar buttons add,
 * delete and reorder stations. OK calls Save on the Stations collection, while Cancel just closes
 * the dialog. Button enablement is recomputed after every action and selection change.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RadioPlayer
{
	internal class FormStations : Form
	{
		/// <summary>
		/// Keeps the station on its row; cells are added in column order, Name then Url, with null
		/// shown as an empty string.
		/// </summary>
		private class StationRow : DataGridViewRow
		{
			public Station Station { get; private set; }

			public StationRow(Station station)
			{
				this.Station = station;
				this.Cells.Add(new DataGridViewTextBoxCell { Value = this.Station.Name ?? "" });
				this.Cells.Add(new DataGridViewTextBoxCell { Value = this.Station.Url ?? "" });
			}
		}

		private Stations _stations;

		private System.ComponentModel.IContainer components = null;
		private DataGridView gridStations;
		private ToolStrip toolStrip1;
		private ToolStripButton btnAdd;
		private ToolStripButton btnDelete;
		private ToolStripButton btnUp;
		private ToolStripButton btnDown;
		private Button btnOK;
		private Button btnCancel;
		private AxWMPLib.AxWindowsMediaPlayer media;
		private DataGridViewTextBoxColumn colName;
		private DataGridViewTextBoxColumn colUrl;

		public FormStations()
		{
			this.InitializeComponent();

			_stations = new Stations();
			this.gridStations.Rows.AddRange(_stations.GetStations().Select(s => new StationRow(s)).ToArray());
			if (this.gridStations.Rows.Count > 0)
				this.gridStations.Rows[0].Cells[0].Selected = true;
			this.setButtonStates();
		}

		/// <summary>
		/// Row of the first selected cell; MultiSelect is off, so at most one cell is selected.
		/// </summary>
		private StationRow selRow { get { return this.gridStations.SelectedCells.Count > 0 ? (StationRow) this.gridStations.SelectedCells[0].OwningRow : null; } }

		private void setButtonStates()
		{
			this.btnDelete.Enabled = this.selRow != null;
			this.btnUp.Enabled = this.selRow != null && this.selRow.Index > 0;
			this.btnDown.Enabled = this.selRow != null && this.selRow.Index < gridStations.Rows.Count - 1;
		}

		private void btnAdd_Click(object sender, EventArgs e)
		{
			// Starts editing the new row's name cell straight away.
			var s = new StationRow(_stations.Add());
			this.gridStations.Rows.Add(s);
			this.gridStations.CurrentCell = s.Cells[0];
			this.gridStations.BeginEdit(true);
			this.setButtonStates();
		}

		private void btnDelete_Click(object sender, EventArgs e)
		{
			try
			{
				if (this.selRow == null)
					return;
				this.selRow.Station.Delete();
				this.gridStations.Rows.Remove(this.selRow);
			}
			finally
			{
				this.setButtonStates();
			}
		}

		private void btnUp_Click(object sender, EventArgs e)
		{
			this.moveRow(true);
		}

		private void btnDown_Click(object sender, EventArgs e)
		{
			this.moveRow(false);
		}

		/// <summary>
		/// Swaps Order values with the neighbouring row, then moves the row and restores the
		/// selected column. With 3 rows, Down on index 2 stops because 2 &gt; 3 - 2, and Up on
		/// index 0 stops because 0 &lt; 1.
		/// </summary>
		private void moveRow(bool up)
		{
			try
			{
				if (this.selRow == null)
					return;
				var row = this.selRow;
				var col = this.gridStations.SelectedCells[0].ColumnIndex;
				if ((up && row.Index < 1) || (!up && row.Index > this.gridStations.Rows.Count - 2))
					return;
				var newIdx = row.Index + (up ? -1 : 1);
				var row2 = (StationRow) this.gridStations.Rows[newIdx];

				var tmp = row.Station.Order;
				row.Station.Order = row2.Station.Order;
				row2.Station.Order = tmp;

				this.gridStations.Rows.Remove(row);
				this.gridStations.Rows.Insert(newIdx, row);
				this.gridStations.CurrentCell = row.Cells[col];
			}
			finally
			{
				this.setButtonStates();
			}
		}

		private void gridStations_CurrentCellChanged(object sender, EventArgs e)
		{
			this.setButtonStates();
		}

		private void gridStations_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			// A negative row index means a header cell; column 0 maps to Name and column 1 to Url.
			if (e.RowIndex < 0)
				return;
			var row = (StationRow) this.gridStations.Rows[e.RowIndex];
			var st = row.Station;
			var val = (string) row.Cells[e.ColumnIndex].Value;
			switch (e.ColumnIndex)
			{
				case 0: st.Name = val; break;
				case 1: st.Url = val; break;
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			this._stations.Save();
		}

		private void gridStations_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
		{
			// While a cell is being edited, Escape should cancel the edit rather than close the
			// dialog, so the cancel button is unhooked until CellEndEdit restores it.
			this.CancelButton = null;
		}

		private void gridStations_CellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			this.CancelButton = this.btnCancel;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// SelectionChanged is wired to the same handler as CurrentCellChanged, so button states
		/// follow either event.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormStations));
			this.gridStations = new DataGridView();
			this.colName = new DataGridViewTextBoxColumn();
			this.colUrl = new DataGridViewTextBoxColumn();
			this.toolStrip1 = new ToolStrip();
			this.btnAdd = new ToolStripButton();
			this.btnDelete = new ToolStripButton();
			this.btnUp = new ToolStripButton();
			this.btnDown = new ToolStripButton();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			this.media = new AxWMPLib.AxWindowsMediaPlayer();
			((System.ComponentModel.ISupportInitialize)(this.gridStations)).BeginInit();
			this.toolStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.media)).BeginInit();
			this.SuspendLayout();
			// 
			// gridStations
			// 
			this.gridStations.AllowUserToAddRows = false;
			this.gridStations.AllowUserToDeleteRows = false;
			this.gridStations.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
			this.gridStations.BackgroundColor = SystemColors.Window;
			this.gridStations.BorderStyle = BorderStyle.Fixed3D;
			this.gridStations.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.gridStations.Columns.AddRange(new DataGridViewColumn[] {
				this.colName,
				this.colUrl});
			this.gridStations.Location = new Point(0, 25);
			this.gridStations.MultiSelect = false;
			this.gridStations.Name = "gridStations";
			this.gridStations.RowHeadersVisible = false;
			this.gridStations.SelectionMode = DataGridViewSelectionMode.CellSelect;
			this.gridStations.Size = new Size(344, 202);
			this.gridStations.TabIndex = 0;
			this.gridStations.CellBeginEdit += new DataGridViewCellCancelEventHandler(this.gridStations_CellBeginEdit);
			this.gridStations.CellEndEdit += new DataGridViewCellEventHandler(this.gridStations_CellEndEdit);
			this.gridStations.CellValueChanged += new DataGridViewCellEventHandler(this.gridStations_CellValueChanged);
			this.gridStations.CurrentCellChanged += new EventHandler(this.gridStations_CurrentCellChanged);
			this.gridStations.SelectionChanged += new EventHandler(this.gridStations_CurrentCellChanged);
			// 
			// colName
			// 
			this.colName.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			this.colName.HeaderText = "Name";
			this.colName.Name = "colName";
			this.colName.Width = 60;
			// 
			// colUrl
			// 
			this.colUrl.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			this.colUrl.HeaderText = "Url";
			this.colUrl.Name = "colUrl";
			// 
			// toolStrip1
			// 
			this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
			this.toolStrip1.Items.AddRange(new ToolStripItem[] {
				this.btnAdd,
				this.btnDelete,
				this.btnUp,
				this.btnDown});
			this.toolStrip1.Location = new Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new Size(402, 25);
			this.toolStrip1.TabIndex = 1;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// btnAdd
			// 
			this.btnAdd.DisplayStyle = ToolStripItemDisplayStyle.Text;
			this.btnAdd.Image = ((Image)(resources.GetObject("btnAdd.Image")));
			this.btnAdd.ImageTransparentColor = Color.Magenta;
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new Size(30, 22);
			this.btnAdd.Text = "Add";
			this.btnAdd.Click += new EventHandler(this.btnAdd_Click);
			// 
			// btnDelete
			// 
			this.btnDelete.DisplayStyle = ToolStripItemDisplayStyle.Text;
			this.btnDelete.Image = ((Image)(resources.GetObject("btnDelete.Image")));
			this.btnDelete.ImageTransparentColor = Color.Magenta;
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new Size(42, 22);
			this.btnDelete.Text = "Delete";
			this.btnDelete.Click += new EventHandler(this.btnDelete_Click);
			// 
			// btnUp
			// 
			this.btnUp.DisplayStyle = ToolStripItemDisplayStyle.Text;
			this.btnUp.Image = ((Image)(resources.GetObject("btnUp.Image")));
			this.btnUp.ImageTransparentColor = Color.Magenta;
			this.btnUp.Name = "btnUp";
			this.btnUp.Size = new Size(24, 22);
			this.btnUp.Text = "Up";
			this.btnUp.Click += new EventHandler(this.btnUp_Click);
			// 
			// btnDown
			// 
			this.btnDown.DisplayStyle = ToolStripItemDisplayStyle.Text;
			this.btnDown.Image = ((Image)(resources.GetObject("btnDown.Image")));
			this.btnDown.ImageTransparentColor = Color.Magenta;
			this.btnDown.Name = "btnDown";
			this.btnDown.Size = new Size(38, 22);
			this.btnDown.Text = "Down";
			this.btnDown.Click += new EventHandler(this.btnDown_Click);
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new Point(350, 28);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new Size(48, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(350, 57);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(48, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// media
			// 
			this.media.Enabled = true;
			this.media.Location = new Point(278, 246);
			this.media.Name = "media";
			this.media.OcxState = ((AxHost.State)(resources.GetObject("media.OcxState")));
			this.media.Size = new Size(75, 23);
			this.media.TabIndex = 4;
			this.media.Visible = false;
			// 
			// FormStations
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(402, 227);
			this.Controls.Add(this.media);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.toolStrip1);
			this.Controls.Add(this.gridStations);
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormStations";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Stations";
			((System.ComponentModel.ISupportInitialize)(this.gridStations)).EndInit();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.media)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
