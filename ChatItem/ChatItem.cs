/*
 * Shares one chat message per item through a SharedDictionary entry at the item's key plus
 * "/text", and shows it in a Tile, in rich text boxes from GetTransientFocus and in an optional
 * separate window. The master clears the entry on start and writes each local edit back. Other
 * instances subscribe to the entry, copy each notified value into every view and turn the tile red
 * until the next transient view is opened. StartItem must run before any view is built, since the
 * views read sd.
 */
using System;
using GroupLab.Networking;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using SideItem;

namespace ChatItem {
	[ItemName("Chat")]
	public class Item : IItem {
		private SharedDictionary sd;
		private Subscription changeSub, keySub;

		private string key;
		private bool master;
		private Tile tile;
		/// <summary>
		/// Rich text boxes handed out by GetTransientFocus, kept so that later text changes reach
		/// all of them; each one removes itself when disposed.
		/// </summary>
		private ArrayList transients;
		private RichTextBox separate;

		public Item() {
			tile = new Tile();
			transients = new ArrayList();
		}

		public void SeparateItem() {
			Form form = new Form();
			separate = new RichTextBox();
			separate.Font = new System.Drawing.Font("Times New Roman", 12, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (System.Byte)(0));
			separate.Dock = DockStyle.Fill;
			separate.RightToLeft = RightToLeft.No;
			separate.Text = (String) sd[this.Key + "/text"];
			// Only the master may edit here; its edits go back to the dictionary through
			// separate_TextChanged.
			separate.ReadOnly = !master;
			separate.BackColor = System.Drawing.Color.FromArgb(255,255,128);
			separate.ForeColor = System.Drawing.Color.Black;
			separate.TextChanged += new EventHandler(separate_TextChanged);
			form.Text = tile.OwnerName;
			form.Controls.Add(separate);
			form.Show();
		}

		public void StartItem(SharedDictionary sd, string key, bool master) {
			this.sd = sd;
			this.key = key;
			this.master = master;

			keySub = new Subscription();
			keySub.BeginInit();
			keySub.Pattern = Key;
			keySub.Dictionary = this.sd;
			keySub.Enabled = true;
			keySub.EndInit();

			// The item's entry is a Map whose "owner" value is itself a dictionary key; the
			// owner's display name is read from that second key.
			String ownerKey = (String) ((Map) this.sd[key])["owner"];
			tile.OwnerName = (String) this.sd[ownerKey];

			if (this.master) {
				// The master starts every session with empty shared text.
				this.sd[this.Key + "/text"] = "";
			} else {
				// Non-master views stay read-only; changeSub carries the remote text into them.
				if (separate != null) separate.ReadOnly = true;

				changeSub = new Subscription();
				changeSub.BeginInit();
				changeSub.Pattern = this.key + "/text";
				changeSub.Dictionary = this.sd;
				changeSub.Enabled = true;
				changeSub.Notified += new SubscriptionEventHandler(changeSub_Notified);
				changeSub.EndInit();
			}
		}

		public void StopItem() {
			keySub.Enabled = false;
			if (changeSub != null) changeSub.Enabled = false;
		}

		public string Key {
			get {
				return key;
			}
		}

		public Control GetTransientFocus(Size size) {
			// Opening a transient view resets the tile from red, set by Change, back to its normal
			// colour.
			tile.Inspect();

			RichTextBox transEntry = new RichTextBox();
			transEntry.Font = new System.Drawing.Font("Times New Roman", 9.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			transEntry.RightToLeft = RightToLeft.No;
			transEntry.BackColor = System.Drawing.Color.FromArgb(255,255,128);
			transEntry.ForeColor = System.Drawing.Color.Black;

			transEntry.Size = size;
			transEntry.Text = (String) sd[this.Key + "/text"];
			
			transEntry.Disposed += new EventHandler(transEntry_Disposed);

			// Only the master's boxes write back to the dictionary; other instances get read-only
			// copies.
			if (master) transEntry.TextChanged += new EventHandler(transEntry_TextChanged); 
			else transEntry.ReadOnly = true;
			transients.Add(transEntry);

			return transEntry;
		}

		public Control GetTile(Size size) {
			tile.Height = size.Height;
			tile.Width = size.Width;
			return tile;
		}

		public int MaxHeight() {
			return 50;
		}

		public int MinHeight() {
			return 16;
		}

		public void SetWidth(int width) {}

		private void changeSub_Notified(object sender, SubscriptionEventArgs e) {
			String text = (String) e.Value;
			UpdateText(text);
			tile.Change();
		}

		private void UpdateText(string text) {
			tile.MessageText = text;
			foreach (RichTextBox rtb in transients) {
				rtb.Text = text;
			}
			if (separate != null) separate.Text = text;
		}

		private void transEntry_TextChanged(object sender, System.EventArgs e) {
			String nt = ((RichTextBox) sender).Text;

			// Comparing with the tile text stops echoes: setting another box's Text fires this
			// handler again, but that text now equals tile.MessageText, so nothing is written
			// twice. The sender is skipped because it already holds nt.
			if (nt != tile.MessageText) {
				sd[Key + "/text"] = nt;
				tile.MessageText = nt;
				foreach (RichTextBox rtb in transients) {
					if (sender != rtb) rtb.Text = nt;
				}
				if (separate != null && separate.Text != nt) separate.Text = nt;
			}
		}

		private void separate_TextChanged(object sender, System.EventArgs e) {
			String nt = separate.Text;

			// Same echo guard as transEntry_TextChanged; separate is not rewritten because it is
			// the source of the text.
			if (nt != tile.MessageText) {
				sd[Key + "/text"] = nt;
				tile.MessageText = nt;
				foreach (RichTextBox rtb in transients) {
					rtb.Text = nt;
				}
			}
		}
		
		private void transEntry_Disposed(object sender, System.EventArgs e) {
			// Drops the disposed box so that UpdateText no longer writes to it.
			transients.Remove(sender);
		}
	}

	public class Tile : System.Windows.Forms.UserControl {
		private System.Windows.Forms.Label nameLbl;
		private System.Windows.Forms.Label textLbl;

		private System.ComponentModel.Container components = null;

		public Tile() {
			InitializeComponent();
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
			this.nameLbl = new System.Windows.Forms.Label();
			this.textLbl = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// nameLbl
			// 
			this.nameLbl.Dock = System.Windows.Forms.DockStyle.Top;
			this.nameLbl.Location = new System.Drawing.Point(0, 0);
			this.nameLbl.Name = "nameLbl";
			this.nameLbl.Size = new System.Drawing.Size(150, 16);
			this.nameLbl.TabIndex = 0;
			this.nameLbl.Text = "[name]";
			this.nameLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// textLbl
			// 
			this.textLbl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textLbl.Font = new System.Drawing.Font("Times New Roman", 5.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.textLbl.Location = new System.Drawing.Point(0, 16);
			this.textLbl.Name = "textLbl";
			this.textLbl.Size = new System.Drawing.Size(150, 134);
			this.textLbl.TabIndex = 1;
			this.BackColor = System.Drawing.Color.FromArgb(255,255,128);
			// 
			// Tile
			// 
			this.Controls.Add(this.textLbl);
			this.Controls.Add(this.nameLbl);
			this.Name = "Tile";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Restores the normal background after Change has turned both labels red to flag new text.
		/// </summary>
		public void Inspect() {
			nameLbl.BackColor = System.Drawing.Color.FromArgb(255,255,128);
			textLbl.BackColor = System.Drawing.Color.FromArgb(255,255,128);
		}

		public void Change() {
			nameLbl.BackColor = Color.Red;
			textLbl.BackColor = Color.Red;
		}
		
		public string MessageText {
			get {
				return this.textLbl.Text;
			}
			set {
				this.textLbl.Text = value;
			}
		}
		public string OwnerName {
			get {
				return this.nameLbl.Text;
			}
			set {
				this.nameLbl.Text = value;
			}
		}
	}
}
