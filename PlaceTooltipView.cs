/*
 * Shows one place as a tooltip: its name on top, its members split into online and offline lists,
 * a column of buttons for leaving the place or creating an item of each type the main model lists,
 * and the place's items as 150-pixel tiles. The constructor builds the controls, sets a base size,
 * fills the lists and tiles, and then subscribes to the place's item and membership events so
 * later changes update the view. Each listed person's StatusChanged is also handled, and Dispose
 * detaches all of these handlers.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CommunityBar
{
	public class PlaceTooltipView : BarInterface.TooltipView
	{
		/// <summary>
		/// Tiles per grid row; the member and menu panels together (200 + 100 pixels) take the room
		/// of two 150-pixel columns in the first row.
		/// </summary>
		const int GRID_WIDTH = 4;
		const int ITEM_SIDE = 150;

		private System.Windows.Forms.Panel menuPanel;
		private System.Windows.Forms.Label titleLbl;
		private System.Windows.Forms.Panel itemPanel;
		private CbModel.Place place;
		private CbModel.MainModel mainModel;
		/// <summary>
		/// Tiles currently shown, kept so place_ItemRemoved removes and disposes exactly these and
		/// not the two fixed panels.
		/// </summary>
		private ArrayList itemViews;
		private System.Windows.Forms.ListBox onlineMemberListBox;
		private System.Windows.Forms.Label onlineLbl;
		private System.Windows.Forms.Panel memberPanel;
		private System.Windows.Forms.Label offlineLbl;
		private System.Windows.Forms.ListBox offlineMemberListBox;
		private PlaceGroup placeGroup;

		private System.ComponentModel.Container components = null;

		public PlaceTooltipView(CbModel.MainModel mainModel, CbModel.Place place, PlaceGroup placeGroup)
		{
			InitializeComponent();

			this.placeGroup = placeGroup;

			// Base size before any tile, 300 by 166 with the designer sizes; AddItem grows Width
			// and Height from here, so this must come before InitialiseItems.
			Size = new System.Drawing.Size(menuPanel.Width + memberPanel.Width, menuPanel.Height + titleLbl.Height);

			this.mainModel = mainModel;
			this.place = place;

			titleLbl.Text = this.place.Name;

			itemViews = new ArrayList();

			CreateMenu();
			ListMembers();
			InitialiseItems();

			this.place.ItemAdded += new CbModel.ItemEventHandler(place_ItemAdded);
			this.place.ItemRemoved += new CbModel.ItemEventHandler(place_ItemRemoved);
			this.place.PersonSubscribed +=
				new CbModel.PersonEventHandler(place_PersonSubscribed);
			this.place.PersonUnsubscribed +=
				new CbModel.PersonEventHandler(place_PersonUnsubscribed);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			if( disposing )
			{
				this.place.ItemAdded -= new CbModel.ItemEventHandler(place_ItemAdded);
				this.place.ItemRemoved -= new CbModel.ItemEventHandler(place_ItemRemoved);
				this.place.PersonSubscribed -= new CbModel.PersonEventHandler(place_PersonSubscribed);
				this.place.PersonUnsubscribed -= new CbModel.PersonEventHandler(place_PersonUnsubscribed);
				// AddPerson subscribed each member, so each current member's handler is detached
				// here.
				foreach(CbModel.Person person in place.People)
					person.StatusChanged -= new CbModel.PersonEventHandler(person_StatusChanged);
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.menuPanel = new System.Windows.Forms.Panel();
			this.titleLbl = new System.Windows.Forms.Label();
			this.itemPanel = new System.Windows.Forms.Panel();
			this.onlineMemberListBox = new System.Windows.Forms.ListBox();
			this.onlineLbl = new System.Windows.Forms.Label();
			this.memberPanel = new System.Windows.Forms.Panel();
			this.offlineLbl = new System.Windows.Forms.Label();
			this.offlineMemberListBox = new System.Windows.Forms.ListBox();
			this.itemPanel.SuspendLayout();
			this.memberPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// menuPanel
			// 
			this.menuPanel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.menuPanel.BackColor = System.Drawing.Color.White;
			this.menuPanel.Location = new System.Drawing.Point(200, 0);
			this.menuPanel.Name = "menuPanel";
			this.menuPanel.Size = new System.Drawing.Size(100, 150);
			this.menuPanel.TabIndex = 0;
			// 
			// titleLbl
			// 
			this.titleLbl.Dock = System.Windows.Forms.DockStyle.Top;
			this.titleLbl.Location = new System.Drawing.Point(0, 0);
			this.titleLbl.Name = "titleLbl";
			this.titleLbl.Size = new System.Drawing.Size(300, 16);
			this.titleLbl.TabIndex = 1;
			this.titleLbl.Text = "label1";
			// 
			// itemPanel
			// 
			this.itemPanel.Controls.Add(this.memberPanel);
			this.itemPanel.Controls.Add(this.menuPanel);
			this.itemPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.itemPanel.Location = new System.Drawing.Point(0, 16);
			this.itemPanel.Name = "itemPanel";
			this.itemPanel.Size = new System.Drawing.Size(300, 148);
			this.itemPanel.TabIndex = 2;
			// 
			// onlineMemberListBox
			// 
			this.onlineMemberListBox.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.onlineMemberListBox.Location = new System.Drawing.Point(0, 16);
			this.onlineMemberListBox.Name = "onlineMemberListBox";
			this.onlineMemberListBox.Size = new System.Drawing.Size(100, 134);
			this.onlineMemberListBox.TabIndex = 1;
			// 
			// onlineLbl
			// 
			this.onlineLbl.Location = new System.Drawing.Point(0, 0);
			this.onlineLbl.Name = "onlineLbl";
			this.onlineLbl.Size = new System.Drawing.Size(100, 16);
			this.onlineLbl.TabIndex = 2;
			this.onlineLbl.Text = "Online";
			// 
			// memberPanel
			// 
			this.memberPanel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.memberPanel.Controls.Add(this.offlineMemberListBox);
			this.memberPanel.Controls.Add(this.offlineLbl);
			this.memberPanel.Controls.Add(this.onlineMemberListBox);
			this.memberPanel.Controls.Add(this.onlineLbl);
			this.memberPanel.Location = new System.Drawing.Point(0, 0);
			this.memberPanel.Name = "memberPanel";
			this.memberPanel.Size = new System.Drawing.Size(200, 150);
			this.memberPanel.TabIndex = 3;
			// 
			// offlineLbl
			// 
			this.offlineLbl.Location = new System.Drawing.Point(100, 0);
			this.offlineLbl.Name = "offlineLbl";
			this.offlineLbl.Size = new System.Drawing.Size(100, 16);
			this.offlineLbl.TabIndex = 3;
			this.offlineLbl.Text = "Offline";
			// 
			// offlineMemberListBox
			// 
			this.offlineMemberListBox.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.offlineMemberListBox.Location = new System.Drawing.Point(100, 16);
			this.offlineMemberListBox.Name = "offlineMemberListBox";
			this.offlineMemberListBox.Size = new System.Drawing.Size(100, 134);
			this.offlineMemberListBox.TabIndex = 4;
			// 
			// PlaceTooltipView
			// 
			this.Controls.Add(this.itemPanel);
			this.Controls.Add(this.titleLbl);
			this.Name = "PlaceTooltipView";
			this.Size = new System.Drawing.Size(300, 164);
			this.itemPanel.ResumeLayout(false);
			this.memberPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void CreateMenu()
		{
			Button leaveGroupBtn = new Button();
			leaveGroupBtn.Height = 22;
			leaveGroupBtn.Text = "Leave this Place";
			leaveGroupBtn.Click += new EventHandler(leaveGroupBtn_Click);
			leaveGroupBtn.Dock = System.Windows.Forms.DockStyle.Top;
			menuPanel.Controls.Add(leaveGroupBtn);

			foreach(string itemType in mainModel.ItemTypes)
			{
				Button itemBtn = new Button();
				itemBtn.Height = 22;
				itemBtn.Text = itemType;
				itemBtn.Dock = System.Windows.Forms.DockStyle.Top;
				itemBtn.Click +=
					new EventHandler(itemBtn_Click);
				menuPanel.Controls.Add(itemBtn);
			}
		}

		private void ListMembers()
		{
			foreach(CbModel.Person person in place.People)
				AddPerson(person);
		}

		/// <summary>
		/// Any status other than exactly "Online" puts the person in the offline list.
		/// </summary>
		private void AddPerson(CbModel.Person person)
		{
			if(person.Status == "Online")
				onlineMemberListBox.Items.Add(person);
			else
				offlineMemberListBox.Items.Add(person);

			person.StatusChanged += new CbModel.PersonEventHandler(person_StatusChanged);
		}

		private void InitialiseItems()
		{
			foreach(CbModel.Item item in place.Items)
				AddItem(item);
		}

		private void place_ItemAdded(object sender, CbModel.ItemEventArgs e)
		{
			AddItem(e.Item);
		}

		private void place_ItemRemoved(object sender, CbModel.ItemEventArgs e)
		{
			// The removed item is not looked up: every tile is dropped and disposed, the view
			// shrinks to its base size, and all remaining items are laid out again from the start.
			foreach(System.Windows.Forms.Control control in itemViews)
			{
				itemPanel.Controls.Remove(control);
				control.Dispose();
			}
			itemViews.Clear();

			Size = new System.Drawing.Size(menuPanel.Width + memberPanel.Width, menuPanel.Height
				+ titleLbl.Height);

			InitialiseItems();
		}

		private void AddItem(CbModel.Item item)
		{
			System.Windows.Forms.Control itemView =
				item.GetTransientFocus(new Size(ITEM_SIDE, ITEM_SIDE));

			itemView.Size = new System.Drawing.Size(ITEM_SIDE, ITEM_SIDE);

			itemView.Dock = System.Windows.Forms.DockStyle.None;

			// Count starts at 2 because memberPanel and menuPanel sit in itemPanel too: Count 4
			// gives row 1, col 0 (x 0, y 150), and Count 5 gives row 1, col 1 (x 150, y 150).
			int row = itemPanel.Controls.Count / GRID_WIDTH;
			int col = itemPanel.Controls.Count - row * GRID_WIDTH;

			int x = 0;
			
			// With Count 2 or 3 the tile joins the first row: the view widens by 150, and the
			// right-anchored controls already present shift right with it, so the new tile fits at
			// x 0. Two tiles fill that row, making the view 600 wide.
			if(itemPanel.Controls.Count < GRID_WIDTH)
			{
				Width += ITEM_SIDE;
				itemView.Anchor = System.Windows.Forms.AnchorStyles.Top
					| System.Windows.Forms.AnchorStyles.Right;
			} 
			else
			{
				// Only the first tile of a row adds height, so a partly filled last row still gets
				// its full 150 pixels.
				if(col == 0)
					Height += ITEM_SIDE;
				x = col * ITEM_SIDE;
			}

			int y = row * ITEM_SIDE;

			itemView.Location = new System.Drawing.Point(x, y);

			itemPanel.Controls.Add(itemView);
			itemViews.Add(itemView);
		}

		private void leaveGroupBtn_Click(object sender, EventArgs e)
		{
			// Unsubscribes only when the user answers Yes.
			if(MessageBox.Show("Really leave the Place called \"" + place.Name + "\""
				, "Leave Place", MessageBoxButtons.YesNo) == DialogResult.Yes)
				mainModel.Owner.UnsubscribePlace(place);
		}

		private void itemBtn_Click(object sender, EventArgs e)
		{
			// The button text is the item type name set in CreateMenu; no tile is added here, as
			// tiles only come from the ItemAdded handler.
			string itemType = ((Button)sender).Text;
			place.CreateItem(itemType);
		}

		private void place_PersonSubscribed(object sender, CbModel.PersonEventArgs e)
		{
			AddPerson(e.Person);
		}

		private void place_PersonUnsubscribed(object sender, CbModel.PersonEventArgs e)
		{
			if(onlineMemberListBox.Items.Contains(e.Person))
				onlineMemberListBox.Items.Remove(e.Person);

			if(offlineMemberListBox.Items.Contains(e.Person))
				offlineMemberListBox.Items.Remove(e.Person);

			// Detaches the handler AddPerson added, so a former member's status changes no longer
			// touch the lists.
			e.Person.StatusChanged -= new CbModel.PersonEventHandler(person_StatusChanged);
		}

		public override void Maximise()
		{
			placeGroup.ShowSeparate();
		}

		private void person_StatusChanged(object sender, CbModel.PersonEventArgs e)
		{
			// Removing from both lists and re-adding puts the person at the end of the list that
			// matches the new status.
			if(onlineMemberListBox.Items.Contains(e.Person))
				onlineMemberListBox.Items.Remove(e.Person);

			if(offlineMemberListBox.Items.Contains(e.Person))
				offlineMemberListBox.Items.Remove(e.Person);

			if(e.Person.Status == "Online")
				onlineMemberListBox.Items.Add(e.Person);
			else
				offlineMemberListBox.Items.Add(e.Person);
		}
	}
}
