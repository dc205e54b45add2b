/*
 * Scene component that declares one browser site. It registers itself on enable if the service
 * already exists, and the service also registers it during scene scans, whether it is active or
 * inactive.
 */
using UnityEngine;

namespace Game.Windows {
    public sealed class BrowserSiteModule : MonoBehaviour {
        [SerializeField] private string host;
        [SerializeField] private string title;
        [SerializeField] private GameObject sitePrefab;
        [SerializeField] private bool stretchView = true;
        [SerializeField] private bool requiresVpn;

        /// <summary>
        /// A blank host falls back to the GameObject name as written, which RegisterSite then
        /// parses and lowercases.
        /// </summary>
        public string Host => string.IsNullOrWhiteSpace(host) ? name : host.Trim().ToLowerInvariant();

        private void OnEnable() {
            if (BrowserService.I != null) {
                Register(BrowserService.I);
            }
        }

        public void Register(BrowserService service) {
            if (service == null) return;
            service.RegisterSite(Host, title, sitePrefab, stretchView, requiresVpn);
        }
    }
}
