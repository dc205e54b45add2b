/*
 * Shows the posts held by YSiteService as instantiated views on a browser page and lets the player
 * delete them, sometimes behind a captcha. Bind receives the page context, builds views for the
 * existing posts and restores a captcha left open in the tab, while Ready subscribes to the
 * service so later additions and removals update the views. A remove click either deletes the post
 * through the service at once or shows a captcha, and the pending post's id is kept in the tab
 * state until the captcha is solved or cancelled.
 */
using Core.Lifecycle;
using UnityEngine;
using UnityEngine.Events;
using Object=UnityEngine.Object;

namespace Game.Windows
{
    public sealed class YSiteController : ManagedBehaviour, IBrowserSiteController
    {
        private const string CaptchaPostKey = "y.captcha.post";
        /// <summary>
        /// Static, so one RequireCaptchaOnNextRemove call applies to every instance until a captcha
        /// is solved.
        /// </summary>
        private static bool forceCaptchaOnNextRemove;

        [SerializeField] private RectTransform ContainerForPosts;
        [SerializeField] private GameObject prefabPostTemplate;
        /// <summary>
        /// Direct deletions allowed before removal asks for a captcha; a negative value turns this
        /// trigger off. Example: with 3, the first three removals go through and the fourth asks,
        /// if its post has a captcha id the context knows.
        /// </summary>
        [SerializeField] private int deletedPostsBeforeCaptcha = -1;

        private BrowserSiteContext context;
        private YSiteService.Post pendingPostForCaptcha;
        private int deletedPostsSinceCaptcha;

        /// <summary>
        /// Views keyed by post idUnique; used to find a view when its post is removed and to skip
        /// building a second view for a post that already has one.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, GameObject> viewPosts =
            new System.Collections.Generic.Dictionary<string, GameObject>();

        public static void RequireCaptchaOnNextRemove()
        {
            forceCaptchaOnNextRemove = true;
        }

        public void Bind(BrowserSiteContext siteContext)
        {
            context = siteContext;
            AddPosts();
            RestoreCaptchaIfNeeded();
        }

        protected override void Ready()
        {
            YSiteService.I.OnPostAdded += OnPostAdded;
            YSiteService.I.OnPostRemoved += OnPostRemoved;
        }

        private void OnDestroy()
        {
            if (YSiteService.I != null)
            {
                YSiteService.I.OnPostAdded -= OnPostAdded;
                YSiteService.I.OnPostRemoved -= OnPostRemoved;
            }
        }

        private void OnPostRemoved(YSiteService.Post post)
        {
            // Posts with no view here are ignored, so no sound plays for them.
            if (!viewPosts.TryGetValue(post.idUnique, out var postGameObject))
                return;

            AudioManager.I.Play("Delete");
            Object.Destroy(postGameObject);
            viewPosts.Remove(post.idUnique);
        }

        private void OnPostAdded(YSiteService.Post post)
        {
            AddPost(post);
        }

        private void AddPosts()
        {
            foreach (var post in YSiteService.I.PostsList)
            {
                AddPost(post);
            }
        }

        private void AddPost(YSiteService.Post post)
        {
            if (viewPosts.ContainsKey(post.idUnique))
                return;

            var postGameObject = Instantiate(prefabPostTemplate, ContainerForPosts);
            postGameObject.SetActive(true);
            var uiScope = postGameObject.GetComponent<UiScope>();

            uiScope.Text("UsernameData").text = post.UsernameDate;
            uiScope.Text("Message").text = post.Message;
            uiScope.Image("Avatar").sprite = post.Avatar;
            uiScope.Button("ButtonRemove").onClick.AddListener(() =>
            {
                PreRemovePost(post);
            });

            viewPosts.Add(post.idUnique, postGameObject);
        }

        private void PreRemovePost(YSiteService.Post post)
        {
            if (post == null)
                return;

            if (ShouldRequireCaptcha(post))
            {
                ShowCaptcha(post);
                return;
            }

            RemovePost(post);
        }

        private bool ShouldRequireCaptcha(YSiteService.Post post)
        {
            if (post == null || string.IsNullOrWhiteSpace(post.CaptchaId))
                return false;

            var counterTriggerReached = deletedPostsBeforeCaptcha >= 0 && deletedPostsSinceCaptcha >= deletedPostsBeforeCaptcha;
            // A post without a captcha id never asks. Otherwise either the static flag or the
            // counter can trigger the captcha, and the context must also know the id.
            return (forceCaptchaOnNextRemove || counterTriggerReached) && context.HasCaptchaId(post.CaptchaId);
        }

        private void RemovePost(YSiteService.Post post)
        {
            YSiteService.I.RemovePost(post);
            // Only direct deletions count here; solving a captcha resets the counter instead.
            deletedPostsSinceCaptcha++;
        }

        private void ShowCaptcha(YSiteService.Post post)
        {
            // If the captcha cannot be shown, the post is deleted directly and counts toward the
            // next captcha.
            if (!ShowCaptcha(post, true))
                RemovePost(post);
        }

        /// <summary>
        /// Returns false and changes nothing when the post has no captcha id or the context does
        /// not show the captcha; otherwise remembers the post and, when saveState is true, stores
        /// its id in the tab state.
        /// </summary>
        private bool ShowCaptcha(YSiteService.Post post, bool saveState)
        {
            if (post == null || string.IsNullOrWhiteSpace(post.CaptchaId))
                return false;

            var shown = context.ShowCaptcha(post.CaptchaId, OnCaptchaSolved, CancelCaptcha);
            if (!shown)
                return false;

            pendingPostForCaptcha = post;

            if (saveState)
                SaveCaptchaState(post.idUnique);

            return true;
        }

        private void RestoreCaptchaIfNeeded()
        {
            // A captcha that was open in this tab is shown again for its post, with saveState
            // false because the id is already stored; a post that no longer exists or whose
            // captcha cannot be shown clears the stored state.
            if (context.Tab == null || !context.Tab.State.TryGetValue(CaptchaPostKey, out var postId))
                return;

            var post = YSiteService.I.GetPost(postId);
            if (post == null)
            {
                ClearCaptchaState();
                return;
            }

            if (!ShowCaptcha(post, false))
                ClearCaptchaState();
        }

        private void OnCaptchaSolved()
        {
            var post = pendingPostForCaptcha;
            pendingPostForCaptcha = null;
            ClearCaptchaState();

            // The post may have been removed while the captcha was open, so it is removed only if
            // the service still has it. The removal goes to the service directly, so the counter
            // is not raised and is reset to zero right after.
            if (post != null && YSiteService.I.GetPost(post.idUnique) != null)
                YSiteService.I.RemovePost(post);

            deletedPostsSinceCaptcha = 0;
            forceCaptchaOnNextRemove = false;
        }

        private void CancelCaptcha()
        {
            // Cancelling keeps the post and leaves the counter and the static flag as they were.
            pendingPostForCaptcha = null;
            ClearCaptchaState();
        }

        private void SaveCaptchaState(string postId)
        {
            if (context.Tab == null || string.IsNullOrEmpty(postId))
                return;

            context.Tab.State[CaptchaPostKey] = postId;
        }

        private void ClearCaptchaState()
        {
            // Without a tab, neither the stored id nor the context's captcha is cleared.
            if (context.Tab == null)
                return;

            context.Tab.State.Remove(CaptchaPostKey);
            context.ClearCaptcha();
        }
    }
}
