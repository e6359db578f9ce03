/*
 * A presence component that shows the owner's name and a string cut from the owner id as
 * yellow-on-black labels. StartItem reads both values once from the shared dictionary, and every
 * view built afterward shows those copies. The separate view is the same as the transient view.
 */
using System;
using System.Drawing;
using GroupLab.Networking;
using System.Windows.Forms; 

namespace PresenceItem
{
	/// <summary>
	/// Summary description for NameItem.
	/// </summary>
	public class NameItem : IPresenceComponent 
	{
		private String path;
		private bool master;
		private SharedDictionary sd;
		private String name;
		private String email;

		public NameItem()
		{
		}

		#region IPresenceComponent Members

		public Control GetSeparateComponent(Size size)
		{
			return GetTransientFocus(size);
		}

		public Control GetTransientFocus(Size size)
		{
			Panel p = new Panel();
			p.Size = size;

			Label nameLbl = new Label();
			nameLbl.Text = name;
			// Each label gets half the height; for a 35-pixel view that is 17 pixels each, leaving
			// one pixel between them.
			nameLbl.Height = size.Height / 2;
			nameLbl.TextAlign = ContentAlignment.TopCenter;
			nameLbl.BackColor = Color.Black;
			nameLbl.ForeColor = Color.Yellow;
			nameLbl.Dock = DockStyle.Top;
			p.Controls.Add(nameLbl);

			Label emailLbl = new Label();
			emailLbl.Text = email;
			emailLbl.Height = size.Height / 2;
			emailLbl.TextAlign = ContentAlignment.TopCenter;
			emailLbl.BackColor = Color.Black;
			emailLbl.ForeColor = Color.Yellow;
			emailLbl.Dock = DockStyle.Bottom;
			p.Controls.Add(emailLbl);

			return p;
		}

		public void StopItem()
		{
		}

		public int MaxHeight()
		{
			return 35;
		}

		public Control GetTile(System.Drawing.Size size)
		{
			Label l = new Label();
			l.Text = name;
			l.Size = size;

			l.TextAlign = ContentAlignment.TopCenter;
			l.BackColor = Color.Black;
			l.ForeColor = Color.Yellow;

			return l;
		}



		public int MinHeight()
		{
			return 16;
		}


		public void StartItem(SharedDictionary sd, string path, bool master)
		{
			this.sd = sd;
			this.path = path;
			this.master = master;

			// The owner id comes from the map stored at this item's path, and the display name is
			// stored under that id as its own key.
			String uid = (this.sd[this.path] as Map)["owner"] as string;
			name = this.sd[uid] as string;
			// The first 8 characters and the last one are dropped; a 20-character id gives
			// Substring(8, 11), which is characters 8 through 18.
			email = uid.Substring(8, uid.Length - 9);
		}

		public void SetWidth(int width)
		{
		}

		#endregion

	}
}
