using System;

namespace MixConfigurator
{
    /// <summary>
    /// Points the update check at another server: the setting UpdateServer (e.g. http://127.0.0.1:8765), when set,
    /// replaces the scheme and host of the vendor's http(s) URLs; the path stays.
    /// </summary>
    public static class UpdateServer
    {
        public static string Map(string url)
        {
            string server = Properties.Settings.Default.UpdateServer;
            Uri uri;
            if (string.IsNullOrEmpty(server) || !Uri.TryCreate(url, UriKind.Absolute, out uri)
                || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                return url;
            return server.TrimEnd('/') + uri.PathAndQuery;
        }
    }
}
