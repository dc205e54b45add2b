/*
 * Runs an in-game web browser. Sites are registered by host, and each tab keeps its own URL
 * history. Navigation resolves an address into the home page, an error page or a registered site's
 * prefab. BrowserSiteModule components feed RegisterSite, either when the service scans the scene
 * or when a module is enabled. Public tab and navigation methods first call InitializeBrowser,
 * which registers scene modules and opens a first tab, then change tab state and raise the change
 * events so views can redraw. VPN connection changes reload every tab, because whether a site page
 * loads depends on the VPN state.
 */
using System;
using Core.Foundation;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Windows {
    /// <summary>
    /// Listing entry for a registered site; RegisterSite builds HomeUrl as the host followed by
    /// "/home".
    /// </summary>
    public readonly struct BrowserSiteInfo {
        public readonly string Host;
        public readonly string Title;
        public readonly string HomeUrl;

        public BrowserSiteInfo(string host, string title, string homeUrl) {
            Host = host;
            Title = title;
            HomeUrl = homeUrl;
        }
    }

    /// <summary>
    /// Per-tab navigation state. History holds normalized URLs and HistoryIndex points at the
    /// current entry, staying -1 until the first navigation. BrowserService never reads or writes
    /// State or Flags; both use case-insensitive keys.
    /// </summary>
    public sealed class BrowserTab {
        public readonly int Id;
        public string Url;
        public string Title;
        public BrowserPage CurrentPage;
        public readonly List<string> History = new List<string>();
        public int HistoryIndex = -1;
        public readonly Dictionary<string, string> State = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly HashSet<string> Flags = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public BrowserTab(int id) {
            Id = id;
        }

        /// <summary>
        /// With History [a, b, c], index 0 can only go forward, index 2 can only go back, and index
        /// 1 can go both ways.
        /// </summary>
        public bool CanGoBack => HistoryIndex > 0;
        public bool CanGoForward => HistoryIndex >= 0 && HistoryIndex < History.Count - 1;
    }

    /// <summary>
    /// Bundle handed to site code, holding the tab, page and address plus optional captcha
    /// plumbing. Every captcha member returns false or does nothing when its provider or host is
    /// null.
    /// </summary>
    public readonly struct BrowserSiteContext {
        public readonly BrowserService Service;
        public readonly BrowserTab Tab;
        public readonly BrowserPage Page;
        public readonly BrowserAddress Address;
        public readonly BrowserCaptchaHost CaptchaHost;
        public readonly IBrowserCaptchaProvider CaptchaProvider;

        public BrowserSiteContext(
            BrowserService service,
            BrowserTab tab,
            BrowserPage page,
            BrowserAddress address,
            BrowserCaptchaHost captchaHost = null,
            IBrowserCaptchaProvider captchaProvider = null) {
            Service = service;
            Tab = tab;
            Page = page;
            Address = address;
            CaptchaHost = captchaHost;
            CaptchaProvider = captchaProvider;
        }

        public bool HasCaptcha => CaptchaProvider != null && CaptchaProvider.HasAvailableCaptcha;
        public bool HasCaptchaId(string captchaId) => CaptchaProvider != null && CaptchaProvider.HasCaptcha(captchaId);

        public bool ShowCaptcha(Action onSolved, Action onCancelled = null) {
            return CaptchaProvider != null && CaptchaProvider.ShowCaptcha(Tab, CaptchaHost, onSolved, onCancelled);
        }

        public bool ShowCaptcha(string captchaId, Action onSolved, Action onCancelled = null) {
            return CaptchaProvider != null && CaptchaProvider.ShowCaptcha(Tab, CaptchaHost, captchaId, onSolved, onCancelled);
        }

        public void ClearCaptcha() {
            CaptchaProvider?.ClearCaptcha(Tab);
        }

        /// <summary>
        /// Shows the given captcha prefab through the host directly, without going through the
        /// provider.
        /// </summary>
        public bool ShowCaptcha(BrowserCaptcha prefab, Action onSolved, Action onCancelled = null) {
            return CaptchaHost != null && CaptchaHost.Show(prefab, onSolved, onCancelled);
        }
    }

    public class BrowserService : SingletonManaged<BrowserService> {
        public event Action OnTabsChanged;
        public event Action OnActiveTabChanged;
        public event Action OnPageChanged;

        /// <summary>
        /// Keyed by host, case-insensitive; registering a host again replaces its entry.
        /// </summary>
        private readonly Dictionary<string, RegisteredSite> sites = new Dictionary<string, RegisteredSite>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Ordered list for display, with one entry per host in first-registration order;
        /// re-registering a host updates its entry in place.
        /// </summary>
        private readonly List<BrowserSiteInfo> siteInfos = new List<BrowserSiteInfo>();
        private readonly List<BrowserTab> tabs = new List<BrowserTab>();
        private bool initialized;
        /// <summary>
        /// Tab ids only increase and are never reused after a close, so an id stays unique for the
        /// service's lifetime.
        /// </summary>
        private int nextTabId = 1;
        /// <summary>
        /// -1 means no active tab, and GetTab(-1) returns null because ids start at 1.
        /// </summary>
        private int activeTabId = -1;
        /// <summary>
        /// Stops RefreshAllTabs from being subscribed twice, since both Init and Ready try to
        /// subscribe, and tells OnDestroy whether to unsubscribe.
        /// </summary>
        private bool subscribedToVpnChanges;

        public IReadOnlyList<BrowserTab> Tabs => tabs;
        /// <summary>
        /// Each read rescans the scene for modules, so sites from newly loaded modules appear;
        /// RegisterSite replaces entries instead of duplicating them.
        /// </summary>
        public IReadOnlyList<BrowserSiteInfo> Sites {
            get {
                RegisterSceneModules();
                return siteInfos;
            }
        }
        public BrowserTab ActiveTab => GetTab(activeTabId);

        public static BrowserService EnsureInstance() {
            if (I != null) return I;
            return new GameObject("BrowserService").AddComponent<BrowserService>();
        }

        protected override void Init() {
            InitializeBrowser();
            SubscribeToVpnChanges();
        }

        /// <summary>
        /// Subscribing is tried again here for the case where VPNService did not exist yet during
        /// Init.
        /// </summary>
        protected override void Ready() {
            SubscribeToVpnChanges();
        }

        protected override void OnDestroy() {
            if (VPNService.I != null && subscribedToVpnChanges) {
                VPNService.I.OnConnectionChanged -= RefreshAllTabs;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// The host is parsed like a URL, so "Shop.example/anything" registers as shop.example. A
        /// blank title falls back to that host, and a blank host or null prefab is ignored.
        /// </summary>
        public void RegisterSite(string host, string title, GameObject sitePrefab, bool stretchView = true, bool requiresVpn = false) {
            if (string.IsNullOrWhiteSpace(host) || sitePrefab == null) return;
            var address = BrowserAddress.Parse(host);
            string resolvedTitle = string.IsNullOrWhiteSpace(title) ? address.Host : title;
            var siteInfo = new BrowserSiteInfo(address.Host, resolvedTitle, address.Host + "/home");

            sites[address.Host] = new RegisteredSite {
                Title = resolvedTitle,
                SitePrefab = sitePrefab,
                StretchView = stretchView,
                RequiresVpn = requiresVpn
            };

            int existing = siteInfos.FindIndex(site => site.Host.Equals(address.Host, StringComparison.OrdinalIgnoreCase));
            if (existing >= 0) {
                siteInfos[existing] = siteInfo;
            } else {
                siteInfos.Add(siteInfo);
            }
        }

        /// <summary>
        /// Past five open tabs this returns null without opening anything. On a fresh service,
        /// InitializeBrowser first opens a home tab through a nested call, so the requested tab
        /// ends up second and active.
        /// </summary>
        public BrowserTab OpenTab(string url = BrowserAddress.BlankUrl) {
            if (tabs.Count >= 5) return null;
            InitializeBrowser();

            var tab = new BrowserTab(nextTabId++);
            tabs.Add(tab);
            activeTabId = tab.Id;
            NavigateTo(tab, url, true);
            NotifyAll();
            return tab;
        }

        public void CloseTab(int tabId) {
            InitializeBrowser();
            int index = tabs.FindIndex(tab => tab.Id == tabId);
            if (index < 0) return;

            bool wasActive = tabs[index].Id == activeTabId;
            tabs.RemoveAt(index);

            // Closing the last tab opens a fresh home tab at once, so the browser never stays
            // empty; OpenTab raises the events in that case.
            if (tabs.Count == 0) {
                activeTabId = -1;
                OpenTab(BrowserAddress.BlankUrl);
                return;
            }

            // The tab that slid into the closed slot becomes active. In [1,2,3], closing active 2
            // selects 3, and closing active 3 clamps index 2 to 1 and selects 2.
            if (wasActive) {
                activeTabId = tabs[Mathf.Clamp(index, 0, tabs.Count - 1)].Id;
            }
            NotifyAll();
        }

        public void SelectTab(int tabId) {
            InitializeBrowser();
            // Selecting the already active tab or an unknown id does nothing and raises no events.
            if (activeTabId == tabId || GetTab(tabId) == null) return;
            activeTabId = tabId;
            OnActiveTabChanged?.Invoke();
            OnPageChanged?.Invoke();
        }

        public void Navigate(string url) {
            InitializeBrowser();
            // With no active tab, the URL opens in a new tab instead.
            if (ActiveTab == null) {
                OpenTab(url);
                return;
            }
            NavigateTo(ActiveTab, url, true);
            OnTabsChanged?.Invoke();
            OnPageChanged?.Invoke();
        }

        public void GoBack() {
            InitializeBrowser();
            var tab = ActiveTab;
            if (tab == null || !tab.CanGoBack) return;
            // Only the cursor moves and History is unchanged, so going forward stays possible
            // until a new navigation truncates the list.
            tab.HistoryIndex--;
            LoadCurrentHistory(tab);
            OnPageChanged?.Invoke();
            OnTabsChanged?.Invoke();
        }

        public void GoForward() {
            InitializeBrowser();
            var tab = ActiveTab;
            if (tab == null || !tab.CanGoForward) return;
            tab.HistoryIndex++;
            LoadCurrentHistory(tab);
            OnPageChanged?.Invoke();
            OnTabsChanged?.Invoke();
        }

        public void Refresh() {
            InitializeBrowser();
            RefreshTab(ActiveTab);
        }

        public bool CanGoBack() => ActiveTab != null && ActiveTab.CanGoBack;
        public bool CanGoForward() => ActiveTab != null && ActiveTab.CanGoForward;

        /// <summary>
        /// Runs once. The flag is set before the nested OpenTab, so OpenTab's own InitializeBrowser
        /// call returns at once instead of recursing.
        /// </summary>
        private void InitializeBrowser() {
            if (initialized) return;
            initialized = true;
            RegisterSceneModules();
            if (tabs.Count == 0) {
                OpenTab(BrowserAddress.BlankUrl);
            }
        }

        private void RegisterSceneModules() {
            // Inactive modules are included, so a disabled module's site is still registered.
            var modules = FindObjectsByType<BrowserSiteModule>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            for (int i = 0; i < modules.Length; i++) {
                modules[i].Register(this);
            }
        }

        private BrowserTab GetTab(int tabId) {
            foreach (var tab in tabs) {
                if (tab.Id == tabId) return tab;
            }
            return null;
        }

        private void NavigateTo(BrowserTab tab, string url, bool addHistory) {
            if (tab == null) return;

            var address = BrowserAddress.Parse(url);
            tab.Url = address.NormalizedUrl;

            // Entries past the cursor are dropped before appending. History [a,b,c] at index 0,
            // followed by a navigation to d, becomes [a,d] at index 1.
            if (addHistory) {
                if (tab.HistoryIndex >= 0 && tab.HistoryIndex < tab.History.Count - 1) {
                    tab.History.RemoveRange(tab.HistoryIndex + 1, tab.History.Count - tab.HistoryIndex - 1);
                }
                tab.History.Add(tab.Url);
                tab.HistoryIndex = tab.History.Count - 1;
            }

            LoadPage(tab, address);
        }

        /// <summary>
        /// Reloads the entry under the cursor without changing history; an out-of-range index is
        /// ignored.
        /// </summary>
        private void LoadCurrentHistory(BrowserTab tab) {
            if (tab == null || tab.HistoryIndex < 0 || tab.HistoryIndex >= tab.History.Count) return;
            var address = BrowserAddress.Parse(tab.History[tab.HistoryIndex]);
            tab.Url = address.NormalizedUrl;
            LoadPage(tab, address);
        }

        private void LoadPage(BrowserTab tab, BrowserAddress address) {
            // The home host is checked before any registration; an unregistered host gets the
            // error page. The page builders do not set a URL, so it is stamped here, and a blank
            // page title falls back to the host for the tab title.
            tab.CurrentPage = IsHomeAddress(address)
                ? BuildHomePage(address)
                : sites.TryGetValue(address.Host, out var registeredSite)
                    ? BuildRegisteredSitePage(address, registeredSite)
                    : BuildErrorPage(address);
            tab.CurrentPage.Url = address.NormalizedUrl;
            tab.Title = string.IsNullOrWhiteSpace(tab.CurrentPage.Title) ? address.Host : tab.CurrentPage.Title;
        }

        private void RefreshTab(BrowserTab tab) {
            if (tab == null) return;
            var address = BrowserAddress.Parse(tab.Url);
            LoadPage(tab, address);
            OnPageChanged?.Invoke();
            OnTabsChanged?.Invoke();
        }

        /// <summary>
        /// Rebuilds every tab's page from its stored URL, so VPN-gated sites switch between their
        /// content and the VPN notices. Events are raised once, after all tabs are rebuilt.
        /// </summary>
        private void RefreshAllTabs() {
            foreach (var tab in tabs) {
                if (tab == null) continue;

                var address = BrowserAddress.Parse(tab.Url);
                LoadPage(tab, address);
            }

            OnPageChanged?.Invoke();
            OnTabsChanged?.Invoke();
        }

        private void SubscribeToVpnChanges() {
            if (subscribedToVpnChanges || VPNService.I == null) return;
            VPNService.I.OnConnectionChanged += RefreshAllTabs;
            subscribedToVpnChanges = true;
        }

        public static BrowserPage BuildErrorPage(BrowserAddress address) {
            return new BrowserPage {
                Title = "Site not found",
                ErrorMessage = "Site not found",
                IsError = true
            };
        }

        private static BrowserPage BuildVpnRequiredPage(BrowserAddress address) {
            return new BrowserPage {
                Title = "VPN required",
                ErrorMessage = "VPN required",
                IsError = true
            };
        }

        private static BrowserPage BuildVpnBlockedPage(BrowserAddress address) {
            return new BrowserPage {
                Title = "VPN must be disabled",
                ErrorMessage = "VPN must be disabled",
                IsError = true
            };
        }

        private static BrowserPage BuildHomePage(BrowserAddress address) {
            return new BrowserPage {
                Title = "Sites",
                IsHome = true
            };
        }

        private static BrowserPage BuildSitePage(BrowserAddress address, RegisteredSite site) {
            return new BrowserPage {
                Title = site.Title,
                SitePrefab = site.SitePrefab,
                StretchView = site.StretchView
            };
        }

        private static BrowserPage BuildRegisteredSitePage(BrowserAddress address, RegisteredSite site) {
            // A site loads only when the VPN state matches the site: VPN-only sites need a
            // connection, and all other sites need it off. A missing VPNService counts as
            // disconnected.
            bool vpnConnected = IsVpnConnected();
            if (site.RequiresVpn && !vpnConnected) {
                return BuildVpnRequiredPage(address);
            }

            if (!site.RequiresVpn && vpnConnected) {
                return BuildVpnBlockedPage(address);
            }

            return BuildSitePage(address, site);
        }

        /// <summary>
        /// Only the host is compared, so any path on browser.local shows the home page.
        /// </summary>
        private static bool IsHomeAddress(BrowserAddress address) {
            return address.Host.Equals(BrowserAddress.HomeHost, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsVpnConnected() {
            return VPNService.I != null && VPNService.I.IsVPNConnected;
        }

        /// <summary>
        /// Events fire in this order: tabs, then active tab, then page.
        /// </summary>
        private void NotifyAll() {
            OnTabsChanged?.Invoke();
            OnActiveTabChanged?.Invoke();
            OnPageChanged?.Invoke();
        }

        /// <summary>
        /// Registration record; a new BrowserPage is built from it on every load.
        /// </summary>
        private sealed class RegisteredSite {
            public string Title;
            public GameObject SitePrefab;
            public bool StretchView;
            public bool RequiresVpn;
        }
    }
}
