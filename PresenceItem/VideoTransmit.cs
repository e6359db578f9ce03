using Collabrary;

namespace PresenceItem
{
	public partial class VideoItem
	{
		/// <summary>
		/// Frames a second that the owner's camera takes and sends.
		/// </summary>
		const float frameRate = 4.0f;

		/// <summary>
		/// On the owner's bar: starts the camera, and each frame it takes goes to the dictionary.
		/// </summary>
		private void TransmitVideo()
		{
			camera = new Camera();
			camera.Captured += new CapturedEventHandler(camera_Captured);
			camera.FrameRate = frameRate;
		}
	}
}
