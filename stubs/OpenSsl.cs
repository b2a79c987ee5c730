// Stand-in for OpenSSL's teardown calls; no real TLS. The SSL_CTX and SSL handles (CSmtp +364, +368) are keys
// of sslObjects, and sslLibrary holds the library-wide tables that the cleanup calls free.
using System.Collections.Generic;

internal partial class Module1 {
    static readonly Dictionary<uint, string> sslObjects = new Dictionary<uint, string>();
    static readonly HashSet<string> sslLibrary = new HashSet<string> { "error state", "error strings", "ciphers and digests", "ex_data" };

    internal static int SSL_shutdown(uint ssl) {
        if (!sslObjects.ContainsKey(ssl)) {
            return -1;
        }
        sslObjects[ssl] = "shut down";
        return 1;
    }

    internal static void SSL_free(int ssl) => sslObjects.Remove((uint)ssl);

    internal static void SSL_CTX_free(uint ctx) => sslObjects.Remove(ctx);

    internal static void ERR_remove_state(uint pid) => sslLibrary.Remove("error state");

    internal static void ERR_free_strings() => sslLibrary.Remove("error strings");

    internal static void EVP_cleanup() => sslLibrary.Remove("ciphers and digests");

    internal static void CRYPTO_cleanup_all_ex_data() => sslLibrary.Remove("ex_data");
}
