/*
 * Checks Place and Person across bars. The constructor opens bars for Alice and Bob on a fresh
 * server, joins both to Lab and waits until Alice's place lists both members. The tests cover the
 * tooltip's online and offline lists and its item buttons, master only on the owner's bar, what
 * leaving removes and in what order, and one Person object per member in People and in every
 * event.
 */
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using CbModel;
using Xunit;

namespace CommunityBar.Tests
{
	public class PlaceTests
	{
		private Bars bars = new Bars();
		private MainModel alice, bob;
		private Place alicePlace, bobPlace;

		public PlaceTests()
		{
			alice = bars.Bar("alice@example.com", "Alice");
			alicePlace = bars.Join(alice, "Lab");
			bob = bars.Bar("bob@example.com", "Bob");
			bobPlace = bars.Join(bob, "Lab");
			Bars.WaitFor(() => alicePlace.People.Count == 2);
		}

		[Fact]
		public void TooltipMovesMembersByStatusAndItsButtonsCreateItems()
		{
			PlaceTooltipView view = new PlaceTooltipView(alice, alicePlace, new PlaceGroup(alice, alicePlace, 170));
			Form form = new Form();
			form.Controls.Add(view);
			form.Show();
			ListBox online = (ListBox) view.Controls.Find("onlineMemberListBox", true)[0];
			ListBox offline = (ListBox) view.Controls.Find("offlineMemberListBox", true)[0];
			Assert.Equal(2, online.Items.Count);

			// Bob's status write reaches Alice's bar and moves him from the online list to the
			// offline one.
			bob.Owner.Status = "Offline";
			Bars.WaitFor(() => offline.Items.Count == 1);
			Assert.Equal("Bob", offline.Items[0].ToString());
			Assert.Equal("Alice", online.Items.Cast<object>().Single().ToString());

			int width = view.Width;
			Control menu = view.Controls.Find("menuPanel", true)[0];
			menu.Controls.OfType<Button>().Single(b => b.Text == "Chat").PerformClick();
			// The Chat button both widens the view by 150 and writes the item, which then reaches
			// Bob's bar.
			Assert.Equal(width + 150, view.Width);
			Bars.WaitFor(() => bobPlace.Items.Count == 1);

			// A member who left is no longer listed, whatever his status does later.
			bob.Owner.UnsubscribePlace(bobPlace);
			Bars.WaitFor(() => offline.Items.Count == 0);
			bob.Owner.Status = "Online";
			// Waiting on Alice's copy of the status makes sure the change was applied there before
			// checking that the online list did not take Bob back.
			Bars.WaitFor(() => (string) alice.Dictionary[bob.Owner.Key + "status"] == "Online");
			Assert.Single(online.Items);
			form.Close();
		}

		[Fact]
		public void ItemNodeStartsTheItemOnEveryBarAsMasterOnlyOnTheOwners()
		{
			alicePlace.CreateItem("Chat");
			Bars.WaitFor(() => bobPlace.Items.Count == 1);

			Assert.Single(alicePlace.Items);
			RichTextBox owners = (RichTextBox) ((Item) alicePlace.Items[0]).GetTransientFocus(new System.Drawing.Size(150, 150));
			RichTextBox viewers = (RichTextBox) ((Item) bobPlace.Items[0]).GetTransientFocus(new System.Drawing.Size(150, 150));
			// Alice wrote the item, so only her bar started it as master, and only her pop-up is
			// editable.
			Assert.False(owners.ReadOnly);
			Assert.True(viewers.ReadOnly);
		}

		[Fact]
		public void LeavingRemovesTheMembersOwnItemsOnlyAndEachLeavesItemsBeforeItemRemoved()
		{
			alicePlace.CreateItem("Chat");
			bobPlace.CreateItem("Presence");
			Bars.WaitFor(() => alicePlace.Items.Count == 2 && bobPlace.Items.Count == 2);
			ArrayList stillListed = new ArrayList();
			// Records, at each ItemRemoved, whether the item was still in Items.
			alicePlace.ItemRemoved += (s, e) => stillListed.Add(alicePlace.Items.Contains(e.Item));

			// Only Bob's Presence item goes; Alice's Chat stays on both bars. Waiting on People
			// suffices because his items are removed before his membership.
			bob.Owner.UnsubscribePlace(bobPlace);

			Bars.WaitFor(() => alicePlace.People.Count == 1);
			Assert.Equal(new object[] { false }, stillListed.ToArray());
			Assert.Equal(alice.Owner.Key, ((Item) alicePlace.Items.Cast<object>().Single()).Owner);
			Assert.Equal(alice.Owner.Key, ((Item) bobPlace.Items.Cast<object>().Single()).Owner);
		}

		[Fact]
		public void EachMemberIsOnePersonObjectInPeopleAndEveryEvent()
		{
			Person subscribed = null, changed = null, unsubscribed = null;
			bool listed = false;
			alicePlace.PersonSubscribed += (s, e) =>
			{
				subscribed = e.Person;
				listed = alicePlace.People.Contains(e.Person);
				// Listens on the Person passed in, so changed is the same object as subscribed
				// only if the place hands out one Person per member.
				e.Person.StatusChanged += (s2, e2) => changed = e2.Person;
			};
			alicePlace.PersonUnsubscribed += (s, e) => unsubscribed = e.Person;

			MainModel carol = bars.Bar("carol@example.com", "Carol");
			Place carolsPlace = bars.Join(carol, "Lab");
			Bars.WaitFor(() => subscribed != null);
			carol.Owner.Status = "Away";
			Bars.WaitFor(() => changed != null);
			carol.Owner.UnsubscribePlace(carolsPlace);
			Bars.WaitFor(() => unsubscribed != null);

			Assert.True(listed);
			Assert.Same(subscribed, changed);
			Assert.Same(subscribed, unsubscribed);
			Assert.DoesNotContain(subscribed, alicePlace.People.Cast<Person>());
		}
	}
}
