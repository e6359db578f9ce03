using System;
using System.Drawing;
using System.Windows.Forms;

namespace CommunityBar
{
	/// <summary>
	/// One place in the bar: its name, then a tile per item at the bar's width, each with a button
	/// that opens the item's separate window. Clicking the name opens the place's tooltip.
	/// </summary>
	public class PlaceGroup : System.Windows.Forms.UserControl
	{
		const int OPEN_WIDTH = 16;

		private System.Windows.Forms.Button nameBtn;
		private CbModel.MainModel mainModel;
		private CbModel.Place place;
		private Form tooltip;

		private System.ComponentModel.Container components = null;

		public PlaceGroup(CbModel.MainModel mainModel, CbModel.Place place, int width)
		{
			InitializeComponent();

			this.mainModel = mainModel;
			this.place = place;
			Width = width;
			nameBtn.Text = place.Name;

			LayoutItems();

			this.place.ItemAdded += new CbModel.ItemEventHandler(place_ItemsChanged);
			this.place.ItemRemoved += new CbModel.ItemEventHandler(place_ItemsChanged);
			this.place.PersonUnsubscribed += new CbModel.PersonEventHandler(place_PersonUnsubscribed);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.nameBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// nameBtn
			// 
			this.nameBtn.BackColor = System.Drawing.Color.SteelBlue;
			this.nameBtn.ForeColor = System.Drawing.Color.White;
			this.nameBtn.Location = new System.Drawing.Point(0, 0);
			this.nameBtn.Name = "nameBtn";
			this.nameBtn.Size = new System.Drawing.Size(150, 23);
			this.nameBtn.TabIndex = 0;
			this.nameBtn.Click += new System.EventHandler(this.nameBtn_Click);
			// 
			// PlaceGroup
			// 
			this.Controls.Add(this.nameBtn);
			this.Name = "PlaceGroup";
			this.Size = new System.Drawing.Size(150, 23);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Places each item's tile below the name: as wide as the bar less the open button, as high
		/// as the item's MaxHeight, and never lower than its MinHeight.
		/// </summary>
		private void LayoutItems()
		{
			Controls.Clear();
			nameBtn.Width = Width;
			Controls.Add(nameBtn);

			int y = nameBtn.Height;
			int tileWidth = Width - OPEN_WIDTH;
			foreach(CbModel.Item item in place.Items)
			{
				item.Implementation.SetWidth(tileWidth);
				Size size = new Size(tileWidth, Math.Max(item.Implementation.MaxHeight(),
					item.Implementation.MinHeight()));
				Control tile = item.Implementation.GetTile(size);
				tile.Location = new Point(0, y);
				tile.Size = size;
				Controls.Add(tile);

				Button openBtn = new Button();
				openBtn.Text = "^";
				openBtn.Tag = item;
				openBtn.Location = new Point(tileWidth, y);
				openBtn.Size = new Size(OPEN_WIDTH, size.Height);
				openBtn.Click += new EventHandler(openBtn_Click);
				Controls.Add(openBtn);

				y += size.Height;
			}
			Height = y;
		}

		/// <summary>
		/// Opens the place in a plain window of its own.
		/// </summary>
		public void ShowSeparate()
		{
			Form form = ViewWindow(0);
			form.Show();
		}

		private Form ViewWindow(int top)
		{
			Form form = new Form();
			form.Text = place.Name;
			PlaceTooltipView view = new PlaceTooltipView(mainModel, place, this);
			view.Top = top;
			form.Controls.Add(view);
			form.ClientSize = new Size(view.Width, view.Bottom);
			view.SizeChanged += delegate { form.ClientSize = new Size(view.Width, view.Bottom); };
			return form;
		}

		private void nameBtn_Click(object sender, EventArgs e)
		{
			if(tooltip == null)
			{
				Button maximiseBtn = new Button();
				maximiseBtn.Text = "Maximise";
				maximiseBtn.Size = new Size(80, 23);
				tooltip = ViewWindow(maximiseBtn.Height);
				tooltip.FormBorderStyle = FormBorderStyle.FixedToolWindow;
				PlaceTooltipView view = (PlaceTooltipView) tooltip.Controls[0];
				maximiseBtn.Click += delegate { view.Maximise(); };
				tooltip.Controls.Add(maximiseBtn);
				// Closing only hides the tooltip; the next click shows the same one again.
				tooltip.Closing += delegate(object s, System.ComponentModel.CancelEventArgs ce)
				{
					ce.Cancel = true;
					tooltip.Hide();
				};
			}
			tooltip.Show();
			tooltip.Activate();
		}

		private void openBtn_Click(object sender, EventArgs e)
		{
			((CbModel.Item) ((Button) sender).Tag).Implementation.SeparateItem();
		}

		private void place_ItemsChanged(object sender, CbModel.ItemEventArgs e)
		{
			LayoutItems();
		}

		private void place_PersonUnsubscribed(object sender, CbModel.PersonEventArgs e)
		{
			// When this bar's owner leaves the place, the group leaves the bar.
			if(e.Person.Key != mainModel.Owner.Key)
				return;
			if(tooltip != null)
				tooltip.Hide();
			Parent.Controls.Remove(this);
		}
	}
}
