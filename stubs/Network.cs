// Stands in for the engine's networking (not rebuilt): a server whose clients the host connects, calls and disconnects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
	public enum RPCMode { Server, Others, OthersBuffered, All, AllBuffered }
	public enum NetworkConnectionError { NoError = 0 }

	public struct NetworkPlayer
	{
		string ip;
		int portNumber;
		internal NetworkPlayer(string ip, int port) { this.ip = ip; portNumber = port; }
		public string ipAddress { get { return ip; } }
		public int port { get { return portNumber; } }
	}

	public struct NetworkViewID
	{
		internal int id;
		internal NetworkPlayer ownerPlayer;
		public NetworkPlayer owner { get { return ownerPlayer; } }
		public override string ToString() { return "ViewID " + id; }
	}

	public sealed class NetworkView : Behaviour
	{
		public NetworkViewID viewID;

		// Records "<method> <args...>"; nothing is sent anywhere.
		public void RPC(string name, RPCMode mode, params object[] args)
		{
			string line = name;
			foreach (object a in args)
			{
				if (a is Vector3) { Vector3 v = (Vector3)a; line += " " + Engine.Num(v.x) + "," + Engine.Num(v.y) + "," + Engine.Num(v.z); }
				else if (a is float) line += " " + Engine.Num((float)a);
				else line += " " + a;
			}
			Network.sentRPCs.Add(line);
		}
	}

	public static class Network
	{
		static List<NetworkPlayer> clients = new List<NetworkPlayer>();
		static int lastViewId, lastClientViewId, serverPort;
		public static List<string> sentRPCs = new List<string>();
		public static string incomingPassword = "";

		public static NetworkPlayer[] connections { get { return clients.ToArray(); } }
		/// <summary>
		/// A fixed loopback address with the server port here, where Unity reports the machine's
		/// own address.
		/// </summary>
		public static NetworkPlayer player { get { return new NetworkPlayer("127.0.0.1", serverPort); } }
		/// <summary>
		/// Always false in this stub; Unity checks the machine's network interfaces for a public
		/// address.
		/// </summary>
		public static bool HavePublicAddress() { return false; }

		/// <summary>
		/// Opens no socket here and ignores the connection limit and the NAT flag; only the port is
		/// kept, and OnServerInitialized is broadcast at once.
		/// </summary>
		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			serverPort = listenPort;
			Engine.Broadcast("OnServerInitialized", null);
			return NetworkConnectionError.NoError;
		}

		public static void Disconnect() { clients.Clear(); serverPort = 0; }
		public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification) { clients.Remove(target); }
		/// <summary>
		/// Does nothing in this stub, while Unity removes that player's buffered RPCs.
		/// </summary>
		public static void RemoveRPCs(NetworkPlayer playerToRemove) { }

		public static NetworkViewID AllocateViewID()
		{
			NetworkViewID id = new NetworkViewID();
			id.id = ++lastViewId;
			id.ownerPlayer = player;
			return id;
		}

		// ---- host side ----

		public static void ClientConnect(string ip)
		{
			NetworkPlayer p = new NetworkPlayer(ip, 50000 + clients.Count);
			clients.Add(p);
			Engine.Broadcast("OnPlayerConnected", p);
		}

		public static void ClientDisconnect(string ip)
		{
			int i = clients.FindIndex(p => p.ipAddress == ip);
			if (i < 0) return;
			NetworkPlayer gone = clients[i];
			clients.RemoveAt(i);
			Engine.Broadcast("OnPlayerDisconnected", gone);
		}

		// Calls the [RPC] method on every behaviour of the active objects that have a NetworkView.
		public static void ClientRPC(string ip, string method, params string[] args)
		{
			NetworkViewID sender = new NetworkViewID();
			sender.id = ++lastClientViewId;
			sender.ownerPlayer = new NetworkPlayer(ip, 0);
			foreach (NetworkPlayer p in clients) if (p.ipAddress == ip) sender.ownerPlayer = p;
			foreach (Object o in Object.FindObjectsOfType(typeof(NetworkView)))
				foreach (Component c in ((NetworkView)o).gameObject.GetComponents<MonoBehaviour>())
				{
					MethodInfo m = Engine.FindMethod(c.GetType(), method, true);
					if (m == null || !m.IsDefined(typeof(RPC), false)) continue;
					ParameterInfo[] ps = m.GetParameters();
					object[] values = new object[ps.Length];
					int next = 0;
					for (int i = 0; i < ps.Length; i++)
						values[i] = ps[i].ParameterType == typeof(NetworkViewID) ? sender : Parse(next < args.Length ? args[next++] : "", ps[i].ParameterType);
					Engine.Invoke(c, m, values);
				}
		}

		static object Parse(string s, Type t)
		{
			CultureInfo inv = CultureInfo.InvariantCulture;
			if (t == typeof(int)) return int.Parse(s, inv);
			if (t == typeof(float)) return float.Parse(s, inv);
			if (t == typeof(bool)) return bool.Parse(s);
			if (t == typeof(Vector3))
			{
				string[] p = s.Split(',');
				return new Vector3(float.Parse(p[0], inv), float.Parse(p[1], inv), float.Parse(p[2], inv));
			}
			return s;
		}

		internal static void Reset() { clients.Clear(); sentRPCs.Clear(); lastViewId = lastClientViewId = serverPort = 0; incomingPassword = ""; }
	}
}
