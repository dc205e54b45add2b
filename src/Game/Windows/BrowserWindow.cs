using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows {
    /// <summary>
    /// Browser window: the view of BrowserService. Shows the tab strip, the address bar and the
    /// active tab's page (the home page, an error, or a site bound to its tab).
    /// </summary>
    public class BrowserWindow : BaseWindow {
        #region Field

        /// <summary>
        /// Container of the tab buttons.
        /// </summary>
        [SerializeField] private RectTransform tabsContainer;

        /// <summary>
        /// Inactive tab button template (UiScope: Label, Active, Close).
        /// </summary>
        [SerializeField] private GameObject tabTemplate;

        /// <summary>
        /// Opens a new tab.
        /// </summary>
        [SerializeField] private Button newTabButton;

        /// <summary>
        /// Address of the active tab; Enter navigates.
        /// </summary>
        [SerializeField] private TMP_InputField addressInput;

        /// <summary>
        /// History and reload buttons of the active tab.
        /// </summary>
        [SerializeField] private Button backButton;
        [SerializeField] private Button forwardButton;
        [SerializeField] private Button refreshButton;

        /// <summary>
        /// Area the page is shown in; the captcha overlay is created over it.
        /// </summary>
        [SerializeField] private RectTransform pageView;

        /// <summary>
        /// Shown instead of a page for error pages.
        /// </summary>
        [SerializeField] private GameObject errorView;
        [SerializeField] private TMP_Text errorText;

        /// <summary>
        /// Page shown for the home address.
        /// </summary>
        [SerializeField] private GameObject homePagePrefab;

        /// <summary>
        /// Shows captchas over the page view, with the prefabs of the provider.
        /// </summary>
        [SerializeField] private BrowserCaptchaHost captchaHost;
        [SerializeField] private BrowserCaptchaProvider captchaProvider;

        /// <summary>
        /// The browser service; set when the window starts.
        /// </summary>
        private BrowserService service;

        /// <summary>
        /// The shown page instance.
        /// </summary>
        private GameObject pageObject;

        /// <summary>
        /// The shown tab buttons.
        /// </summary>
        private readonly List<GameObject> tabViews = new List<GameObject>();

        #endregion

        #region Unity_Methodes

        /// <summary>
        /// Initializes the captcha host, wires the controls, subscribes to the service and draws.
        /// </summary>
        protected override void Ready() {
            base.Ready();
            captchaHost.Initialize(pageView);

            newTabButton.onClick.AddListener(() => service.OpenTab());
            backButton.onClick.AddListener(() => service.GoBack());
            forwardButton.onClick.AddListener(() => service.GoForward());
            refreshButton.onClick.AddListener(() => service.Refresh());
            addressInput.onSubmit.AddListener(url => service.Navigate(url));

            service = BrowserService.EnsureInstance();
            service.OnTabsChanged += RedrawTabs;
            service.OnActiveTabChanged += RedrawAll;
            service.OnPageChanged += RedrawPage;
            RedrawAll();
        }

        /// <summary>
        /// A site unwires its links when disabled, so a restored window binds its page again.
        /// </summary>
        protected override void OnEnable() {
            base.OnEnable();
            if (service != null) RedrawPage();
        }

        /// <summary>
        /// Removes the service handlers.
        /// </summary>
        private void OnDestroy() {
            if (service == null) return;
            service.OnTabsChanged -= RedrawTabs;
            service.OnActiveTabChanged -= RedrawAll;
            service.OnPageChanged -= RedrawPage;
        }

        #endregion

        #region Private_Methodes

        /// <summary>
        /// Redraws the tab strip and the page.
        /// </summary>
        private void RedrawAll() {
            RedrawTabs();
            RedrawPage();
        }

        /// <summary>
        /// Rebuilds the tab buttons, the address and the history buttons.
        /// </summary>
        private void RedrawTabs() {
            foreach (var view in tabViews) {
                view.SetActive(false);
                Destroy(view);
            }
            tabViews.Clear();

            var activeTab = service.ActiveTab;
            for (int i = 0; i < service.Tabs.Count; i++) {
                var tab = service.Tabs[i];
                var view = Instantiate(tabTemplate, tabsContainer);
                view.name = "Tab" + (i + 1);
                view.SetActive(true);

                var scope = view.GetComponent<UiScope>();
                scope.Text("Label").text = tab.Title;
                scope.Get("Active").SetActive(tab == activeTab);
                view.GetComponent<Button>().onClick.AddListener(() => service.SelectTab(tab.Id));
                scope.Button("Close").onClick.AddListener(() => service.CloseTab(tab.Id));
                tabViews.Add(view);
            }

            addressInput.SetTextWithoutNotify(activeTab != null ? activeTab.Url : string.Empty);
            backButton.interactable = service.CanGoBack();
            forwardButton.interactable = service.CanGoForward();
        }

        /// <summary>
        /// Replaces the shown page with the active tab's page and binds its site controllers.
        /// </summary>
        private void RedrawPage() {
            captchaHost.Clear();
            if (pageObject != null) {
                pageObject.SetActive(false);
                Destroy(pageObject);
                pageObject = null;
            }

            var tab = service.ActiveTab;
            var page = tab?.CurrentPage;
            bool isError = page != null && page.IsError;
            errorView.SetActive(isError);
            if (isError) errorText.text = page.ErrorMessage;

            var prefab = page == null || isError ? null : page.IsHome ? homePagePrefab : page.SitePrefab;
            if (prefab == null) return;

            pageObject = Instantiate(prefab, pageView);
            pageObject.SetActive(true);
            // Kept under the captcha overlay, which is the view's last child.
            pageObject.transform.SetAsFirstSibling();
            if (page.StretchView && pageObject.transform is RectTransform rect) {
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;
                rect.offsetMin = Vector2.zero;
                rect.offsetMax = Vector2.zero;
            }

            var context = new BrowserSiteContext(service, tab, page, BrowserAddress.Parse(tab.Url), captchaHost, captchaProvider);
            foreach (var controller in pageObject.GetComponentsInChildren<IBrowserSiteController>(true)) {
                controller.Bind(context);
            }
        }

        #endregion
    }
}
