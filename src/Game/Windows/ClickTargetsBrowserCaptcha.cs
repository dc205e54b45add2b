/*
 * Runs a moving-target clicking challenge inside a browser captcha. When it is shown, a coroutine
 * spawns buttons one at a time at spawnInterval, up to maxTargets of them. Each button slides from
 * just outside one edge of the play area to the far side over targetLifetime, then removes itself.
 * Each click raises a shared counter, and reaching requiredClicks calls CompleteCaptcha. If
 * spawning ends and every target is gone with too few clicks, retryMessage is shown, and after
 * retryDelay the round restarts from zero. The activeTargets list is shared by spawning, movement,
 * clicks and cleanup, and hiding stops every coroutine before destroying leftover targets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows
{
    public sealed class ClickTargetsBrowserCaptcha : BrowserCaptcha
    {
        [SerializeField] private RectTransform playArea;
        [SerializeField] private Button targetPrefab;
        
        /// <summary>
        /// Clicks needed to pass; CanShow refuses zero or negative values, and it refuses a value
        /// above maxTargets, since the round could then never succeed.
        /// </summary>
        [SerializeField] private int requiredClicks = 8;
        [SerializeField] private int maxTargets = 12;
        [SerializeField] private float spawnInterval = 0.45f;
        [SerializeField] private float targetLifetime = 1.4f;
        [SerializeField] private float retryDelay = 0.8f;
        [SerializeField] private Vector2 targetSize = new Vector2(28f, 28f);
        [SerializeField] private Color targetColor = new Color(1f, 0.35f, 0.35f, 1f);
        [SerializeField] private string retryMessage = "Try again";

        /// <summary>
        /// Live target objects; removed on click, on lifetime expiry, or in bulk by ClearTargets.
        /// </summary>
        private readonly List<GameObject> activeTargets = new();
        private int clickedTargets;

        /// <summary>
        /// Needs a play area, either assigned or taken from this object's own RectTransform, as
        /// OnShown falls back to it.
        /// </summary>
        protected override bool CanShow => requiredClicks > 0 && maxTargets >= requiredClicks &&
                                           (playArea != null || transform is RectTransform);

        protected override void OnShown()
        {
            if (playArea == null)
            {
                playArea = transform as RectTransform;
            }

            // The counter and targets are reset before the spawn coroutine starts, so a second
            // showing begins a fresh round.
            clickedTargets = 0;
            ClearTargets();
            ClearError();
            StartCoroutine(SpawnRoutine());
        }

        protected override void OnHidden()
        {
            // This also stops every MoveTarget coroutine, so ClearTargets is left to destroy the
            // targets those coroutines would have removed.
            StopAllCoroutines();
            ClearTargets();
        }

        /// <summary>
        /// The wait follows every spawn, including the last, so 12 targets at 0.45 s keep this loop
        /// running about 5.4 s.
        /// </summary>
        private IEnumerator SpawnRoutine()
        {
            var spawned = 0;

            while (spawned < maxTargets && clickedTargets < requiredClicks)
            {
                SpawnTarget();
                yield return new WaitForSeconds(spawnInterval);
                spawned++;
            }

            // Targets still in flight can still be clicked, so the round waits until they are
            // clicked or expire.
            while (activeTargets.Count > 0 && clickedTargets < requiredClicks)
            {
                yield return null;
            }

            // Success was already reported by ClickTarget, so the coroutine just ends here.
            if (clickedTargets >= requiredClicks)
            {
                yield break;
            }

            ShowError(retryMessage);
            yield return new WaitForSeconds(retryDelay);

            clickedTargets = 0;
            ClearTargets();
            ClearError();
            // A new coroutine runs the next round, and this one ends right after.
            StartCoroutine(SpawnRoutine());
        }

        private void SpawnTarget()
        {
            if (playArea == null)
            {
                return;
            }

            var button = CreateTarget();
            // A prefab whose root lacks a RectTransform cannot be placed in the UI, so it is
            // discarded.
            if (button.transform is not RectTransform targetRect)
            {
                Destroy(button.gameObject);
                return;
            }

            // Passing false keeps local layout values, so sizeDelta and anchoredPosition are
            // measured in the play area's space.
            targetRect.SetParent(playArea, false);
            targetRect.sizeDelta = targetSize;
            button.gameObject.SetActive(true);

            // Integer Random.Range excludes its maximum, giving edges 0 to 3.
            var edge = Random.Range(0, 4);
            var startPosition = RandomEdgePosition(edge, 1.15f);
            // The same edge with the negative multiplier mirrors it to the far side, so the path
            // crosses the area.
            var endPosition = RandomEdgePosition(edge, -1.15f);
            targetRect.anchoredPosition = startPosition;

            var targetObject = button.gameObject;
            activeTargets.Add(targetObject);

            // The lambda captures this target's object, so each button reports itself.
            button.onClick.AddListener(() => ClickTarget(targetObject));
            StartCoroutine(MoveTarget(targetObject, startPosition, endPosition));
        }

        private Button CreateTarget()
        {
            if (targetPrefab != null)
            {
                return Instantiate(targetPrefab);
            }

            var targetObject = new GameObject(
                "CaptchaTarget",
                typeof(RectTransform),
                typeof(Image),
                typeof(Button));

            var image = targetObject.GetComponent<Image>();
            image.color = targetColor;

            var button = targetObject.GetComponent<Button>();
            button.targetGraphic = image;
            return button;
        }

        /// <summary>
        /// The loop ends early if a click destroyed the object; Lerp clamps the final fraction,
        /// which can pass 1 on the last frame.
        /// </summary>
        private IEnumerator MoveTarget(GameObject targetObject, Vector2 start, Vector2 end)
        {
            var elapsed = 0f;
            var rect = targetObject.transform as RectTransform;
            while (targetObject != null && elapsed < targetLifetime)
            {
                elapsed += Time.deltaTime;
                if (rect != null)
                {
                    rect.anchoredPosition = Vector2.Lerp(start, end, elapsed / targetLifetime);
                }

                yield return null;
            }

            // Only targets that timed out reach here; clicked ones were already removed.
            if (targetObject != null)
            {
                RemoveTarget(targetObject, true);
            }
        }

        private void ClickTarget(GameObject targetObject)
        {
            if (targetObject == null)
            {
                return;
            }

            clickedTargets++;
            RemoveTarget(targetObject, true);

            // The check follows every click, so the click that reaches requiredClicks triggers
            // completion.
            if (clickedTargets >= requiredClicks)
            {
                CompleteCaptcha();
            }
        }

        /// <summary>
        /// Removal from the list happens even when the object is already destroyed.
        /// </summary>
        private void RemoveTarget(GameObject targetObject, bool destroy)
        {
            activeTargets.Remove(targetObject);
            if (destroy && targetObject != null)
            {
                Destroy(targetObject);
            }
        }

        private void ClearTargets()
        {
            foreach (var target in activeTargets)
            {
                if (target != null)
                {
                    Destroy(target);
                }
            }

            activeTargets.Clear();
        }

        private Vector2 RandomEdgePosition(int edge, float multiplier)
        {
            // Without a play area, a 240×160 rect is assumed.
            var rect = playArea != null ? playArea.rect : new Rect(0f, 0f, 240f, 160f);
            // The floor of 1 keeps the ranges non-empty for a zero-size rect.
            var halfWidth = Mathf.Max(1f, rect.width * 0.5f);
            var halfHeight = Mathf.Max(1f, rect.height * 0.5f);

            // Edges are top (0), bottom (1), left (2) and right (any other). For a 240×160 area,
            // edge 0 with 1.15 gives y = 92, and with -1.15 gives y = -92. The free coordinate is
            // drawn again on each call, so paths run at an angle.
            return edge switch
            {
                0 => new Vector2(Random.Range(-halfWidth, halfWidth), halfHeight * multiplier),
                1 => new Vector2(Random.Range(-halfWidth, halfWidth), -halfHeight * multiplier),
                2 => new Vector2(-halfWidth * multiplier, Random.Range(-halfHeight, halfHeight)),
                _ => new Vector2(halfWidth * multiplier, Random.Range(-halfHeight, halfHeight))
            };
        }
    }
}
