using System;
using System.Threading;
using System.Windows.Forms;
using CbModel;
using GroupLab.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CommunityBar.Tests
{
	/// <summary>
	/// Bars on one dictionary server of their own, on a free port of 127.0.0.1; what comes from the
	/// other bars is applied while WaitFor pumps this thread's messages.
	/// </summary>
	public class Bars
	{
		private DictionaryServer server = new DictionaryServer(0);

		public MainModel Bar(string email, string name)
		{
			SharedDictionary sd = new SharedDictionary();
			sd.Open("tcp://127.0.0.1:" + server.Port);
			return new MainModel(sd, email, name);
		}

		public Place Join(MainModel bar, string placeName)
		{
			Place place = new Place(bar, placeName);
			bar.Owner.SubscribePlace(place);
			return place;
		}

		public static void WaitFor(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!done())
			{
				Assert.True(DateTime.Now < end, "timed out");
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}
	}
}
