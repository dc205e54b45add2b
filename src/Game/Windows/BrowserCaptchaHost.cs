/*
 * Hosts at most one captcha instance on a full-size overlay that lies over a parent rect.
 * Initialize must run before Show. If no overlay is assigned, it creates one under the given
 * parent, or under this object's RectTransform, and hides it. Show clears any earlier captcha,
 * creates the prefab stretched over the overlay and returns whether it could be shown. On solve or
 * cancel the instance is destroyed and the overlay hidden before the caller's callback runs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows
{
    public sealed class BrowserCaptchaHost : MonoBehaviour
    {
        [SerializeField] private RectTransform overlayRoot;

        private BrowserCaptcha activeCaptcha;

        public void Initialize(RectTransform parent)
        {
            if (overlayRoot == null)
                overlayRoot = CreateOverlayRoot(parent != null ? parent : transform as RectTransform);

            if (overlayRoot != null)
                overlayRoot.gameObject.SetActive(false);
        }

        public bool Show(BrowserCaptcha prefab, System.Action onSolved, System.Action onCancelled = null)
        {
            if (prefab == null || overlayRoot == null)
                return false;

            Clear();
            overlayRoot.gameObject.SetActive(true);

            // Creating the instance runs its Awake, which hides its root when hideOnStart is set;
            // the Show call below activates it again.
            activeCaptcha = Instantiate(prefab, overlayRoot);
            var rect = activeCaptcha.transform as RectTransform;

            if (rect != null)
                Stretch(rect);

            var shown = activeCaptcha.Show(
                () =>
                {
                    Clear();
                    onSolved?.Invoke();
                },
                () =>
                {
                    Clear();
                    onCancelled?.Invoke();
                });

            // A captcha that refuses to show, for example one with no challenges, is destroyed at
            // once so that an empty overlay is not left visible.
            if (!shown)
                Clear();

            return shown;
        }

        public void Clear()
        {
            if (activeCaptcha != null)
            {
                Destroy(activeCaptcha.gameObject);
                activeCaptcha = null;
            }

            if (overlayRoot != null)
                overlayRoot.gameObject.SetActive(false);
        }

        private static RectTransform CreateOverlayRoot(RectTransform parent)
        {
            if (parent == null)
                return null;

            var overlay = new GameObject("BrowserCaptchaOverlay", typeof(RectTransform), typeof(LayoutElement));
            var rect = overlay.GetComponent<RectTransform>();
            var layout = overlay.GetComponent<LayoutElement>();

            // ignoreLayout keeps a parent layout group from positioning the overlay, so the
            // stretch below holds.
            layout.ignoreLayout = true;
            rect.SetParent(parent, false);
            Stretch(rect);
            // As the last sibling, the overlay draws above the parent's other children.
            rect.SetAsLastSibling();

            return rect;
        }

        private static void Stretch(RectTransform rect)
        {
            // Corner anchors with zero offsets make the rect fill its parent exactly.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }
    }
}
