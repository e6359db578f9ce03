using System.ComponentModel;
using System.Windows.Forms;

namespace PresenceItem
{
	/// <summary>
	/// Summary description for PresenceTile.
	/// </summary>
	public class PresenceTile : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		
		/// <summary>
		/// PresenceItem keeps a single instance of this tile and swaps its one child control
		/// whenever the current item changes.
		/// </summary>
		public PresenceTile()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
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
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Only creates the components container; the tile has no designed children.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// PresenceTile
			// 
			components = new System.ComponentModel.Container();
		}
	}
}
