using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

public unsafe class SmtpTests {
    /// <summary>
    /// Each char is cut to one byte, so only ASCII text keeps its value.
    /// </summary>
    static sbyte* Ansi(string text) {
        sbyte* result = (sbyte*)Module1.@new((uint)text.Length + 1u);

        for (int i = 0; i < text.Length; i++) {
            result[i] = (sbyte)text[i];
        }
        return result;
    }

    /// <summary>
    /// Port 0 makes the system pick a free port. The listener is stopped at once, so nothing
    /// listens there until a server is started on it.
    /// </summary>
    static int FreePort() {
        var listener = new TcpListener(IPAddress.Loopback, 0);

        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        return port;
    }

    static CSmtp* NewSmtp(int port) {
        CSmtp* smtp = Module1.SmtpConstruct((CSmtp*)Module1.@new(372u));

        Module1.SmtpSetSMTPServer(smtp, Ansi("127.0.0.1"), (ushort)port, false);
        return smtp;
    }

    [Fact]
    public void ConnectsToRealServerAndQuits() {
        int port = FreePort();
        var log = new StringBuilder();
        // Debian's interpreter: the one python3-aiosmtpd installs into.
        var server = new Process { StartInfo = new ProcessStartInfo("/usr/bin/python3", $"-m aiosmtpd -n -d -l 127.0.0.1:{port}") { UseShellExecute = false, RedirectStandardError = true } };

        // Output lines arrive on another thread, so appends to the log are locked.
        server.ErrorDataReceived += (sender, e) => { lock (log) log.AppendLine(e.Data); };
        server.Start();
        server.BeginErrorReadLine();
        try {
            // The server needs time to start listening. The filter lets failures through once
            // tries reaches 100, after about ten seconds of 100 ms waits.
            for (int tries = 0; ; tries++) {
                try {
                    new TcpClient("127.0.0.1", port).Close();
                    break;
                } catch (SocketException) when (tries < 100) {
                    Thread.Sleep(100);
                }
            }
            CSmtp* smtp = NewSmtp(port);

            Module1.SmtpConnectRemoteServer(smtp);
            // A connection leaves the int at offset 288 other than -1 and the byte at 292 set to
            // 1. Disconnecting restores -1 and 0.
            Assert.NotEqual(-1, *(int*)((nint)smtp + 288));
            Assert.Equal(1, *(byte*)((nint)smtp + 292));

            Module1.SmtpDisconnectRemoteServer(smtp);
            Assert.Equal(-1, *(int*)((nint)smtp + 288));
            Assert.Equal(0, *(byte*)((nint)smtp + 292));
            Module1.SmtpDestroy(smtp);
        } finally {
            server.Kill();
            // Waiting for exit also lets the redirected stderr reach its end, so the log is
            // complete before it is searched.
            server.WaitForExit();
        }
        // The client greets with this machine's host name and closes with QUIT.
        Assert.Contains(">> b'EHLO " + Dns.GetHostName() + "'", log.ToString());
        Assert.Contains(">> b'QUIT'", log.ToString());
    }

    [Fact]
    public void RefusedConnectionThrowsItsError() {
        CSmtp* smtp = NewSmtp(FreePort());

        // Nothing listens on the free port, so the connection is refused. The client reports it as
        // WSA_CONNECT and leaves its fields in the disconnected state.
        var error = Assert.Throws<SmtpException>(() => Module1.SmtpConnectRemoteServer(smtp));
        Assert.Equal(ECSmtp.CSmtpError.WSA_CONNECT, error.Error);
        Assert.Equal(-1, *(int*)((nint)smtp + 288));
        Assert.Equal(0, *(byte*)((nint)smtp + 292));
    }

    [Fact]
    public void AddersFillListsAndClearEmptiesThem() {
        CSmtp* smtp = NewSmtp(25);

        for (int i = 0; i < 5; i++) {
            Module1.SmtpAddRecipient(smtp, Ansi($"recipient{i}@example.com"), Ansi($"R{i}"));
            Module1.SmtpAddMsgLine(smtp, Ansi(new string('x', i * 8)));
        }
        // A null name is accepted, and the CC count still goes up.
        Module1.SmtpAddCCRecipient(smtp, Ansi("cc@example.com"), null);
        Module1.SmtpAddBCCRecipient(smtp, Ansi("bcc1@example.com"), Ansi("B1"));
        Module1.SmtpAddBCCRecipient(smtp, Ansi("bcc2@example.com"), Ansi("B2"));

        // Recipients start at offset 296 and message lines at 344. A recipient holds its name
        // string first and its address 24 bytes later, one string object's size.
        CSmtp.Recipient* last = Module1.RecipientVectorAt((std.ml*)((nint)smtp + 296), 4u);
        Assert.Equal("R4", new string(Module1.StringPtr((std.co*)last)));
        Assert.Equal("recipient4@example.com", new string(Module1.StringPtr((std.co*)((nint)last + 24))));
        Assert.Equal(new string('x', 32), new string(Module1.StringPtr(Module1.StringVectorAt((std.mn*)((nint)smtp + 344), 4u))));
        Assert.Equal(new uint[] { 5, 1, 2, 5 }, new[] { Module1.SmtpGetRecipientCount(smtp), Module1.SmtpGetCCRecipientCount(smtp), Module1.SmtpGetBCCRecipientCount(smtp), Module1.SmtpGetMsgLines(smtp) });

        Module1.SmtpClearMessage(smtp);
        Assert.Equal(new uint[] { 0, 0, 0, 0 }, new[] { Module1.SmtpGetRecipientCount(smtp), Module1.SmtpGetCCRecipientCount(smtp), Module1.SmtpGetBCCRecipientCount(smtp), Module1.SmtpGetMsgLines(smtp) });
        Module1.SmtpDestroy(smtp);
    }

    [Fact]
    public void FindAndRFindOnShortAndLongStrings() {
        std.co* s = (std.co*)Module1.@new(24u);

        // Tidy with false sets up an empty string in the raw 24 bytes before anything is assigned.
        Module1.StringTidy(s, false, 0u);
        Module1.StringAssign(s, Ansi("abcabc"), 6u);
        Assert.Equal(1u, Module1.StringFind(s, Ansi("bc"), 0u));
        Assert.Equal(4u, Module1.StringFind(s, Ansi("bc"), 2u));
        // 0xFFFFFFFF is the not-found value; as a start for RFind it means "from the end". From 3,
        // RFind sees only matches starting at 3 or before, so it finds 1.
        Assert.Equal(4u, Module1.StringRFind(s, Ansi("bc"), 0xFFFFFFFFu));
        Assert.Equal(1u, Module1.StringRFind(s, Ansi("bc"), 3u));
        Assert.Equal(0xFFFFFFFFu, Module1.StringFind(s, Ansi("x"), 0u));
        // An empty pattern matches at any start up to the size (6), but not beyond it.
        Assert.Equal(6u, Module1.StringFind(s, Ansi(""), 6u));
        Assert.Equal(0xFFFFFFFFu, Module1.StringFind(s, Ansi(""), 7u));
        Assert.Equal(6u, Module1.StringRFind(s, Ansi(""), 0xFFFFFFFFu));

        // 6 + 9 + 1 = 16 characters makes the string take its long form; the uint at offset 20
        // must then be at least 16.
        Module1.StringAppendChars(s, 9u, (sbyte)'x');
        Module1.StringPushBack(s, (sbyte)'y');
        Assert.Equal(16u, Module1.StringSize(s));
        Assert.True(*(uint*)((nint)s + 20) >= 16u);
        Assert.Equal("abcabcxxxxxxxxxy", new string(Module1.StringPtr(s)));
        Assert.Equal(5u, Module1.StringFind(s, Ansi("cx"), 0u));
        Assert.Equal(14u, Module1.StringFind(s, Ansi("xy"), 0u));
        Assert.Equal(3u, Module1.StringRFind(s, Ansi("abc"), 0xFFFFFFFFu));
        // From 15 only one character is left, too short for "xy".
        Assert.Equal(0xFFFFFFFFu, Module1.StringFind(s, Ansi("xy"), 15u));
        Assert.Equal(0xFFFFFFFFu, Module1.StringRFind(s, Ansi("yx"), 0xFFFFFFFFu));
        // Tidy with true lets go of the long buffer and leaves the string empty.
        Module1.StringTidy(s, true, 0u);
        Assert.Equal(0u, Module1.StringSize(s));
    }
}
