/*
 * Drives a multi-page site shown in a browser tab. Bind stores the tab context, fills any
 * unassigned page, block and button references by searching child names, wires the button handlers
 * and renders. Link handlers build the host, a path and an optional #fragment, and pass the result
 * to context.Service.Navigate. Render picks the visible page from the address path and the post
 * block from the fragment. Captcha progress lives in the tab's State and Flags. Publishing sets
 * the open key, a correct answer clears the keys and adds the published flag, and a wrong answer
 * sets the error key, each followed by a fresh Render.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows
{
    public sealed class DeanonSiteController : MonoBehaviour, IBrowserSiteController
    {
        /// <summary>
        /// Only presence is tested: Render uses ContainsKey and Contains, so the stored "1" values
        /// are never read.
        /// </summary>
        public const string PublishedPostFlag = "deanon.publishedPost";
        public const string CaptchaOpenKey = "deanon.captchaOpen";
        public const string CaptchaErrorKey = "deanon.captchaError";

        [Header("Pages")]
        [SerializeField] private GameObject homePage;
        [SerializeField] private GameObject profilePage;
        [SerializeField] private GameObject chatPage;
        [SerializeField] private GameObject postPage;
        
        [Header("Post Blocks")]
        [SerializeField] private GameObject postOneBlock;
        [SerializeField] private GameObject postTwoBlock;
        [SerializeField] private GameObject postThreeBlock;
        [SerializeField] private GameObject publishedPostBlock;

        [Header("Captcha")] 
        [SerializeField] private GameObject captchaOverlay;
        [SerializeField] private GameObject captchaErrorBlock;
        
        [Header("Links")] 
        [SerializeField] private Button[] homeLinks = Array.Empty<Button>();
        [SerializeField] private Button[] profileLinks = Array.Empty<Button>();
        [SerializeField] private Button[] chatLinks = Array.Empty<Button>();
        [SerializeField] private Button[] postOneLinks = Array.Empty<Button>();
        [SerializeField] private Button[] postTwoLinks = Array.Empty<Button>();
        [SerializeField] private Button[] postThreeLinks = Array.Empty<Button>();
        [SerializeField] private Button[] publishButtons = Array.Empty<Button>();
        [SerializeField] private Button[] captchaCorrectButtons = Array.Empty<Button>();
        [SerializeField] private Button[] captchaWrongButtons = Array.Empty<Button>();

        /// <summary>
        /// Every handler and Render read this, so they assume Bind has already run.
        /// </summary>
        private BrowserSiteContext context;
        /// <summary>
        /// Lets UnwireListeners skip work when nothing is wired, and lets WireListeners clear an
        /// earlier wiring first.
        /// </summary>
        private bool listenersWired;

        /// <summary>
        /// References must be resolved before wiring, because Wire walks the button arrays that
        /// FillIfEmpty fills.
        /// </summary>
        public void Bind(BrowserSiteContext siteContext)
        {
            context = siteContext;
            ResolveReferences();
            WireListeners();
            Render();
        }

        /// <summary>
        /// Listeners return only through another Bind call, since nothing re-wires them on enable.
        /// </summary>
        private void OnDisable()
        {
            UnwireListeners();
        }

        private void GoHome()
        {
            Navigate("/home");
        }

        private void GoProfile()
        {
            Navigate("/profile");
        }

        private void GoChat()
        {
            Navigate("/chat");
        }

        /// <summary>
        /// Posts share one path and differ by fragment; GoPostTwo navigates to the host followed by
        /// "/post#2".
        /// </summary>
        private void GoPostOne()
        {
            Navigate("/post", "1");
        }

        private void GoPostTwo()
        {
            Navigate("/post", "2");
        }

        private void GoPostThree()
        {
            Navigate("/post", "3");
        }

        /// <summary>
        /// Without a tab there is nowhere to keep captcha state, so the click is ignored. A stale
        /// error is cleared so the overlay opens clean.
        /// </summary>
        private void OpenCaptcha()
        {
            if (context.Tab == null)
            {
                return;
            }

            context.Tab.State[CaptchaOpenKey] = "1";
            context.Tab.State.Remove(CaptchaErrorKey);
            Render();
        }

        /// <summary>
        /// The published flag is added and the overlay and error keys are dropped, so the published
        /// block shows on every later render of this tab.
        /// </summary>
        private void SolveCaptcha()
        {
            if (context.Tab == null)
            {
                return;
            }

            context.Tab.State.Remove(CaptchaOpenKey);
            context.Tab.State.Remove(CaptchaErrorKey);
            context.Tab.Flags.Add(PublishedPostFlag);
            Render();
        }

        /// <summary>
        /// The open key stays set, so the overlay remains with the error block shown over it.
        /// </summary>
        private void FailCaptcha()
        {
            if (context.Tab == null)
            {
                return;
            }

            context.Tab.State[CaptchaErrorKey] = "1";
            Render();
        }

        private void Navigate(string path, string fragment = "")
        {
            if (context.Service == null)
            {
                return;
            }

            // A blank fragment adds nothing; otherwise it is trimmed, so " 3 " becomes "#3".
            var fragmentSuffix = string.IsNullOrWhiteSpace(fragment) ? string.Empty : "#" + fragment.Trim();
            context.Service.Navigate(context.Address.Host + path + fragmentSuffix);
        }

        private void Render()
        {
            // Lowercasing makes page matching case-insensitive, so "/Chat" shows the chat page.
            var path = context.Address.Path.ToLowerInvariant();
            var isPost = path == "/post";

            // Home is the fallback: it shows for any path other than post, profile or chat, so
            // "/settings" shows the home page.
            SetActive(homePage, path == "/" || path == "/home" || (!isPost && path != "/profile" && path != "/chat"));
            SetActive(profilePage, path == "/profile");
            SetActive(chatPage, path == "/chat");
            SetActive(postPage, isPost);

            // Post blocks are touched only on the post page and keep their last state otherwise.
            if (isPost)
            {
                RenderPost();
            }

            var hasPublishedPost = context.Tab != null && context.Tab.Flags.Contains(PublishedPostFlag);

            SetActive(publishedPostBlock, hasPublishedPost);
            
            // The overlay and the error block follow the tab's State keys, not the current page.
            SetActive(captchaOverlay, context.Tab != null && context.Tab.State.ContainsKey(CaptchaOpenKey));
            
            SetActive(captchaErrorBlock, context.Tab != null && context.Tab.State.ContainsKey(CaptchaErrorKey));
        }

        private void RenderPost()
        {
            // An empty fragment means post 1; an id such as "7" hides all three blocks.
            var postId = string.IsNullOrWhiteSpace(context.Address.Fragment) ? "1" : context.Address.Fragment.Trim();

            SetActive(postOneBlock, postId == "1");
            SetActive(postTwoBlock, postId == "2");
            SetActive(postThreeBlock, postId == "3");
        }

        /// <summary>
        /// Unwiring first, on top of the per-button remove in Wire, keeps repeated Bind calls from
        /// stacking handlers.
        /// </summary>
        private void WireListeners()
        {
            if (listenersWired)
            {
                UnwireListeners();
            }

            Wire(homeLinks, GoHome);
            Wire(profileLinks, GoProfile);
            Wire(chatLinks, GoChat);
            Wire(postOneLinks, GoPostOne);
            Wire(postTwoLinks, GoPostTwo);
            Wire(postThreeLinks, GoPostThree);
            Wire(publishButtons, OpenCaptcha);
            Wire(captchaCorrectButtons, SolveCaptcha);
            Wire(captchaWrongButtons, FailCaptcha);

            listenersWired = true;
        }

        private void UnwireListeners()
        {
            if (!listenersWired)
            {
                return;
            }

            Unwire(homeLinks, GoHome);
            Unwire(profileLinks, GoProfile);
            Unwire(chatLinks, GoChat);
            Unwire(postOneLinks, GoPostOne);
            Unwire(postTwoLinks, GoPostTwo);
            Unwire(postThreeLinks, GoPostThree);
            Unwire(publishButtons, OpenCaptcha);
            Unwire(captchaCorrectButtons, SolveCaptcha);
            Unwire(captchaWrongButtons, FailCaptcha);
            listenersWired = false;
        }

        /// <summary>
        /// Only null fields and empty arrays are filled, so inspector assignments take priority
        /// over name lookup.
        /// </summary>
        private void ResolveReferences()
        {
            if (homePage == null)
            {
                homePage = FindObject("HomePage");
            }

            if (profilePage == null)
            {
                profilePage = FindObject("ProfilePage");
            }

            if (chatPage == null)
            {
                chatPage = FindObject("ChatPage");
            }

            if (postPage == null)
            {
                postPage = FindObject("PostPage");
            }

            if (postOneBlock == null)
            {
                postOneBlock = FindObject("PostOneBlock");
            }

            if (postTwoBlock == null)
            {
                postTwoBlock = FindObject("PostTwoBlock");
            }

            if (postThreeBlock == null)
            {
                postThreeBlock = FindObject("PostThreeBlock");
            }

            if (publishedPostBlock == null)
            {
                publishedPostBlock = FindObject("PublishedPostBlock");
            }

            if (captchaOverlay == null)
            {
                captchaOverlay = FindObject("CaptchaOverlay");
            }

            if (captchaErrorBlock == null)
            {
                captchaErrorBlock = FindObject("CaptchaErrorBlock");
            }

            FillIfEmpty(ref homeLinks, "HomeLink");
            FillIfEmpty(ref profileLinks, "ProfileLink");
            FillIfEmpty(ref chatLinks, "ChatLink");
            FillIfEmpty(ref postOneLinks, "PostOneLink");
            FillIfEmpty(ref postTwoLinks, "PostTwoLink");
            FillIfEmpty(ref postThreeLinks, "PostThreeLink");
            FillIfEmpty(ref publishButtons, "PublishButton");
            FillIfEmpty(ref captchaCorrectButtons, "CaptchaCorrectButton");
            FillIfEmpty(ref captchaWrongButtons, "CaptchaWrongButton");
        }

        private GameObject FindObject(string objectName)
        {
            var found = FindChild(transform, objectName);
            return found != null ? found.gameObject : null;
        }

        /// <summary>
        /// A null or empty array is replaced; if no button matches, it becomes an empty array, so
        /// Wire still loops safely.
        /// </summary>
        private void FillIfEmpty(ref Button[] buttons, string objectName)
        {
            if (buttons is { Length: > 0 })
            {
                return;
            }

            buttons = FindButtons(objectName);
        }

        /// <summary>
        /// Inactive buttons are included. The result is sized for every button and trimmed to the
        /// matches, so 5 buttons with 2 named "HomeLink" give a length-2 array.
        /// </summary>
        private Button[] FindButtons(string objectName)
        {
            var source = GetComponentsInChildren<Button>(true);
            var result = new Button[source.Length];
            var count = 0;

            foreach (var button in source)
            {
                if (button.name.Equals(objectName, StringComparison.OrdinalIgnoreCase))
                {
                    result[count++] = button;
                }
            }

            Array.Resize(ref result, count);
            return result;
        }

        /// <summary>
        /// Depth-first search that tests each child before its descendants and returns the first
        /// name match; root's own name is never tested.
        /// </summary>
        private static Transform FindChild(Transform root, string objectName)
        {
            if (root == null)
            {
                return null;
            }

            for (var i = 0; i < root.childCount; i++)
            {
                var child = root.GetChild(i);
                if (child.name.Equals(objectName, StringComparison.OrdinalIgnoreCase))
                {
                    return child;
                }

                var deeper = FindChild(child, objectName);
                if (deeper != null)
                {
                    return deeper;
                }
            }

            return null;
        }

        /// <summary>
        /// Removing before adding means each button holds the action once, however often this runs.
        /// </summary>
        private static void Wire(Button[] buttons, UnityEngine.Events.UnityAction action)
        {
            foreach (var target in buttons)
            {
                if (target == null)
                {
                    continue;
                }

                target.onClick.RemoveListener(action);
                target.onClick.AddListener(action);
            }
        }

        private static void Unwire(Button[] buttons, UnityEngine.Events.UnityAction action)
        {
            foreach (var target in buttons)
            {
                if (target != null)
                {
                    target.onClick.RemoveListener(action);
                }
            }
        }

        /// <summary>
        /// Null targets are skipped, and SetActive is called only when the state actually changes.
        /// </summary>
        private static void SetActive(GameObject target, bool active)
        {
            if (target != null && target.activeSelf != active)
            {
                target.SetActive(active);
            }
        }
    }
}
