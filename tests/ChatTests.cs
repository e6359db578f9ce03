/*
 * Checks a Chat item shared by two bars on one server, owned by Alice and viewed by Bob. The
 * constructor joins both to Lab, has Alice create the item and waits until Bob's bar has started
 * it. Each test then types into the owner's pop-up or Bob's, and waits for Bob's tile or
 * dictionary to show the result.
 */
using System.Drawing;
using System.Windows.Forms;
using CbModel;
using Xunit;

namespace CommunityBar.Tests
{
	public class ChatTests
	{
		private static readonly Size side = new Size(150, 150);
		private MainModel alice, bob;
		private Item owners, viewers;

		public ChatTests()
		{
			Bars bars = new Bars();
			alice = bars.Bar("alice@example.com", "Alice");
			Place alicePlace = bars.Join(alice, "Lab");
			bob = bars.Bar("bob@example.com", "Bob");
			Place bobPlace = bars.Join(bob, "Lab");
			alicePlace.CreateItem("Chat");
			Bars.WaitFor(() => bobPlace.Items.Count == 1);
			owners = (Item) alicePlace.Items[0];
			viewers = (Item) bobPlace.Items[0];
		}

		private static Color Mark(Control tile)
		{
			// The background of the tile's nameLbl is the mark read here: red once a note arrives,
			// and cleared when the viewer's pop-up is opened afterwards.
			return tile.Controls.Find("nameLbl", false)[0].BackColor;
		}

		[Fact]
		public void NoteTypedByTheOwnerReachesTheViewersTileAndPopUpAndMarksItRed()
		{
			ChatItem.Tile tile = (ChatItem.Tile) viewers.Implementation.GetTile(side);
			RichTextBox viewersPopUp = (RichTextBox) viewers.GetTransientFocus(side);

			((RichTextBox) owners.GetTransientFocus(side)).Text = "Lunch at noon";

			Bars.WaitFor(() => tile.MessageText == "Lunch at noon");
			Assert.Equal("Alice", tile.OwnerName);
			Assert.Equal("Lunch at noon", viewersPopUp.Text);
			Assert.Equal(Color.Red, Mark(tile));
		}

		[Fact]
		public void PopUpOpenedLaterShowsTheNoteAndClearsTheRedMark()
		{
			ChatItem.Tile tile = (ChatItem.Tile) viewers.Implementation.GetTile(side);
			((RichTextBox) owners.GetTransientFocus(side)).Text = "Lunch at noon";
			Bars.WaitFor(() => tile.MessageText == "Lunch at noon");

			Assert.Equal("Lunch at noon", ((RichTextBox) viewers.GetTransientFocus(side)).Text);
			Assert.Equal("Lunch at noon", ((RichTextBox) owners.GetTransientFocus(side)).Text);
			Assert.NotEqual(Color.Red, Mark(tile));
		}

		[Fact]
		public void OnlyTheOwnerWritesTheNote()
		{
			string text = viewers.Key + "/text";
			// Waits until the item's text key has reached Bob's copy of the dictionary; after
			// Bob's edit, both copies must still hold the empty note.
			Bars.WaitFor(() => bob.Dictionary[text] != null);
			RichTextBox viewersPopUp = (RichTextBox) viewers.GetTransientFocus(side);

			viewersPopUp.Text = "not mine";

			Assert.True(viewersPopUp.ReadOnly);
			Assert.Equal("", bob.Dictionary[text]);
			Assert.Equal("", alice.Dictionary[text]);
		}
	}
}
