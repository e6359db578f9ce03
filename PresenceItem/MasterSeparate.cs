/*
 * A window that puts the default item's transient view in a left-docked panel and adds one more
 * panel for each other item. Each of those panels holds the item's separate component when the
 * item is active, or a label with its name when it is not. In master mode every non-default item
 * gets a panel and a checkbox that activates or deactivates it through PresenceItem. A viewer
 * shows only the items that were active when the window opened. Presence events rebuild the
 * affected panel, and Dispose unhooks those handlers.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace PresenceItem
{
	public class MasterSeparate : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel defaultItemPanel;
		private System.ComponentModel.Container components = null;


		private PresenceItem presence;
		private Hashtable itemDisplays;
		private bool master;

		public MasterSeparate(PresenceItem presence, bool master)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.master = master;

			itemDisplays = new Hashtable();
			this.presence = presence;
			DisplayItems();

			 

			this.presence.ItemActivated += new PresenceItemEventHandler(presence_ItemActivated);
			this.presence.ItemDeActivated += new PresenceItemEventHandler(presence_ItemDeActivated);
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
				this.presence.ItemActivated -= new PresenceItemEventHandler(presence_ItemActivated);
				this.presence.ItemDeActivated -= new PresenceItemEventHandler(presence_ItemDeActivated);
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.defaultItemPanel = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// defaultItemPanel
			// 
			this.defaultItemPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.defaultItemPanel.Location = new System.Drawing.Point(0, 0);
			this.defaultItemPanel.Name = "defaultItemPanel";
			this.defaultItemPanel.Size = new System.Drawing.Size(150, 150);
			this.defaultItemPanel.TabIndex = 1;
			// 
			// MasterSeparate
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(142, 150);
			this.Controls.Add(this.defaultItemPanel);
			this.Name = "MasterSeparate";
			this.Text = "MasterSeparate";
			this.ResumeLayout(false);

		}
		#endregion

		#region DisplayMethods
		private void DisplayItems()
		{
			Control c;
			Panel p;

			foreach (String name in presence.ItemNames)
			{
				if (name == presence.DefaultItem)
				{
					c = (presence.ActiveItems[name] as IPresenceComponent).GetTransientFocus(defaultItemPanel.Size);
					defaultItemPanel.Controls.Add(c);
				}
				else if (master || presence.IsActive(name))
				{
					// Each new panel widens the form by the default panel's width, which is 150
					// pixels from the designer.
					this.Width += defaultItemPanel.Width;
					p = new Panel();
					p.Dock = DockStyle.Left;
					Controls.Add(p);
					// Docking follows z-order, so bringing each new panel to the front docks it to
					// the right of the panels added before it.
					p.BringToFront();

					itemDisplays.Add(name, p);
					UpdateItemPanel(name);

				}
			}
		}

		private void UpdateItemPanel(String itemName)
		{
			Control item;

			if (presence.IsActive(itemName))
			{
				item = (presence.ActiveItems[itemName] as IPresenceComponent).GetSeparateComponent(defaultItemPanel.Size);
			}
			else
			{
				Label l = new Label();
				l.Text = itemName;
				l.Size = defaultItemPanel.Size;

				l.TextAlign = ContentAlignment.TopCenter;
				item = l;
			}

			// Only items given a panel in DisplayItems are shown; the default item and, for a
			// viewer, items switched on after the window opened have none.
			Panel p = (Panel) itemDisplays[itemName];
			if (p == null)
				return;
			// The old controls are copied out before Clear so they can be disposed after removal,
			// because Clear only detaches them.
			Control[] old = new Control[p.Controls.Count];
			p.Controls.CopyTo(old, 0);
			p.Controls.Clear();
			foreach (Control o in old)
				o.Dispose();
			if (master)
			{
				CheckBox c = new CheckBox();
				c.Text = "";
				c.Size = new Size(16,16);
				c.Location = new Point(67, 118);
				// The checkbox carries the item name, so check_CheckedChanged knows which item to
				// toggle.
				c.Name = itemName;
				c.Checked = presence.IsActive(itemName);
				c.CheckedChanged +=new EventHandler(check_CheckedChanged);
				p.Controls.Add(c);
			}
			
			p.Controls.Add(item);
			// The item control goes behind the checkbox so the box at (67,118) stays visible over
			// it.
			item.SendToBack();

		}
		#endregion DisplayMethods



		/// <summary>
		/// Toggling only writes or removes the dictionary entry. The panel, including this
		/// checkbox, is rebuilt later when PresenceItem raises ItemActivated or ItemDeActivated for
		/// the change.
		/// </summary>
		private void check_CheckedChanged(object sender, EventArgs e)
		{
			CheckBox c = (CheckBox)sender;
			if (c.Checked)
				presence.ActivateItem (c.Name);
			else
				presence.DeActivateItem (c.Name);
		
		}

		#region Presence_Events
		private void presence_ItemActivated(object sender, PresenceItemEventArgs e)
		{
			
			this.UpdateItemPanel(e.ItemName);
		}
		
		private void presence_ItemDeActivated(object sender, PresenceItemEventArgs e)
		{
			this.UpdateItemPanel(e.ItemName);
		}
		#endregion Presence_Events

	}
}
