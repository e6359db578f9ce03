/*
 * A user control that shows the current item's transient view above a combo box listing the active
 * items. Picking an entry asks PresenceItem to change the current item. The resulting
 * CurrentItemChanged event calls RefreshView, which swaps in the new view and brings the combo box
 * in line. The responding flag marks a selection set by code, so that selection is not sent back
 * to PresenceItem. Activation events keep the combo list in step, and Dispose unhooks all three
 * handlers.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace PresenceItem
{
	public class MasterTransient : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ComboBox itemSelectBox;
		private System.ComponentModel.Container components = null;

		private PresenceItem presence;

		private System.Windows.Forms.Panel viewerBox;
		private System.Windows.Forms.Label loadingLbl;

		/// <summary>
		/// True while RefreshView has just set the selection itself; the next SelectedIndexChanged
		/// clears it.
		/// </summary>
		private bool responding;

		public MasterTransient(PresenceItem item)
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
			responding = false;

			presence = item;

			foreach (String name in presence.ActiveItems.Keys)
				itemSelectBox.Items.Add(name);
			// subscribe to events
			presence.ItemActivated += new PresenceItemEventHandler(presence_ItemActivated);
			presence.ItemDeActivated += new PresenceItemEventHandler(presence_ItemDeActivated);
			presence.CurrentItemChanged += new PresenceItemEventHandler(presence_CurrentItemChanged);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				presence.ItemActivated -= new PresenceItemEventHandler(presence_ItemActivated);
				presence.ItemDeActivated -= new PresenceItemEventHandler(presence_ItemDeActivated);
				presence.CurrentItemChanged -= new PresenceItemEventHandler(presence_CurrentItemChanged);
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.itemSelectBox = new System.Windows.Forms.ComboBox();
			this.viewerBox = new System.Windows.Forms.Panel();
			this.loadingLbl = new System.Windows.Forms.Label();
			this.viewerBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// itemSelectBox
			// 
			this.itemSelectBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.itemSelectBox.Location = new System.Drawing.Point(8, 120);
			this.itemSelectBox.Name = "itemSelectBox";
			this.itemSelectBox.Size = new System.Drawing.Size(136, 21);
			this.itemSelectBox.TabIndex = 1;
			this.itemSelectBox.Text = "comboBox1";
			this.itemSelectBox.SelectedIndexChanged += new System.EventHandler(this.itemSelectBox_SelectedIndexChanged);
			// 
			// viewerBox
			// 
			this.viewerBox.Controls.Add(this.loadingLbl);
			this.viewerBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.viewerBox.Location = new System.Drawing.Point(0, 0);
			this.viewerBox.Name = "viewerBox";
			this.viewerBox.Size = new System.Drawing.Size(150, 112);
			this.viewerBox.TabIndex = 2;
			// 
			// loadingLbl
			// 
			this.loadingLbl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.loadingLbl.Location = new System.Drawing.Point(0, 0);
			this.loadingLbl.Name = "loadingLbl";
			this.loadingLbl.Size = new System.Drawing.Size(150, 112);
			this.loadingLbl.TabIndex = 0;
			this.loadingLbl.Text = "Loading...";
			this.loadingLbl.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// MasterTransient
			// 
			this.Controls.Add(this.viewerBox);
			this.Controls.Add(this.itemSelectBox);
			this.Name = "MasterTransient";
			this.viewerBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region UI_Events
		private void itemSelectBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (!this.responding)
			{
				String name = (sender as ComboBox).SelectedItem as String;
				presence.ChangeCurrentItem(name);
			}
			// The flag is reset on every change, so a selection made by code suppresses exactly
			// one ChangeCurrentItem call.
			responding = false;

		}
		#endregion UI_Events
		
		#region Presence_Events
		private void presence_ItemActivated(object sender, PresenceItemEventArgs e)
		{			
			this.itemSelectBox.Items.Add(e.ItemName);
		}
		
		private void presence_ItemDeActivated(object sender, PresenceItemEventArgs e)
		{
			this.itemSelectBox.Items.Remove(e.ItemName);
		}

		private void presence_CurrentItemChanged(object sender, PresenceItemEventArgs e)
		{
			RefreshView(e.ItemName);
		}
		#endregion Presence_Events

		public void RefreshView(String name)
		{
			IPresenceComponent presenceComponent  = presence.ActiveItems[name] as IPresenceComponent;
			// Old views are copied out, removed, then disposed, since Clear alone does not dispose
			// them.
			Control[] old = new Control[viewerBox.Controls.Count];
			viewerBox.Controls.CopyTo(old, 0);
			viewerBox.Controls.Clear();
			foreach (Control o in old)
				o.Dispose();
			// GetTransientFocus builds a new control on each call, so each refresh gets its own
			// view.
			viewerBox.Controls.Add(presenceComponent.GetTransientFocus(viewerBox.Size));
	
			// If the user picks "video", the handler calls ChangeCurrentItem. The event then calls
			// RefreshView("video"), the box already shows "video", and nothing is reselected, so
			// no second round trip happens.
			if (this.itemSelectBox.SelectedItem == null || name != this.itemSelectBox.SelectedItem.ToString())
			{
				responding = true;
				this.itemSelectBox.SelectedItem = name;
			}
		}
	}
}
