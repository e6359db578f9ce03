/*
 * A side-bar item that hosts several presence components, video and name, under one dictionary
 * path. Activation goes through the shared dictionary: ActivateItem writes a child map at
 * path/type and DeActivateItem removes it. itemActive_Notified reacts to those changes on every
 * client by building the component by reflection, storing it in activeItems and raising the events
 * that MasterTransient and MasterSeparate handle. The current item decides where the tile, heights
 * and width are forwarded. Until the first component arrives, started is false and placeholders
 * are used. StartItem must run first, since it sets the dictionary and activates the default item.
 */
using System;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms; 
using System.Collections;

using GroupLab.Networking;

using SideItem;

namespace PresenceItem
{
	[ItemName("Presence")]
	public class PresenceItem : IItem
	{
		#region instance variables
		private String path;

		private SharedDictionary sd;
		private bool master;
		private Subscription itemActive;
		/// <summary>
		/// Maps each type name to its component Type; its keys are the only names ActivateItem
		/// accepts.
		/// </summary>
		private Map allItems;
        /// <summary>
        /// Maps each type name to its running component and is filled only from Create
        /// notifications.
        /// </summary>
        private Map activeItems;
		private String currentItem;
		private String defaultItem;

		/// <summary>
		/// Set true by the first Create notification and cleared by StopItem.
		/// </summary>
		private bool started;

		/// <summary>
		/// One tile control is handed out and reused; GetTile replaces its contents.
		/// </summary>
		private PresenceTile tile;
		/// <summary>
		/// Every MasterTransient handed out and not yet disposed, so each can be refreshed when the
		/// current item is created.
		/// </summary>
		private ArrayList transients;
		private Form separate;
		#endregion instance variables

		#region constructor
		public PresenceItem()
		{
			allItems = new Map(); 
			allItems["video"] = typeof(VideoItem);
			allItems["name"] = typeof(NameItem);

			defaultItem = "name";
			currentItem = defaultItem;
			activeItems = new Map();

			tile = new PresenceTile();
			transients = new ArrayList();

			started = false;
		}
		#endregion constructor

		#region StartStop
		public void StartItem(SharedDictionary sd, string path, bool master)
		{
			this.sd = sd;
			this.path = path;
			this.master = master;
			
			this.itemActive = new Subscription();
			this.itemActive.BeginInit();
			this.itemActive.Dictionary = this.sd;
			// The per-type entries that ActivateItem and DeActivateItem write under path reach
			// itemActive_Notified through this subscription.
			this.itemActive.Pattern = this.path + @"/?";
			this.itemActive.Enabled = true;
			this.itemActive.Notified += new SubscriptionEventHandler(this.itemActive_Notified);
			this.itemActive.EndInit();

			this.separate = null;
			// The default item becomes usable only when its Create notification comes back.
			this.ActivateItem(defaultItem);
		}
		#endregion StartStop

		#region Events
		public event PresenceItemEventHandler ItemActivated;	
		protected virtual void OnActivate(PresenceItemEventArgs e)
		{
			if (ItemActivated != null)
				ItemActivated(this, e);
		}
		
		public event PresenceItemEventHandler ItemDeActivated;		
		protected virtual void OnDeActivate(PresenceItemEventArgs e)
		{
			if (ItemDeActivated != null)
				ItemDeActivated(this, e);
		}

		public event PresenceItemEventHandler CurrentItemChanged;		
		protected virtual void OnCurrentItemChanged(PresenceItemEventArgs e)
		{
			if (CurrentItemChanged != null)
				CurrentItemChanged(this, e);
		}
		#endregion Events

		#region Public_API
		public void ChangeCurrentItem(String newCurrent)
		{
			// Inactive names are ignored, so the current item always refers to an entry in
			// activeItems.
			if (activeItems.Contains(newCurrent))
			{
				this.currentItem = newCurrent;
				// Rebuilds the shared tile from the new current item at the tile's present size.
				this.GetTile(tile.Size);
				PresenceItemEventArgs e = new PresenceItemEventArgs(newCurrent);
				this.OnCurrentItemChanged(e);
			}
		}

		public void ActivateItem(String itemName)
		{
			// Unknown or already active names do nothing. ActivateItem("video") writes
			// {type=video, owner, place} at path/video, copying owner and place from the host map.
			if (allItems.Contains(itemName) && !activeItems.Contains(itemName))
			{
				Map value = new Map();
				Map hoster = sd[path] as Map;
				value["type"] = itemName;
				value["owner"] = hoster["owner"];
				value["place"] = hoster["place"];
				sd[path + "/" + itemName] = value;
			}
		}

		public void DeActivateItem(String itemName)
		{
			// The default item can never be deactivated, so it stays available as a fallback for
			// the current item.
			if (activeItems.Contains(itemName) && itemName != defaultItem)
				sd.Remove(path + "/" + itemName);
		}


		public Map ActiveItems
		{
			get { return this.activeItems; }
		}

		public System.Collections.ICollection ItemNames
		{
			get { return allItems.Keys; }
		}

		public String DefaultItem
		{
			get { return defaultItem; }
		}

		public bool IsActive(String itemName)
		{
			return activeItems.Contains(itemName);
		}

		public String CurrentItem
		{
			get { return currentItem; }
		}

		public void SeparateItem()
		{
			if (this.separate == null)
			{
				separate = new MasterSeparate(this, master);
				separate.Closed += new EventHandler(this.separate_Closed);
				separate.Show();
			}
		}

		#endregion PublicAPI

		#region IItem_Interface
		
		public Control GetTransientFocus(Size size)
		{
			MasterTransient t = new MasterTransient(this);
			t.Size = size;
			t.Disposed += new EventHandler(this.t_Disposed);
			// If no component has arrived yet, the view shows "Loading..." until
			// itemActive_Notified refreshes it.
			if (started)
				t.RefreshView(this.currentItem);

			transients.Add(t);
			return t;
		}
		
		public Control GetTile(Size size)
		{	
			this.tile.Controls.Clear();

			Control c;
			if (started)
				c = (ActiveItems[currentItem] as IPresenceComponent).GetTile(size);
			else
			{
				c = new Label();
				c.Size = size;
				c.Text = "Loading...";
			}
			this.tile.Controls.Add(c);
			
			return tile;
		}
		
		public void StopItem()
		{	
			//stop active items
			IPresenceComponent i;
			// Each active component is stopped and the map is cleared without raising
			// ItemDeActivated.
			foreach (String name in activeItems.Keys)
			{
				i = activeItems[name] as IPresenceComponent;
				i.StopItem();
			}
			activeItems.Clear();
			itemActive.Enabled = false;
			started = false;
		}

		public int MaxHeight()
		{
			int height;
			if (started)
				height = (activeItems[currentItem] as IPresenceComponent).MaxHeight();
			else
				height = 100;
			return height;
		}
		
		public int MinHeight()
		{
			int height;
			if (started)
				height = (activeItems[currentItem] as IPresenceComponent).MinHeight();
			else
				height = 16;
			return height;
		}

		public void SetWidth(int width)
		{
			if (started)
				(activeItems[currentItem] as IPresenceComponent).SetWidth(width);
		}
		#endregion IItem_Interface

		#region Dictionary_Subscription_Methods
		private void itemActive_Notified(object sender, SubscriptionEventArgs e)
		{
			if (SubscriptionNotification.Create == e.Reason)
			{
				String type;
				Type itemType;
				ConstructorInfo itemConstructor;
				IPresenceComponent item;
				PresenceItemEventArgs args;

				// The component class comes from the entry's "type" through allItems and is built
				// with its parameterless constructor.
				type = (String) ((e.Value as Map)["type"]);
				itemType = allItems[type] as Type;
				itemConstructor = itemType.GetConstructor(Type.EmptyTypes);
				item = itemConstructor.Invoke(new object[]{}) as IPresenceComponent;
	
				// The component receives the entry's own path, so its data such as
				// path/video/snapshot lives under it.
				item.StartItem(sd, e.Path, master);
	
				ActiveItems[type] = item;
	
				args = new PresenceItemEventArgs(type);
				OnActivate(args);

				started = true;
				this.GetTile(tile.Size);	// in case the current item has changed
				// Transients are refreshed only when the created item is the current one; the
				// first "name" creation turns their "Loading..." into the name view.
				if (type == currentItem)
				{
					foreach (MasterTransient m in transients)
						m.RefreshView(type);
				}
			}
			else if (SubscriptionNotification.Delete == e.Reason &&
				e.PreviousValue != null)
			{
				String type;
				type = (String) ((e.PreviousValue as Map)["type"]);
				// The current item switches to the default first, while the removed component is
				// still in activeItems, so the tile is rebuilt from a live item.
				if (type == currentItem)
					ChangeCurrentItem(defaultItem);

				(activeItems[type] as IPresenceComponent).StopItem();
		
				activeItems.Remove(type);
		
				PresenceItemEventArgs args;
				args = new PresenceItemEventArgs(type);
				OnDeActivate(args);
			}
		}

		private void separate_Closed(object sender, EventArgs e)
		{
			this.separate = null;
		}
		#endregion dictionaryMethods

		private void t_Disposed(object sender, EventArgs e)
		{
			// Keeps transients limited to controls that still exist.
			transients.Remove(sender);
		}
	}
}
