// Stand-in for the GroupLab.Networking shared dictionary client, which is outside code: a local
// copy of the server's dictionary. A write is seen at once by reads here, notifies this client's
// subscriptions and goes to the server, which forwards it to the other clients; what comes from
// them is applied on the thread that called Open (the bar's UI thread).
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;

namespace GroupLab.Networking
{
	public class SharedDictionary
	{
		private delegate void ApplyHandler(string key, object value, bool remove);

		private OrderedDictionary entries = new OrderedDictionary();
		private ArrayList subscriptions = new ArrayList();
		private string id = Guid.NewGuid().ToString("N");
		private TcpClient client;
		private Stream stream;
		private BinaryReader reader;
		private Control invoker;

		/// <summary>
		/// Connects to the server at an address such as tcp://127.0.0.1:5150 and takes its whole
		/// dictionary before it returns.
		/// </summary>
		public void Open(string url)
		{
			Uri uri = new Uri(url);
			client = new TcpClient(uri.Host, uri.Port);
			stream = client.GetStream();
			invoker = new Control();
			invoker.CreateControl();

			reader = new BinaryReader(stream);
			byte op;
			string key;
			for (byte[] value = DictionaryServer.Read(reader, out op, out key); op != DictionaryServer.END;
				value = DictionaryServer.Read(reader, out op, out key))
				entries[key] = Decode(value);

			Thread receive = new Thread(new ThreadStart(Receive));
			receive.IsBackground = true;
			receive.Start();
		}

		public void Close()
		{
			client.Close();
			invoker.Dispose();
		}

		public string Id
		{
			get { return id; }
		}

		public object this[string key]
		{
			get { return entries[key]; }
			set
			{
				DictionaryServer.Write(stream, DictionaryServer.SET, key, Encode(value));
				Apply(key, value, false);
			}
		}

		public void Remove(string key)
		{
			DictionaryServer.Write(stream, DictionaryServer.REMOVE, key, null);
			Apply(key, null, true);
		}

		internal void Subscribe(Subscription subscription)
		{
			subscriptions.Add(subscription);
			// Enumerated, since CopyTo would not keep the order in which the keys were first written.
			ArrayList present = new ArrayList();
			foreach (DictionaryEntry entry in entries)
				present.Add(entry);
			foreach (DictionaryEntry entry in present)
				subscription.Notify((string) entry.Key, entry.Value, null, SubscriptionNotification.Create);
		}

		private void Apply(string key, object value, bool remove)
		{
			bool present = entries.Contains(key);
			object previous = entries[key];
			if (remove && !present)
				return;
			if (remove)
				entries.Remove(key);
			else
				entries[key] = value;

			SubscriptionNotification reason = remove ? SubscriptionNotification.Delete
				: present ? SubscriptionNotification.Change : SubscriptionNotification.Create;
			foreach (Subscription subscription in subscriptions.ToArray())
				subscription.Notify(key, value, previous, reason);
		}

		private void Receive()
		{
			try
			{
				while (true)
				{
					byte op;
					string key;
					object value = Decode(DictionaryServer.Read(reader, out op, out key));
					invoker.BeginInvoke(new ApplyHandler(Apply),
						new object[] { key, value, op == DictionaryServer.REMOVE });
				}
			}
			catch (Exception)
			{
				// The connection or the bar has closed.
			}
		}

		private static byte[] Encode(object value)
		{
			MemoryStream bytes = new MemoryStream();
			new BinaryFormatter().Serialize(bytes, value);
			return bytes.ToArray();
		}

		private static object Decode(byte[] value)
		{
			return value == null ? null : new BinaryFormatter().Deserialize(new MemoryStream(value));
		}
	}

	[Serializable]
	public class Map : Hashtable
	{
		public Map()
		{
		}

		protected Map(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
