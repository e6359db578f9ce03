// Stand-in for the Collabrary picture and JPEG types, which are outside code: a Photo holds a
// bitmap handle (under Mono a GDI+ image, freed with the Photo), and JPEG really encodes and decodes JPEG with System.Drawing into a Buffer of
// bytes that can cross the shared dictionary.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Collabrary
{
	public interface IPhoto
	{
	}

	public class Photo : IPhoto
	{
		const long bytes = 172 * 144 * 4;

		public Photo(IntPtr hbitmap)
		{
			Hbitmap = hbitmap;
			GC.AddMemoryPressure(bytes);
		}

		~Photo()
		{
			GdipDisposeImage(Hbitmap);
			GC.RemoveMemoryPressure(bytes);
		}

		[DllImport("gdiplus.dll")]
		private static extern int GdipDisposeImage(IntPtr image);

		public IntPtr Hbitmap { get; private set; }
	}

	[Serializable]
	public class Buffer
	{
		public Buffer(byte[] bytes)
		{
			Bytes = bytes;
		}

		public byte[] Bytes { get; private set; }
	}

	public interface IJPEG
	{
		Buffer Compress(IPhoto photo);

		IPhoto Decompress(Buffer buffer);
	}

	public class JPEG : IJPEG
	{
		public Buffer Compress(IPhoto photo)
		{
			MemoryStream bytes = new MemoryStream();
			using (Image picture = Image.FromHbitmap(((Photo) photo).Hbitmap))
				picture.Save(bytes, ImageFormat.Jpeg);
			return new Buffer(bytes.ToArray());
		}

		public IPhoto Decompress(Buffer buffer)
		{
			using (Bitmap picture = new Bitmap(new MemoryStream(buffer.Bytes)))
				return new Photo(picture.GetHbitmap());
		}
	}
}
