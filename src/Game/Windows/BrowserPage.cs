/*
 * Plain data record for the page a tab currently shows, built by BrowserService as a home, error
 * or site page.
 */
using UnityEngine;

namespace Game.Windows {
    public sealed class BrowserPage {
        public string Title;
        public string Url;
        public string ErrorMessage;
        public bool IsError;
        public bool IsHome;
        public GameObject SitePrefab;
        public bool StretchView = true;
    }
}
