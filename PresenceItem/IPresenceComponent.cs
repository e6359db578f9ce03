/*
 * Contract for one presence component: PresenceItem starts and stops it against a shared
 * dictionary path, and asks it for tile, transient and separate-window controls at a given size.
 */
using System.Drawing;
using System.Windows.Forms; 

using GroupLab.Networking;

namespace PresenceItem
{
	/// <summary>
	/// Summary description for IPresenceComponent.
	/// </summary>
	public interface IPresenceComponent
	{
		void StartItem(SharedDictionary sd, string path, bool master);

		void StopItem();

		Control GetTile(System.Drawing.Size size);

		Control GetTransientFocus(System.Drawing.Size size);

		Control GetSeparateComponent(System.Drawing.Size size);

		int MaxHeight();

		int MinHeight();

		void SetWidth(int width);

	}
}
