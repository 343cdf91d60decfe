// Stand-in for SocketIO for Unity (namespace SocketIO): SocketIOComponent and SocketIOEvent as SocketManager uses
// them, handing on to the socket.io client library SocketIOClient. The server is the setting CHAT_SERVER_URL
// (default http://127.0.0.1:4567). Events arrive on the library's threads; they are queued and handed to the
// handlers on the main thread in Update. "connect"/"disconnect" are raised locally when the link opens or drops.
// IsConnected is the flag set by Connect() and Close(), not the link's state.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace SocketIO
{
	public class SocketIOEvent
	{
		public string name;
		public JSONObject data;

		public SocketIOEvent(string name, JSONObject data) { this.name = name; this.data = data; }

		public override string ToString() => string.Format("[SocketIOEvent: name={0}, data={1}]", name, data);
	}

	public class SocketIOComponent : MonoBehaviour
	{
		public string url = Environment.GetEnvironmentVariable("CHAT_SERVER_URL") ?? "http://127.0.0.1:4567";
		public bool autoConnect = true;

		bool connected;
		SocketIOClient.SocketIO client;
		CancellationTokenSource connecting;
		readonly Queue<SocketIOEvent> queue = new Queue<SocketIOEvent>();
		readonly Dictionary<string, List<Action<SocketIOEvent>>> handlers = new Dictionary<string, List<Action<SocketIOEvent>>>();

		public bool IsConnected { get { return connected; } }

		void Start()
		{
			if (autoConnect) Connect();
		}

		public void Connect()
		{
			connected = true;
			Drop();
			var c = new SocketIOClient.SocketIO(new Uri(url));
			c.OnConnected += (s, e) => Enqueue(c, "connect", null);
			c.OnDisconnected += (s, reason) => Enqueue(c, "disconnect", null);
			c.OnReconnectAttempt += (s, n) => Enqueue(c, null, null); // only the check below
			c.OnAny((ev, ctx) =>
			{
				JSONObject data = null;
				try { data = JSONObject.From(ctx.GetValue<JsonElement>(0)); } catch (Exception) { } // no payload
				Enqueue(c, ev, data);
				return Task.CompletedTask;
			});
			client = c;
			connecting = new CancellationTokenSource();
			Watch(c.ConnectAsync(connecting.Token), "connect");
		}

		// as with the plugin, closing a live link raises "disconnect"
		public void Close()
		{
			connected = false;
			if (client != null && client.Connected) Enqueue(client, "disconnect", null);
			Drop();
		}

		public void On(string ev, Action<SocketIOEvent> callback)
		{
			if (!handlers.ContainsKey(ev)) handlers[ev] = new List<Action<SocketIOEvent>>();
			handlers[ev].Add(callback);
		}

		// the payload goes as one JSON object; lost when there is no link, as with the plugin
		public void Emit(string ev, JSONObject data)
		{
			if (client == null || !client.Connected) return;
			Watch(client.EmitAsync(ev, new object[] { JsonDocument.Parse(data.ToString()).RootElement }), "emit " + ev);
		}

		void Update()
		{
			while (true)
			{
				SocketIOEvent e;
				lock (queue) { if (queue.Count == 0) break; e = queue.Dequeue(); }
				List<Action<SocketIOEvent>> list;
				if (!handlers.TryGetValue(e.name, out list)) continue;
				foreach (var h in list.ToArray())
				{
					try { h(e); }
					catch (Exception x) { Debug.Log("[SocketIO] handler of " + e.name + " failed: " + x); }
				}
			}
		}

		void OnDestroy()
		{
			connected = false;
			Drop();
		}

		// events of a client that was closed or replaced are dropped; a component removed without
		// OnDestroy (the test host's reset) ends its client at the client's next event
		void Enqueue(SocketIOClient.SocketIO from, string ev, JSONObject data)
		{
			lock (queue)
			{
				if (this == null && client == from) Drop();
				if (client == from && ev != null) queue.Enqueue(new SocketIOEvent(ev, data));
			}
		}

		void Drop()
		{
			var c = client;
			client = null;
			if (c == null) return;
			connecting.Cancel();
			c.DisconnectAsync().ContinueWith(t => c.Dispose());
		}

		static void Watch(Task t, string what)
		{
			t.ContinueWith(x => Debug.Log("[SocketIO] " + what + " failed: " + x.Exception.GetBaseException().Message), TaskContinuationOptions.OnlyOnFaulted);
		}
	}
}
