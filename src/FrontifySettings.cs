/*
 * Connection and filter settings for Frontify. The constructor rejects a null, empty or blank host
 * or token with ArgumentNullException.
 */
using System;
using System.Collections.Generic;

namespace AdaptiveImages.Frontify
{
    public class FrontifySettings
    {
        public FrontifySettings(string host, string token)
        {
            if (string.IsNullOrWhiteSpace(host))
                throw new ArgumentNullException(nameof(host), "Host name must be specified.");
            if (string.IsNullOrWhiteSpace(token))
                throw new ArgumentNullException(nameof(token), "Token must be specified.");

            Host = host;
            Token = token;
        }

        public string Host { get; set; }

        public string Token { get; set; }

        /// <summary>
        /// An empty list, or one holding only blank IDs, makes the provider keep every brand;
        /// Libraries works the same way.
        /// </summary>
        public IList<string> Brands { get; set; } = [];

        public IList<string> Libraries { get; set; } = [];
    }
}
