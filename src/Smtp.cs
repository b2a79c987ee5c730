using System;
using System.Runtime.InteropServices;
using System.Text;
using static ECSmtp.CSmtpError;

// Fields at the offsets InlineMembers.cs reads; free: +0, +176..199, +280..287, +356.
[StructLayout(LayoutKind.Sequential, Size = 372)]
internal struct CSmtp {
    // name +0, mail +24
    [StructLayout(LayoutKind.Sequential, Size = 48)]
    internal struct Recipient { }
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ECSmtp {
    internal enum CSmtpError {
        CSMTP_NO_ERROR = 0,
        WSA_INVALID_SOCKET = 100, WSA_CONNECT, WSA_SEND, WSA_RECV, CONNECTION_CLOSED,
        SERVER_NOT_READY = 200, COMMAND_EHLO, LOGIN_NOT_SUPPORTED, BAD_LOGIN_PASS, COMMAND_QUIT
    }
}

internal enum SMTP_SECURITY_TYPE { NO_SECURITY, USE_TLS, USE_SSL, DO_NOT_SET }

internal enum CSmptXPriority { XPRIORITY_HIGH = 2, XPRIORITY_NORMAL = 3, XPRIORITY_LOW = 4 }

// A C++ `throw ECSmtp(...)` as it reaches managed code, carrying the ECSmtp value.
internal class SmtpException : Exception {
    internal readonly ECSmtp Value;
    internal readonly ECSmtp.CSmtpError Error;

    internal unsafe SmtpException(ECSmtp value) : base("CSmtp error " + (ECSmtp.CSmtpError)(*(int*)&value)) {
        Value = value;
        Error = (ECSmtp.CSmtpError)(*(int*)&value);
    }
}

internal unsafe partial class Module1 {
    static readonly int[] SmtpStrings = { 4, 28, 52, 76, 100, 124, 148, 200, 224, 248 };

    static SmtpException SmtpError(ECSmtp.CSmtpError error) {
        ECSmtp value;

        SmtpErrorConstruct(&value, error);
        return new SmtpException(value);
    }

    // Zeroed first: vectors empty, no OpenSSL handles, NO_SECURITY, no read receipt, not connected.
    internal static CSmtp* SmtpConstruct(CSmtp* a) {
        for (int offset = 0; offset < 372; offset += 4) {
            *(int*)((nint)a + offset) = 0;
        }
        foreach (int offset in SmtpStrings) {
            StringTidy((std.co*)((nint)a + offset), false, 0u);
        }
        *(int*)((nint)a + 288) = -1;
        *(ushort*)((nint)a + 272) = 25;
        *(int*)((nint)a + 276) = (int)CSmptXPriority.XPRIORITY_NORMAL;

        fixed (byte* host = Encoding.ASCII.GetBytes(System.Net.Dns.GetHostName() + "\0")) {
            SmtpSetLocalHostName(a, (sbyte*)host);
        }
        return a;
    }

    // A failed QUIT does not escape the destructor; the socket is closed all the same.
    internal static void SmtpDestroy(CSmtp* a) {
        try {
            SmtpDisconnectRemoteServer(a);
        } catch (SmtpException) {
            closesocket((uint)*(int*)((nint)a + 288));
            *(int*)((nint)a + 288) = -1;
        }
        RecipientVectorTidy((std.ml*)((nint)a + 296));
        RecipientVectorTidy((std.ml*)((nint)a + 308));
        RecipientVectorTidy((std.ml*)((nint)a + 320));
        StringVectorTidy((std.mn*)((nint)a + 332));
        StringVectorTidy((std.mn*)((nint)a + 344));

        foreach (int offset in SmtpStrings) {
            StringTidy((std.co*)((nint)a + offset), true, 0u);
        }
        SmtpCleanupOpenSSL(a);
    }

    // flags bit 0 also deletes it, as a scalar deleting destructor does.
    internal static void RecipientDestroy(CSmtp.Recipient* a, uint flags) {
        StringTidy((std.co*)((nint)a + 24), true, 0u);
        StringTidy((std.co*)a, true, 0u);

        if ((flags & 1u) != 0u) {
            delete(a);
        }
    }

    static void SmtpAddTo(CSmtp* a, int offset, sbyte* mail, sbyte* name) {
        CSmtp.Recipient recipient;
        std.mm end;
        std.ml* list = (std.ml*)((nint)a + offset);
        std.co* text = (std.co*)&recipient;

        StringTidy(text, false, 0u);
        StringTidy(text + 1, false, 0u);
        StringAssign(text + 1, mail);

        if (name != null) {
            StringAssign(text, name);
        }
        RecipientVectorEnd(list, &end);
        RecipientVectorInsert(list, &end, *(std.ly*)&end, &recipient);
        RecipientDestroy(&recipient, 0u);
    }

    internal static void SmtpAddRecipient(CSmtp* a, sbyte* mail, sbyte* name) => SmtpAddTo(a, 296, mail, name);

    internal static void SmtpAddCCRecipient(CSmtp* a, sbyte* mail, sbyte* name) => SmtpAddTo(a, 308, mail, name);

    internal static void SmtpAddBCCRecipient(CSmtp* a, sbyte* mail, sbyte* name) => SmtpAddTo(a, 320, mail, name);

    internal static void SmtpAddMsgLine(CSmtp* a, sbyte* text) {
        std.co line;
        std.mk end;
        std.mn* lines = (std.mn*)((nint)a + 344);

        StringTidy(&line, false, 0u);
        StringAssign(&line, text);
        StringVectorEnd(lines, &end);
        StringVectorInsert(lines, &end, *(std.lx*)&end, &line);
        StringTidy(&line, true, 0u);
    }

    /// <summary>
    /// Sends command (null: only reads, as for the greeting), then reads the reply a byte at a time:
    /// "ddd-" lines go on until a "ddd " (or bare "ddd") line, whose code must be expected, else error.
    /// </summary>
    static void SmtpCommand(CSmtp* a, string command, int expected, ECSmtp.CSmtpError error) {
        uint socket = (uint)*(int*)((nint)a + 288);
        sbyte* line = stackalloc sbyte[513];

        if (command != null) {
            fixed (byte* bytes = Encoding.ASCII.GetBytes(command)) {
                if (send(socket, (sbyte*)bytes, command.Length, 0) != command.Length) {
                    throw SmtpError(WSA_SEND);
                }
            }
        }
        // An over-long line is cut at 511 bytes.
        for (int length = 0; ; length = line[length] == '\n' ? 0 : Math.Min(length + 1, 511)) {
            int count = recv(socket, line + length, 1, 0);

            if (count != 1) {
                throw SmtpError(count == 0 ? CONNECTION_CLOSED : WSA_RECV);
            }
            if (line[length] == '\n' && length >= 3 && line[3] != '-') {
                if ((line[0] - '0') * 100 + (line[1] - '0') * 10 + line[2] - '0' != expected) {
                    throw SmtpError(error);
                }
                return;
            }
        }
    }

    static string SmtpBase64(CSmtp* a, int offset) {
        byte* bytes = CharToUnsignedChar(StringPtr((std.co*)((nint)a + offset)));
        byte[] data = new byte[*(int*)((nint)a + offset + 16)];

        Marshal.Copy((IntPtr)bytes, data, 0, data.Length);
        delete(bytes);
        return Convert.ToBase64String(data) + "\r\n";
    }

    /// <summary>
    /// To the server (+248) and port (+272) SmtpSetSMTPServer stored: 220, EHLO 250, then when +274 is
    /// set AUTH LOGIN 334, login 334, password 235. A failure closes the socket and throws.
    /// </summary>
    internal static void SmtpConnectRemoteServer(CSmtp* a) {
        uint handle = socket(2, 1, 6);

        if (handle == 0xFFFFFFFFu) {
            throw SmtpError(WSA_INVALID_SOCKET);
        }
        *(int*)((nint)a + 288) = (int)handle;

        try {
            if (connect(handle, StringPtr((std.co*)((nint)a + 248)), *(ushort*)((nint)a + 272)) != 0) {
                throw SmtpError(WSA_CONNECT);
            }
            SmtpCommand(a, null, 220, SERVER_NOT_READY);
            SmtpCommand(a, "EHLO " + new string(StringPtr((std.co*)((nint)a + 4))) + "\r\n", 250, COMMAND_EHLO);

            if (*(bool*)((nint)a + 274)) {
                SmtpCommand(a, "AUTH LOGIN\r\n", 334, LOGIN_NOT_SUPPORTED);
                SmtpCommand(a, SmtpBase64(a, 200), 334, BAD_LOGIN_PASS);
                SmtpCommand(a, SmtpBase64(a, 224), 235, BAD_LOGIN_PASS);
            }
        } catch {
            closesocket(handle);
            *(int*)((nint)a + 288) = -1;
            throw;
        }
        *(byte*)((nint)a + 292) = 1;
    }

    // The connected flag is cleared first, so a failed QUIT is not tried again.
    internal static void SmtpSayQuit(CSmtp* a) {
        *(byte*)((nint)a + 292) = 0;
        SmtpCommand(a, "QUIT\r\n", 221, COMMAND_QUIT);
    }
}
