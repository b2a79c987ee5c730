// Stand-in for OpenSSL's teardown calls, with empty bodies: there is no TLS, and nothing in the program
// creates an SSL_CTX or SSL handle (CSmtp +364, +368), so there is nothing to free.
internal partial class Module1 {
    internal static int SSL_shutdown(uint ssl) => 0;

    internal static void SSL_free(int ssl) { }

    internal static void SSL_CTX_free(uint ctx) { }

    internal static void ERR_remove_state(uint pid) { }

    internal static void ERR_free_strings() { }

    internal static void EVP_cleanup() { }

    internal static void CRYPTO_cleanup_all_ex_data() { }
}
