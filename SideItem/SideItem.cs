using System;
using System.Drawing;
using System.Windows.Forms;
using GroupLab.Networking;

namespace SideItem
{
	/// <summary>
	/// An item that a place holds. The bar starts one on every bar that shows the place, with master
	/// true only on the bar of the item's owner.
	/// </summary>
	public interface IItem
	{
		void StartItem(SharedDictionary sd, string key, bool master);

		void StopItem();

		Control GetTile(Size size);

		Control GetTransientFocus(Size size);

		void SeparateItem();

		int MaxHeight();

		int MinHeight();

		void SetWidth(int width);
	}

	/// <summary>
	/// Names an item type; the name is what the place's dictionary node and the tooltip's button
	/// carry.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ItemNameAttribute : Attribute
	{
		private string name;

		public ItemNameAttribute(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}
	}
}
