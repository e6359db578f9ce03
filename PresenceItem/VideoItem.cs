/*
 * A presence component that shows JPEG snapshots kept at path/snapshot in the shared dictionary.
 * StartItem subscribes to that key, and each create or change notification decodes the frame into
 * one Image. That Image is shared by the tile PictureBox, every live transient PictureBox and the
 * separate box. On the master bar it records its dictionary id at path.transient and calls
 * TransmitVideo. A click publishes the camera's frame when a camera is set. Height limits follow
 * the 172x144 frame shape.
 */
using System;
using System.Drawing;
using System.Windows.Forms; 
using System.Collections;

using GroupLab.Networking;
using Collabrary;

namespace PresenceItem
{
	public partial class VideoItem : IPresenceComponent
	{
		#region instance variables
		/// <summary>
		/// Frame size in pixels, used for the blank fallback image and for every aspect-ratio
		/// calculation.
		/// </summary>
		const int imageHeight = 144;
		const int imageWidth = 172; 

		private String path;

		private SharedDictionary sd;
		private int minHeight;
		/// <summary>
		/// Starts at the frame height, then GetTile and SetWidth recompute it from the width.
		/// </summary>
		private int maxHeight;

		private PictureBox medium;
		private PictureBox separate;

		/// <summary>
		/// Every transient box handed out and not yet disposed; each new frame is pushed to all of
		/// them.
		/// </summary>
		private ArrayList transients;
		#endregion instance variables

		#region Camera_stuff
		private Camera camera;
		private Subscription imageSub;
		#endregion Camera_stuff


		#region constructor
		public VideoItem()
		{
			maxHeight = imageHeight;
			minHeight = 10;

			//Medium view
			medium = new PictureBox();
			medium.SizeMode = PictureBoxSizeMode.StretchImage;
			medium.BackColor = Color.Black;
			medium.Click += new EventHandler(picture_Click); 

			//Transient view
			transients = new ArrayList();

			//Separate view
			separate = new PictureBox();
			separate.SizeMode = PictureBoxSizeMode.StretchImage;
			separate.BackColor = Color.Black;
			separate.Click += new EventHandler(picture_Click);
			separate.Disposed += new EventHandler(separate_Disposed);
		}
		#endregion constructor

		#region start/stop
		public void StartItem(SharedDictionary sd, string path, bool master)
		{
			this.sd = sd;
			this.path = path;

			this.imageSub = new Subscription();
			this.imageSub.BeginInit();
			this.imageSub.Pattern = this.path + "/snapshot";
			this.imageSub.Enabled = true;
			this.imageSub.Dictionary = this.sd;
			this.imageSub.Notified += new SubscriptionEventHandler(this.imageSub_Notified);
			this.imageSub.EndInit();

			//become the proxy for this video item
			if (master)
			{
				// Stores this client's dictionary id at path.transient before transmitting.
				this.sd[this.path + ".transient"] = this.sd.Id;
				TransmitVideo();
			}
		}
		#endregion start/stop


		#region Camera
		private void camera_Captured (IPhoto frame)
		{
			IJPEG jpeg = new JPEG();
			Collabrary.Buffer encoded = jpeg.Compress(frame);
			// Writing to the key that imageSub watches makes every client, this one included,
			// redraw from the dictionary.
			sd[this.path + "/snapshot"] = encoded;
		}
		
		private void imageSub_Notified(object sender, SubscriptionEventArgs e)
		{
		
			if (e.Reason == SubscriptionNotification.Create ||
				e.Reason == SubscriptionNotification.Change)
			{
				//change the image displayed
				Image im = new Bitmap(imageWidth,imageHeight);
				try
				{
					IJPEG j = new JPEG();
					Photo p = (Photo) j.Decompress((Collabrary.Buffer) e.Value);
					Image blank = im;
					im = System.Drawing.Image.FromHbitmap(p.Hbitmap);
					// The blank is disposed only after a successful conversion replaced it.
					blank.Dispose();
				}
				catch (Exception)
				{
					//do nothing; 
				}

				// One Image instance is shared by all picture boxes; the one it replaces is freed.
				Image previous = medium.Image;
				medium.Image = im; 
				foreach (PictureBox p in transients)
						p.Image = im;
				if (separate != null)
					separate.Image = im;
				// The old image is disposed only after every box points to the new one.
				if (previous != null)
					previous.Dispose();
			}
		}
		

		#endregion Camera

		#region UI_Methods
		public Control GetSeparateComponent(Size size)
		{
			// A new box is built only after separate_Disposed has cleared the field; otherwise the
			// existing box is returned at its earlier size.
			if (separate == null)
			{
				separate = new PictureBox();
				separate.Size = size;
				separate.Disposed += new EventHandler (separate_Disposed);
				separate.Image = medium.Image;
			}
			return separate;
		}

		public Control GetTransientFocus(Size size)
		{
			
			PictureBox t;

			//Transient view
			t = new PictureBox();
			t.SizeMode = PictureBoxSizeMode.StretchImage;
			t.BackColor = Color.Black;
			t.Click += new EventHandler(picture_Click); 
			t.Disposed += new EventHandler(this.t_Disposed);

			//size
			t.Size = size;

			// A new box starts with the latest frame, and imageSub_Notified supplies later frames.
			t.Image = medium.Image;
			transients.Add(t);
			return t;
		}
		
		public Control GetTile(Size size)
		{	
			medium.SuspendLayout();
			float ratio = (float) imageHeight / imageWidth;
			float currentRatio = (float) size.Height / size.Width;
			// With ratio 144/172 ≈ 0.837, a 200x100 area (0.5) is height-bound: 100 high and
			// 172*100/144 → 119 wide. A 100x200 area is width-bound: 100 wide and 144*100/172 → 83
			// high.
			if (currentRatio < ratio)
			{
				medium.Height = size.Height;
				medium.Width = (int) ((float) imageWidth * size.Height / imageHeight);
			}
			else
			{
				medium.Width = size.Width;
				medium.Height = (int) ((float) imageHeight * size.Width / imageWidth);
			}
			medium.ResumeLayout(true);
			// The maximum is the height at full width; a width of 200 gives 144*200/172 → 167.
			this.maxHeight = (int) ((float) imageHeight * size.Width / imageWidth);
			return this.medium;
		}
		
		public void StopItem()
		{
			if (camera != null)
			{
				// The camera is stopped by setting its frame rate to zero and its reference is
				// dropped, so later clicks do nothing.
				this.camera.FrameRate = 0.0f; 
				camera = null; 
			}
			imageSub.Enabled = false;
		}

		public int MaxHeight()
		{
			return this.maxHeight;
		}
		
		public int MinHeight()
		{
			return this.minHeight;
		}

		public void SetWidth(int width)
		{
			this.maxHeight = (int) ((float) imageHeight * width / imageWidth);
		}

		private void picture_Click(object sender, EventArgs e)
		{
			// Clicking any view publishes the camera's current frame as a new snapshot. Only the
			// owner's bar has a camera, until StopItem clears it; elsewhere a click does nothing.
			if (camera == null)
				return;
			IPhoto frame = camera.Frame;
			this.camera_Captured(frame);
		}
		#endregion UI Methods

		private void t_Disposed(object sender, EventArgs e)
		{
			// Stops new frames from being pushed to a disposed box.
			transients.Remove(sender);
		}

		private void separate_Disposed(object sender, EventArgs e)
		{
			// A null field makes GetSeparateComponent build a fresh box and makes frame updates
			// skip the separate view.
			this.separate = null;
		}
	}
}
