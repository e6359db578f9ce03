using System;
using System.Drawing;
using System.Windows.Forms;
using GroupLab.Networking;

namespace CommunityBar
{
	public class Program
	{
		const int BAR_WIDTH = 170;

		/// <summary>
		/// Starts a bar: connects the shared dictionary, puts the owner online, joins each place
		/// and shows one group per place. The owner goes offline when the bar closes.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			if(args.Length < 4)
			{
				Console.WriteLine("usage: CommunityBar.exe tcp://127.0.0.1:PORT EMAIL \"DISPLAY NAME\" PLACE [PLACE ...]");
				return;
			}

			SharedDictionary sd = new SharedDictionary();
			sd.Open(args[0]);
			CbModel.MainModel mainModel = new CbModel.MainModel(sd, args[1], args[2]);

			Form bar = new Form();
			bar.Text = args[2];
			bar.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			bar.AutoScroll = true;
			bar.StartPosition = FormStartPosition.Manual;
			bar.Location = new Point(Screen.PrimaryScreen.WorkingArea.Right - BAR_WIDTH - 10, 0);
			bar.ClientSize = new Size(BAR_WIDTH, Screen.PrimaryScreen.WorkingArea.Height - 30);

			for(int i = 3; i < args.Length; i++)
			{
				CbModel.Place place = new CbModel.Place(mainModel, args[i]);
				mainModel.Owner.SubscribePlace(place);
				PlaceGroup placeGroup = new PlaceGroup(mainModel, place, BAR_WIDTH);
				placeGroup.Dock = DockStyle.Top;
				bar.Controls.Add(placeGroup);
				// Docked to the top, the group at the front of the controls docks last: below the others.
				placeGroup.BringToFront();
			}

			Application.Run(bar);
			mainModel.Owner.Status = "Offline";
			sd.Close();
		}
	}
}
