// Stand-in for the GroupLab.Networking subscription, which is outside code. Once enabled it
// reports a Create for every key of its dictionary that matches the pattern, then each later
// Create, Change or Delete until it is disabled. In a pattern, ? stands for one segment of one
// or more characters other than / and ., and * for any rest of the key.
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace GroupLab.Networking
{
	public enum SubscriptionNotification
	{
		Create,
		Change,
		Delete
	}

	public delegate void SubscriptionEventHandler(object sender, SubscriptionEventArgs e);

	public class SubscriptionEventArgs : EventArgs
	{
		public SubscriptionEventArgs(string path, object value, object previousValue,
			SubscriptionNotification reason)
		{
			Path = path;
			Value = value;
			PreviousValue = previousValue;
			Reason = reason;
		}

		public string Path { get; private set; }
		public object Value { get; private set; }
		public object PreviousValue { get; private set; }
		public SubscriptionNotification Reason { get; private set; }
	}

	public class Subscription : ISupportInitialize
	{
		private Regex match;

		public event SubscriptionEventHandler Notified;

		public SharedDictionary Dictionary { get; set; }
		public string Pattern { get; set; }
		public bool Enabled { get; set; }

		public void BeginInit()
		{
		}

		public void EndInit()
		{
			if (!Enabled)
				return;
			match = new Regex("^" + Regex.Escape(Pattern).Replace(@"\?", "[^/.]+").Replace(@"\*", ".*") + "$");
			Dictionary.Subscribe(this);
		}

		internal void Notify(string key, object value, object previous, SubscriptionNotification reason)
		{
			if (Enabled && match.IsMatch(key) && Notified != null)
				Notified(this, new SubscriptionEventArgs(key, value, previous, reason));
		}
	}
}
