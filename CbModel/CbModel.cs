/*
 * Mirrors one bar's share of a shared dictionary as objects and events. MainModel finds the item
 * types by attribute and puts its owner online, while Person and Place subscribe to key patterns
 * and turn the dictionary's Create and Delete reports into list changes and events. Keys are laid
 * out as /people/EMAIL/ (display name) with status under it, /places/NAME/people/EMAIL (the
 * member's person key) and /places/NAME/items/ID (a Map of type, owner and place). Creating an
 * item only writes its Map; each bar holding the place, the writer included, starts the item when
 * its subscription reports the Create.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using GroupLab.Networking;
using SideItem;

namespace CbModel
{
	public delegate void ItemEventHandler(object sender, ItemEventArgs e);
	public delegate void PersonEventHandler(object sender, PersonEventArgs e);

	public class ItemEventArgs : EventArgs
	{
		private Item item;

		public ItemEventArgs(Item item)
		{
			this.item = item;
		}

		public Item Item
		{
			get { return item; }
		}
	}

	public class PersonEventArgs : EventArgs
	{
		private Person person;

		public PersonEventArgs(Person person)
		{
			this.person = person;
		}

		public Person Person
		{
			get { return person; }
		}
	}

	/// <summary>
	/// The model of one bar: the shared dictionary, the person running the bar and the item types
	/// it knows.
	/// </summary>
	public class MainModel
	{
		private SharedDictionary sd;
		private Person owner;
		private SortedList itemTypes;

		public MainModel(SharedDictionary sd, string email, string name)
		{
			this.sd = sd;

			itemTypes = new SortedList();
			// Only types in this assembly that carry ItemNameAttribute are found, and two types
			// with one name leave whichever was found later. The SortedList keeps the names in
			// order, so ItemTypes lists them sorted.
			foreach(Type type in typeof(MainModel).Assembly.GetTypes())
				foreach(ItemNameAttribute itemName in type.GetCustomAttributes(typeof(ItemNameAttribute), false))
					itemTypes[itemName.Name] = type;

			// A person's key holds the display name; the status sits under it.
			string key = "/people/" + email + "/";
			this.sd[key] = name;
			owner = new Person(this.sd, key);
			owner.Status = "Online";
		}

		public SharedDictionary Dictionary
		{
			get { return sd; }
		}

		public ICollection ItemTypes
		{
			get { return itemTypes.Keys; }
		}

		public Person Owner
		{
			get { return owner; }
		}

		internal IItem NewItem(string itemType)
		{
			// The type needs a public parameterless constructor; a name not in ItemTypes gives a
			// null type, which CreateInstance rejects with ArgumentNullException.
			return (IItem) Activator.CreateInstance((Type) itemTypes[itemType]);
		}
	}

	public class Person
	{
		private SharedDictionary sd;
		private string key;
		private Subscription statusSub;

		public event PersonEventHandler StatusChanged;

		public Person(SharedDictionary sd, string key)
		{
			this.sd = sd;
			this.key = key;

			// With no ? or * the pattern matches this person's status key only. EndInit reports a
			// Create for a status already present, but no StatusChanged handler can be attached
			// inside the constructor, so that first report raises nothing.
			statusSub = new Subscription();
			statusSub.BeginInit();
			statusSub.Dictionary = this.sd;
			statusSub.Pattern = this.key + "status";
			statusSub.Enabled = true;
			statusSub.Notified += new SubscriptionEventHandler(statusSub_Notified);
			statusSub.EndInit();
		}

		public string Key
		{
			get { return key; }
		}

		public string Status
		{
			get { return sd[key + "status"] as string; }
			set { sd[key + "status"] = value; }
		}

		public void SubscribePlace(Place place)
		{
			sd[place.Key + "/people/" + Email] = key;
		}

		/// <summary>
		/// Removes this person's items in the place, then the person's membership.
		/// </summary>
		public void UnsubscribePlace(Place place)
		{
			// Snapshot: sd.Remove notifies this bar's subscriptions before it returns, so the
			// Place drops items from Items during the loop. Removing the items before the
			// membership makes ItemRemoved come before PersonUnsubscribed here.
			foreach(Item item in place.Items.ToArray())
				if(item.Owner == key)
					sd.Remove(item.Key);
			sd.Remove(place.Key + "/people/" + Email);
		}

		public override string ToString()
		{
			return sd[key] as string;
		}

		private string Email
		{
			get { return key.Substring(8, key.Length - 9); }
		}

		/// <summary>
		/// Any report on the status key, whatever its reason, raises StatusChanged; the args carry
		/// only the Person, whose Status gives the current value.
		/// </summary>
		private void statusSub_Notified(object sender, SubscriptionEventArgs e)
		{
			if(StatusChanged != null)
				StatusChanged(this, new PersonEventArgs(this));
		}
	}

	/// <summary>
	/// A place as this bar sees it: its members and its started items, kept current from the
	/// dictionary.
	/// </summary>
	public class Place
	{
		private MainModel mainModel;
		private SharedDictionary sd;
		private string name;
		private ArrayList people;
		/// <summary>
		/// Membership path to Person, so a Delete finds the very object the Create put in People
		/// and in PersonSubscribed.
		/// </summary>
		private Hashtable members;
		private ArrayList items;
		private Subscription peopleSub, itemSub;

		public event ItemEventHandler ItemAdded;
		public event ItemEventHandler ItemRemoved;
		public event PersonEventHandler PersonSubscribed;
		public event PersonEventHandler PersonUnsubscribed;

		public Place(MainModel mainModel, string name)
		{
			this.mainModel = mainModel;
			this.sd = mainModel.Dictionary;
			this.name = name;
			people = new ArrayList();
			members = new Hashtable();
			items = new ArrayList();

			peopleSub = new Subscription();
			peopleSub.BeginInit();
			peopleSub.Dictionary = sd;
			// The * takes any rest of the key, so every membership of this place matches, and the
			// Create reports for keys already present list members who joined before this bar.
			peopleSub.Pattern = Key + "/people/*";
			peopleSub.Enabled = true;
			peopleSub.Notified += new SubscriptionEventHandler(peopleSub_Notified);
			peopleSub.EndInit();

			itemSub = new Subscription();
			itemSub.BeginInit();
			itemSub.Dictionary = sd;
			// The ? takes one segment without / or ., so keys below an item's ID are not taken for
			// items; the 32 hex digits of Guid format N fit that segment.
			itemSub.Pattern = Key + "/items/?";
			itemSub.Enabled = true;
			itemSub.Notified += new SubscriptionEventHandler(itemSub_Notified);
			itemSub.EndInit();
		}

		public string Name
		{
			get { return name; }
		}

		public string Key
		{
			get { return "/places/" + name; }
		}

		public ArrayList People
		{
			get { return people; }
		}

		public ArrayList Items
		{
			get { return items; }
		}

		public void CreateItem(string itemType)
		{
			Map value = new Map();
			value["type"] = itemType;
			value["owner"] = mainModel.Owner.Key;
			value["place"] = Key;
			// Nothing is started here: the write raises the item subscription's Create on this bar
			// before returning, and on the other bars once the server forwards it.
			sd[Key + "/items/" + Guid.NewGuid().ToString("N")] = value;
		}

		private void peopleSub_Notified(object sender, SubscriptionEventArgs e)
		{
			Person person;
			// Change reports, such as a member joining again, are ignored, so no second Person is
			// made.
			if(e.Reason == SubscriptionNotification.Create)
			{
				person = new Person(sd, (string) e.Value);
				members[e.Path] = person;
				people.Add(person);
				if(PersonSubscribed != null)
					PersonSubscribed(this, new PersonEventArgs(person));
			}
			else if(e.Reason == SubscriptionNotification.Delete)
			{
				person = (Person) members[e.Path];
				members.Remove(e.Path);
				people.Remove(person);
				if(PersonUnsubscribed != null)
					PersonUnsubscribed(this, new PersonEventArgs(person));
			}
		}

		private void itemSub_Notified(object sender, SubscriptionEventArgs e)
		{
			Item item;
			if(e.Reason == SubscriptionNotification.Create)
			{
				Map value = (Map) e.Value;
				// master is true only on the bar whose owner wrote the item; StartItem runs before
				// the item is listed or ItemAdded fires.
				item = new Item(e.Path, (string) value["owner"], mainModel.NewItem((string) value["type"]));
				item.Implementation.StartItem(sd, e.Path, item.Owner == mainModel.Owner.Key);
				items.Add(item);
				if(ItemAdded != null)
					ItemAdded(this, new ItemEventArgs(item));
			}
			else if(e.Reason == SubscriptionNotification.Delete)
			{
				// Snapshot, because the matching item is removed inside the loop.
				foreach(Item started in items.ToArray())
				{
					if(started.Key != e.Path)
						continue;
					// Out of Items first, so ItemRemoved handlers that list Items again miss it.
					items.Remove(started);
					started.Implementation.StopItem();
					if(ItemRemoved != null)
						ItemRemoved(this, new ItemEventArgs(started));
				}
			}
		}
	}

	/// <summary>
	/// The model's record of one started item.
	/// </summary>
	public class Item
	{
		private string key;
		private string owner;
		private IItem implementation;

		public Item(string key, string owner, IItem implementation)
		{
			this.key = key;
			this.owner = owner;
			this.implementation = implementation;
		}

		public string Key
		{
			get { return key; }
		}

		public string Owner
		{
			get { return owner; }
		}

		public IItem Implementation
		{
			get { return implementation; }
		}

		/// <summary>
		/// Forwards to the implementation; the tests read ReadOnly on the returned control to tell
		/// the owner's bar from a viewer's.
		/// </summary>
		public Control GetTransientFocus(Size size)
		{
			return implementation.GetTransientFocus(size);
		}
	}
}
