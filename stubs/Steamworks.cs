// Stand-in for Steamworks.NET: one local Steam user, lobbies kept in memory, and sockets that keep each message
// sent on a connection until it is received there. Nothing leaves the process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Steamworks
{
    public enum EResult { k_EResultOK = 1 }
    public enum ELobbyType { k_ELobbyTypePrivate, k_ELobbyTypeFriendsOnly, k_ELobbyTypePublic, k_ELobbyTypeInvisible }

    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) => m_SteamID = id;
        public static explicit operator ulong(CSteamID id) => id.m_SteamID;
    }

    public struct SteamAPICall_t { public ulong m_SteamAPICall; }
    public struct LobbyCreated_t { public EResult m_eResult; public ulong m_ulSteamIDLobby; }

    public struct HSteamNetConnection
    {
        public uint m_HSteamNetConnection;
        public HSteamNetConnection(uint value) => m_HSteamNetConnection = value;
    }

    public struct SteamNetworkingMessage_t
    {
        public IntPtr m_pData;
        public int m_cbSize;
        public HSteamNetConnection m_conn;
        public int m_nFlags;
    }

    public static class Constants
    {
        public const int k_nSteamNetworkingSend_Unreliable = 0;
        public const int k_nSteamNetworkingSend_Reliable = 8;
    }

    public static class SteamAPI
    {
        // Starts the stand-in anew: no lobby, no callback, no message waiting.
        public static bool Init()
        {
            CallbackDispatcher.handlers.Clear();
            SteamMatchmaking.lobbies.Clear();
            SteamNetworkingSockets.inbox.Clear();
            // Always reports success here; Steam's Init returns false when no Steam client is
            // running.
            return true;
        }
    }

    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        public static Callback<T> Create(DispatchDelegate func)
        {
            CallbackDispatcher.handlers.Add(func);
            return new Callback<T>();
        }
    }

    public static class CallbackDispatcher
    {
        internal static readonly List<Delegate> handlers = new();

        internal static void Raise<T>(T param)
        {
            foreach (Callback<T>.DispatchDelegate handler in handlers.OfType<Callback<T>.DispatchDelegate>().ToArray()) handler(param);
        }
    }

    public static class SteamMatchmaking
    {
        internal static readonly Dictionary<ulong, List<CSteamID>> lobbies = new();
        private const ulong localUser = 76561197960265729;

        // The local user makes the lobby and is its first member; the callback comes at once.
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            ulong lobby = 109775240000000001 + (ulong)lobbies.Count;
            lobbies[lobby] = new List<CSteamID> { new CSteamID(localUser) };
            // Steamworks.NET delivers this result only later, from SteamAPI.RunCallbacks, and it
            // may be a failure; here it is always success.
            CallbackDispatcher.Raise(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = lobby });
            return new SteamAPICall_t { m_SteamAPICall = lobby };
        }

        /// <summary>
        /// A lobby not made here throws KeyNotFoundException; Steam gives 0 for a lobby the user is
        /// not in.
        /// </summary>
        public static int GetNumLobbyMembers(CSteamID steamIDLobby) => lobbies[steamIDLobby.m_SteamID].Count;

        public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember) =>
            lobbies.GetValueOrDefault(steamIDLobby.m_SteamID)?.ElementAtOrDefault(iMember) ?? default;

        // The stand-in's own: another Steam user joins the lobby. Returns that user's id.
        public static CSteamID JoinAsAnotherUser(CSteamID steamIDLobby)
        {
            List<CSteamID> members = lobbies[steamIDLobby.m_SteamID];
            members.Add(new CSteamID(localUser + (ulong)members.Count));
            return members[^1];
        }
    }

    public static class SteamNetworkingSockets
    {
        internal static readonly Dictionary<uint, Queue<IntPtr>> inbox = new();
        private static long sent;

        // Keeps a native copy of the bytes, with the send flags, until the connection receives it.
        public static EResult SendMessageToConnection(HSteamNetConnection hConn, IntPtr pData, uint cbData, int nSendFlags, out long pOutMessageNumber)
        {
            var message = new SteamNetworkingMessage_t { m_pData = Marshal.AllocHGlobal((int)cbData), m_cbSize = (int)cbData, m_conn = hConn, m_nFlags = nSendFlags };
            byte[] bytes = new byte[cbData];
            if (cbData > 0) Marshal.Copy(pData, bytes, 0, bytes.Length);
            Marshal.Copy(bytes, 0, message.m_pData, bytes.Length);
            IntPtr native = Marshal.AllocHGlobal(Marshal.SizeOf<SteamNetworkingMessage_t>());
            Marshal.StructureToPtr(message, native, false);
            if (!inbox.ContainsKey(hConn.m_HSteamNetConnection)) inbox[hConn.m_HSteamNetConnection] = new Queue<IntPtr>();
            inbox[hConn.m_HSteamNetConnection].Enqueue(native);
            pOutMessageNumber = ++sent;
            return EResult.k_EResultOK;
        }

        public static int ReceiveMessagesOnConnection(HSteamNetConnection hConn, IntPtr[] ppOutMessages, int nMaxMessages)
        {
            int count = 0;
            if (inbox.TryGetValue(hConn.m_HSteamNetConnection, out Queue<IntPtr> queue))
                while (count < nMaxMessages && queue.Count > 0) ppOutMessages[count++] = queue.Dequeue();
            return count;
        }
    }

    public static class NativeMethods
    {
        public static void SteamAPI_SteamNetworkingMessage_t_Release(IntPtr self)
        {
            Marshal.FreeHGlobal(Marshal.PtrToStructure<SteamNetworkingMessage_t>(self).m_pData);
            Marshal.FreeHGlobal(self);
        }
    }
}
