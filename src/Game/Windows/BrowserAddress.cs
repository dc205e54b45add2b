/*
 * Parses in-game browser URLs into a normalized scheme, host, path and fragment, and renders them
 * back for display and routing. Parse fills in defaults and the "game" scheme, tries System.Uri
 * and falls back to a manual split at the first slash. The constructor then lowercases scheme and
 * host and normalizes path and fragment, so spellings that differ only in case or whitespace give
 * the same NormalizedUrl.
 */
using System;

namespace Game.Windows {
    public readonly struct BrowserAddress {
        public const string DefaultScheme = "game";
        public const string HomeHost = "browser.local";
        public const string HomeUrl = "browser.local/home";
        /// <summary>
        /// Blank input and about:blank both resolve to this value, so they open the home page.
        /// </summary>
        public const string BlankUrl = HomeUrl;

        public readonly string Scheme;
        public readonly string Host;
        public readonly string Path;
        public readonly string Fragment;

        /// <summary>
        /// A blank scheme becomes "game" and a blank host becomes "home"; a path without a leading
        /// slash gets one.
        /// </summary>
        public BrowserAddress(string scheme, string host, string path, string fragment = "") {
            Scheme = string.IsNullOrWhiteSpace(scheme) ? DefaultScheme : scheme.Trim().ToLowerInvariant();
            Host = string.IsNullOrWhiteSpace(host) ? "home" : host.Trim().ToLowerInvariant();
            Path = NormalizePath(path);
            Fragment = NormalizeFragment(fragment);
        }

        public string RouteKey => Host + Path;
        public string NormalizedUrl {
            get {
                string result = Scheme == DefaultScheme
                    ? $"{Host}{Path}"
                    : $"{Scheme}://{Host}{Path}";
                return result + BuildFragmentSuffix();
            }
        }

        public static BrowserAddress Parse(string rawUrl) {
            string value = string.IsNullOrWhiteSpace(rawUrl) ? BlankUrl : rawUrl.Trim();
            if (value.Equals("about:blank", StringComparison.OrdinalIgnoreCase)) {
                value = BlankUrl;
            }

            if (!value.Contains("://")) {
                value = $"{DefaultScheme}://{value}";
            }

            if (Uri.TryCreate(value, UriKind.Absolute, out Uri parsed)) {
                string scheme = parsed.Scheme;
                string host = string.IsNullOrWhiteSpace(parsed.Host) ? "home" : parsed.Host;
                string path = string.IsNullOrEmpty(parsed.AbsolutePath) ? "/" : parsed.AbsolutePath;
                return new BrowserAddress(scheme, host, path, parsed.Fragment);
            }

            // This runs only when Uri rejects the string. Here the fragment is not split off, and
            // everything from the first slash onward becomes the path.
            value = value.Replace($"{DefaultScheme}://", "");
            int slash = value.IndexOf("/", StringComparison.Ordinal);
            string hostOnly = slash >= 0 ? value.Substring(0, slash) : value;
            string pathOnly = slash >= 0 ? value.Substring(slash) : "/";
            return new BrowserAddress(DefaultScheme, hostOnly, pathOnly);
        }

        private static string NormalizePath(string path) {
            if (string.IsNullOrWhiteSpace(path)) return "/";
            path = path.Trim();
            return path.StartsWith("/", StringComparison.Ordinal) ? path : "/" + path;
        }

        /// <summary>
        /// Uri.Fragment includes the leading '#', which is stripped here before percent-decoding.
        /// </summary>
        private static string NormalizeFragment(string fragment) {
            if (string.IsNullOrWhiteSpace(fragment)) return string.Empty;
            fragment = fragment.Trim();
            if (fragment.StartsWith("#", StringComparison.Ordinal)) {
                fragment = fragment.Substring(1);
            }
            return Uri.UnescapeDataString(fragment);
        }

        private string BuildFragmentSuffix() {
            return string.IsNullOrEmpty(Fragment) ? string.Empty : "#" + Fragment;
        }
    }
}
