// Stand-in for the Collabrary camera, a device that is not here: each frame is a made picture,
// 172 x 144, showing the time on a plain ground. Frames are taken on the UI thread at FrameRate
// frames a second; a FrameRate of 0 stops capture.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Collabrary
{
	public delegate void CapturedEventHandler(IPhoto frame);

	public class Camera
	{
		private Timer timer = new Timer();
		private float frameRate;

		public event CapturedEventHandler Captured;

		public Camera()
		{
			timer.Tick += new EventHandler(timer_Tick);
		}

		public float FrameRate
		{
			get { return frameRate; }
			set
			{
				frameRate = value;
				if (value > 0)
					timer.Interval = (int) (1000 / value);
				timer.Enabled = value > 0;
			}
		}

		public IPhoto Frame
		{
			get
			{
				using (Bitmap picture = new Bitmap(172, 144))
				using (Graphics g = Graphics.FromImage(picture))
				{
					g.Clear(Color.LightSteelBlue);
					g.DrawString(DateTime.Now.ToString("HH:mm:ss.f"), new Font(FontFamily.GenericSansSerif, 16),
						Brushes.Black, 20, 56);
					return new Photo(picture.GetHbitmap());
				}
			}
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			if (Captured != null)
				Captured(Frame);
		}
	}
}
