/*
 * Delegate and argument type for PresenceItem's activation events, carrying only the item's type
 * name.
 */
using System;

namespace PresenceItem
{
	public delegate void PresenceItemEventHandler(object sender, PresenceItemEventArgs e);

	public class PresenceItemEventArgs
	{
		private String itemName;

		public PresenceItemEventArgs(String itemName)
		{
			this.itemName = itemName;
		}

		public String ItemName
		{
			get { return itemName; }
		}
		
	}
}
