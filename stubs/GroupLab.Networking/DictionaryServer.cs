// Stand-in for the GroupLab.Networking dictionary server, which is outside code: it keeps the
// shared dictionary, sends a new client all of it in the order the keys were first written, and
// forwards each write and remove to the other clients. Values travel as the clients encoded them.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GroupLab.Networking
{
	public class DictionaryServer
	{
		internal const byte SET = 1, REMOVE = 2, END = 3;

		private OrderedDictionary entries = new OrderedDictionary();
		private ArrayList clients = new ArrayList();
		private TcpListener listener;

		public static void Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.WriteLine("usage: DictionaryServer.exe PORT");
				return;
			}
			DictionaryServer server = new DictionaryServer(int.Parse(args[0]));
			Console.WriteLine("dictionary server on tcp://127.0.0.1:" + server.Port);
			Thread.Sleep(Timeout.Infinite);
		}

		public DictionaryServer(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Thread accept = new Thread(new ThreadStart(Accept));
			accept.IsBackground = true;
			accept.Start();
		}

		public int Port
		{
			get { return ((IPEndPoint) listener.LocalEndpoint).Port; }
		}

		private void Accept()
		{
			while (true)
			{
				Stream client;
				try
				{
					client = listener.AcceptTcpClient().GetStream();
				}
				catch (Exception)
				{
					return;
				}
				lock (this)
				{
					foreach (DictionaryEntry entry in entries)
						Write(client, SET, (string) entry.Key, (byte[]) entry.Value);
					Write(client, END, "", null);
					clients.Add(client);
				}
				Thread serve = new Thread(new ParameterizedThreadStart(Serve));
				serve.IsBackground = true;
				serve.Start(client);
			}
		}

		private void Serve(object client)
		{
			BinaryReader reader = new BinaryReader((Stream) client);
			try
			{
				while (true)
				{
					byte op;
					string key;
					byte[] value = Read(reader, out op, out key);
					lock (this)
					{
						if (op == SET)
							entries[key] = value;
						else
							entries.Remove(key);
						foreach (Stream other in clients)
						{
							if (other == client)
								continue;
							try
							{
								Write(other, op, key, value);
							}
							catch (IOException)
							{
								// That client's own reader drops it.
							}
						}
					}
				}
			}
			catch (IOException)
			{
			}
			finally
			{
				lock (this)
					clients.Remove(client);
				((Stream) client).Close();
			}
		}

		/// <summary>
		/// One frame: operation, key, then the value's length (-1 for none) and bytes.
		/// </summary>
		internal static void Write(Stream stream, byte op, string key, byte[] value)
		{
			MemoryStream frame = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(frame);
			writer.Write(op);
			writer.Write(key);
			writer.Write(value == null ? -1 : value.Length);
			if (value != null)
				writer.Write(value);
			stream.Write(frame.GetBuffer(), 0, (int) frame.Length);
		}

		internal static byte[] Read(BinaryReader reader, out byte op, out string key)
		{
			op = reader.ReadByte();
			key = reader.ReadString();
			int length = reader.ReadInt32();
			return length < 0 ? null : reader.ReadBytes(length);
		}
	}
}
