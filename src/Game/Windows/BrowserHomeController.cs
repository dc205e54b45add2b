/*
 * The home page of the in-game browser. Each serialized link pairs a button with a URL, and a
 * click asks the bound context's service to navigate to that URL. Bind stores the context and
 * wires every link, unwiring first if the links are already wired. OnDisable removes the
 * listeners, so after re-enabling, the page must be bound again before its links respond.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Game.Windows
{
    public sealed class BrowserHomeController : MonoBehaviour, IBrowserSiteController
    {
        [SerializeField] private BrowserHomeLink[] links = Array.Empty<BrowserHomeLink>();

        private BrowserSiteContext context;
        private bool listenersWired;

        public void Bind(BrowserSiteContext siteContext)
        {
            context = siteContext;
            WireLinks();
        }

        private void OnDisable()
        {
            UnwireLinks();
        }

        private void WireLinks()
        {
            // Unwiring first stops repeated Bind calls from stacking listeners, because each Wire
            // creates a new delegate.
            if (listenersWired)
                UnwireLinks();

            foreach (var link in links)
                link.Wire(OpenUrl);

            listenersWired = true;
        }

        private void UnwireLinks()
        {
            if (!listenersWired)
                return;

            foreach (var link in links)
                link.Unwire();

            listenersWired = false;
        }

        private void OpenUrl(string url)
        {
            // Blank URLs do nothing, and when the context has no service the null-conditional call
            // skips navigation.
            if (!string.IsNullOrWhiteSpace(url))
                context.Service?.Navigate(url);
        }

        [Serializable]
        private sealed class BrowserHomeLink
        {
            [SerializeField] private Button button;
            [SerializeField] private string url;

            private UnityAction action;

            public void Wire(Action<string> open)
            {
                if (button == null || open == null)
                    return;

                // The lambda captures this link's url, so each button opens its own address. The
                // delegate is kept in action because RemoveListener in Unwire only removes that
                // same delegate instance.
                action = () => open(url);
                button.onClick.RemoveListener(action);
                button.onClick.AddListener(action);
            }

            public void Unwire()
            {
                if (button != null && action != null)
                    button.onClick.RemoveListener(action);

                action = null;
            }
        }
    }
}
