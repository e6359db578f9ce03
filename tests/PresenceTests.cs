/*
 * Tests the presence item shared between bars in one place. The constructor has Alice's bar and
 * Bob's bar join "Lab", and Alice creates a presence item; "owners" is her copy and "viewers" is
 * the copy Bob's bar receives. The tests switch items on and off through the owner's copy and then
 * poll the viewer's copy with Bars.WaitFor, because changes reach other bars asynchronously. xUnit
 * builds a fresh instance for each test, so every test starts from a new pair of bars.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CbModel;
using PresenceItem;
using Xunit;

namespace CommunityBar.Tests
{
	public class PresenceTests
	{
		/// <summary>
		/// Size passed to every GetTile and GetTransientFocus call except the name test.
		/// </summary>
		private static readonly Size side = new Size(172, 144);
		private Bars bars = new Bars();
		private PresenceItem.PresenceItem owners, viewers;

		public PresenceTests()
		{
			Place alicePlace = bars.Join(bars.Bar("alice@example.com", "Alice"), "Lab");
			Place bobPlace = bars.Join(bars.Bar("bob@example.com", "Bob"), "Lab");
			alicePlace.CreateItem("Presence");
			// Bob's copy of the item arrives asynchronously, so the constructor waits before it
			// reads Items[0].
			Bars.WaitFor(() => bobPlace.Items.Count == 1);
			owners = (PresenceItem.PresenceItem) ((Item) alicePlace.Items[0]).Implementation;
			viewers = (PresenceItem.PresenceItem) ((Item) bobPlace.Items[0]).Implementation;
		}

		/// <summary>
		/// Waits until video is active on this copy and its view shows a decoded frame, then
		/// returns that view.
		/// </summary>
		private static PictureBox FrameShownBy(PresenceItem.PresenceItem presence)
		{
			Bars.WaitFor(() => presence.IsActive("video"));
			PictureBox view = (PictureBox) ((VideoItem) presence.ActiveItems["video"]).GetTransientFocus(side);
			// The camera's frames are drawn on a light blue ground; an undecoded frame stays blank.
			Bars.WaitFor(() => view.Image != null && ((Bitmap) view.Image).GetPixel(2, 2).B > 180);
			return view;
		}

		[Fact]
		public void VideoSwitchedOnByTheOwnerReachesViewersWithDecodedFrames()
		{
			owners.ActivateItem("video");

			FrameShownBy(viewers);
			Place latePlace = bars.Join(bars.Bar("carol@example.com", "Carol"), "Lab");
			// Carol's item is read right after Join with no wait.
			PresenceItem.PresenceItem lateViewers = (PresenceItem.PresenceItem) ((Item) latePlace.Items[0]).Implementation;
			Assert.True(lateViewers.IsActive("name"));
			FrameShownBy(lateViewers);
			owners.StopItem();
		}

		[Fact]
		public void ViewersWindowsOpenedBeforeTheVideoStayCurrentAndTheirClicksSendNothing()
		{
			viewers.SeparateItem();
			ComboBox choices = (ComboBox) viewers.GetTransientFocus(side).Controls.Find("itemSelectBox", false)[0];
			owners.ActivateItem("video");

			PictureBox view = FrameShownBy(viewers);
			Assert.Contains("video", choices.Items.Cast<string>());
			Image shown = view.Image;
			// OnClick is protected, so reflection raises the click on the viewer's picture box.
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { EventArgs.Empty });
			Bars.WaitFor(() => view.Image != shown);
			// The frame it replaced is freed.
			Assert.Throws<ArgumentException>(() => shown.Width);
			owners.StopItem();
		}

		[Fact]
		public void CurrentItemChangesOnlyToActiveOnesAndFallsBackToTheNameWhenSwitchedOff()
		{
			Control tile = owners.GetTile(side);
			owners.ChangeCurrentItem("video");
			// Video is not active yet, so the change is ignored and "name" stays current.
			Assert.Equal("name", owners.CurrentItem);

			owners.ActivateItem("video");
			owners.ChangeCurrentItem("video");
			Assert.Equal("video", owners.CurrentItem);
			Assert.IsType<PictureBox>(tile.Controls[0]);

			owners.DeActivateItem("video");
			Assert.Equal("name", owners.CurrentItem);
			Assert.IsType<Label>(tile.Controls[0]);
			// Waits until the switch-off also reaches Bob's bar.
			Bars.WaitFor(() => !viewers.IsActive("video"));
		}

		[Fact]
		public void NameShowsTheOwnersNameAndEmailOnEveryBar()
		{
			Control view = ((NameItem) viewers.ActiveItems["name"]).GetTransientFocus(new Size(150, 150));

			Assert.Equal("Alice", view.Controls[0].Text);
			Assert.Equal("alice@example.com", view.Controls[1].Text);
			Assert.Equal("Alice", owners.GetTile(side).Controls[0].Text);
		}
	}
}
