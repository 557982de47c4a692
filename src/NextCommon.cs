/*
 * Adds a one-byte channel tag to outgoing Steam networking messages and strips it from incoming
 * ones. SendSocket appends the channel id as the last byte and sends through
 * SteamNetworkingSockets. ProcessMessage copies a received native message into managed memory,
 * releases it, and splits off that same trailing byte as the channel.
 */
using Mirror;
using Steamworks;
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public abstract class NextCommon
{
    protected const int MAX_MESSAGES = 256;

    protected EResult SendSocket(HSteamNetConnection conn, byte[] data, int channelId)
    {
        // Resizing makes a new array, so the caller's buffer is left as it was. For example, a
        // 10-byte payload on channel 1 is sent as 11 bytes ending in 1.
        Array.Resize(ref data, data.Length + 1);
        data[data.Length - 1] = (byte)channelId;

        // Pinning stops the garbage collector from moving the array while native code reads
        // through dataPtr.
        var dataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
        IntPtr dataPtr = dataHandle.AddrOfPinnedObject();

        // Only Channels.Unreliable is sent unreliably; every other channel id is sent reliably.
        int sendFlags = channelId == Channels.Unreliable ? Constants.k_nSteamNetworkingSend_Unreliable : Constants.k_nSteamNetworkingSend_Reliable;

        EResult result = SteamNetworkingSockets.SendMessageToConnection(conn, dataPtr, (uint)data.Length, sendFlags, out _);
        if (result != EResult.k_EResultOK) Debug.LogWarning($"Send issue: {result}");

        dataHandle.Free();
        return result;
    }

    protected (byte[], int) ProcessMessage(IntPtr ptrs)
    {
        SteamNetworkingMessage_t steamNetworkingMessage = Marshal.PtrToStructure<SteamNetworkingMessage_t>(ptrs);
        if (steamNetworkingMessage.m_cbSize <= 0)
        {
            NativeMethods.SteamAPI_SteamNetworkingMessage_t_Release(ptrs);
            return (Array.Empty<byte>(), Channels.Reliable);
        }

        byte[] managedArray = new byte[steamNetworkingMessage.m_cbSize];
        Marshal.Copy(steamNetworkingMessage.m_pData, managedArray, 0, steamNetworkingMessage.m_cbSize);
        // The copy must happen before release, because m_pData points into the native message.
        NativeMethods.SteamAPI_SteamNetworkingMessage_t_Release(ptrs);

        // For an 11-byte message, byte 10 is the channel and the first 10 bytes are the payload.
        int channel = managedArray[managedArray.Length - 1];
        Array.Resize(ref managedArray, managedArray.Length - 1);

        return (managedArray, channel);
    }
}
