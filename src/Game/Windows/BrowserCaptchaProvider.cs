using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Windows {
    /// <summary>
    /// Holds the captcha prefabs of the browser window and shows them over a tab's page through
    /// the captcha host.
    /// </summary>
    public sealed class BrowserCaptchaProvider : MonoBehaviour, IBrowserCaptchaProvider {
        #region Field

        /// <summary>
        /// Captcha prefabs.
        /// </summary>
        [SerializeField] private List<BrowserCaptcha> captchas = new List<BrowserCaptcha>();

        /// <summary>
        /// Tab the shown captcha belongs to.
        /// </summary>
        private BrowserTab shownForTab;

        /// <summary>
        /// Host showing that captcha.
        /// </summary>
        private BrowserCaptchaHost shownOnHost;

        #endregion

        #region Public_Methodes

        /// <summary>
        /// True while any captcha prefab is held.
        /// </summary>
        public bool HasAvailableCaptcha => captchas.Exists(captcha => captcha != null);

        /// <summary>
        /// True when a prefab matches the id. A blank id never matches.
        /// </summary>
        public bool HasCaptcha(string captchaId) {
            return Find(captchaId) != null;
        }

        /// <summary>
        /// Shows a random captcha over the tab's page.
        /// </summary>
        public bool ShowCaptcha(BrowserTab tab, BrowserCaptchaHost host, Action onSolved, Action onCancelled) {
            List<BrowserCaptcha> available = captchas.FindAll(captcha => captcha != null);
            if (available.Count == 0) return false;
            return Show(tab, host, available[UnityEngine.Random.Range(0, available.Count)], onSolved, onCancelled);
        }

        /// <summary>
        /// Shows the captcha with the id over the tab's page.
        /// </summary>
        public bool ShowCaptcha(BrowserTab tab, BrowserCaptchaHost host, string captchaId, Action onSolved, Action onCancelled) {
            return Show(tab, host, Find(captchaId), onSolved, onCancelled);
        }

        /// <summary>
        /// Clears the host when its captcha was shown for this tab.
        /// </summary>
        public void ClearCaptcha(BrowserTab tab) {
            if (tab == null || tab != shownForTab) return;
            if (shownOnHost != null) shownOnHost.Clear();
            shownForTab = null;
            shownOnHost = null;
        }

        #endregion

        #region Private_Methodes

        /// <summary>
        /// The first prefab matching a non-blank id.
        /// </summary>
        private BrowserCaptcha Find(string captchaId) {
            if (string.IsNullOrWhiteSpace(captchaId)) return null;
            return captchas.Find(captcha => captcha != null && captcha.MatchesCaptchaId(captchaId));
        }

        /// <summary>
        /// Shows the prefab through the host and remembers the tab it was shown for.
        /// </summary>
        private bool Show(BrowserTab tab, BrowserCaptchaHost host, BrowserCaptcha prefab, Action onSolved, Action onCancelled) {
            if (host == null || prefab == null) return false;
            if (!host.Show(prefab, onSolved, onCancelled)) return false;
            shownForTab = tab;
            shownOnHost = host;
            return true;
        }

        #endregion
    }
}
