/*
 * Checks that a Place made earlier by Bob's bar for "Lab" lists Alice as its one online person
 * once her bar joins.
 */
using CbModel;
using Xunit;

namespace CommunityBar.Tests
{
	public class StartTests
	{
		[Fact]
		public void OwnerWhoJoinsAPlaceIsAnOnlineMemberAsAnotherBarSees()
		{
			Bars bars = new Bars();
			// Bob's Place is constructed directly, without Join.
			Place seenByBob = new Place(bars.Bar("bob@example.com", "Bob"), "Lab");

			bars.Join(bars.Bar("alice@example.com", "Alice"), "Lab");

			Bars.WaitFor(() => seenByBob.People.Count == 1);
			Person alice = (Person) seenByBob.People[0];
			Assert.Equal("Alice", alice.ToString());
			Assert.Equal("Online", alice.Status);
		}
	}
}
