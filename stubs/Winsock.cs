// Stand-in for Winsock (ws2_32) over this machine's sockets. A SOCKET is a small key of a table of
// System.Net.Sockets.Socket, so it fits a 4-byte field; failures return -1 (SOCKET_ERROR). connect
// takes the host name and port and resolves the name itself (gethostbyname and sockaddr_in folded in).
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.InteropServices;

internal unsafe partial class Module1 {
    static readonly Dictionary<uint, Socket> sockets = new Dictionary<uint, Socket>();
    static uint lastSocket;

    internal static uint socket(int af, int type, int protocol) {
        sockets[++lastSocket] = new Socket((AddressFamily)af, (SocketType)type, (ProtocolType)protocol);
        return lastSocket;
    }

    static Socket SocketOf(uint s) => sockets.TryGetValue(s, out Socket socket) ? socket : throw new SocketException(10038);

    internal static int connect(uint s, sbyte* name, ushort port) {
        try {
            SocketOf(s).Connect(new string(name), port);
            return 0;
        } catch (SocketException) {
            return -1;
        }
    }

    internal static int send(uint s, sbyte* buf, int len, int flags) {
        byte[] bytes = new byte[len];

        Marshal.Copy((IntPtr)buf, bytes, 0, len);
        try {
            return SocketOf(s).Send(bytes, (SocketFlags)flags);
        } catch (SocketException) {
            return -1;
        }
    }

    internal static int recv(uint s, sbyte* buf, int len, int flags) {
        byte[] bytes = new byte[len];

        try {
            int count = SocketOf(s).Receive(bytes, (SocketFlags)flags);

            Marshal.Copy(bytes, 0, (IntPtr)buf, count);
            return count;
        } catch (SocketException) {
            return -1;
        }
    }

    internal static int closesocket(uint s) {
        if (!sockets.TryGetValue(s, out Socket socket)) {
            return -1;
        }
        sockets.Remove(s);
        socket.Close();
        return 0;
    }
}
