using System;

namespace RALNOFEN.Web
{
    public static class Web
    {
        /// <summary>
        /// Environment variable holding a base address (e.g. http://localhost:8080). When it is set, every request
        /// the app makes to one of its servers goes to that address instead: see <see cref="Resolve(string)"/>.
        /// </summary>
        public const string ServerVariable = "PROGRAM_SERVER";

        /// <summary>
        /// The address a request for <paramref name="url"/> goes to: unchanged when the setting is unset, else the
        /// setting's scheme, host and port (and path, prepended) with the url's own path and query.
        /// </summary>
        public static string Resolve(string url)
        {
            string server = Environment.GetEnvironmentVariable(ServerVariable);
            if (string.IsNullOrWhiteSpace(server)
                || !Uri.TryCreate(url, UriKind.Absolute, out Uri original)
                || (original.Scheme != Uri.UriSchemeHttp && original.Scheme != Uri.UriSchemeHttps))
            {
                return url;
            }

            return server.Trim().TrimEnd('/') + original.PathAndQuery;
        }

        public static Uri Resolve(Uri uri)
        {
            return new Uri(Resolve(uri.OriginalString));
        }
    }
}
