/*
 * Drives the cursor as an animated software cursor, with one preset of texture frames for each
 * pointer state, and steps through the frames on unscaled time each tick. Normal, hover and wait
 * states loop. A click plays once and then switches to returnStateAfterOneShot; SetState calls
 * that arrive during the click only replace that return state and do not interrupt the click.
 * Every real state switch resets the frame index and timer and draws frame zero at once. On
 * destroy the default cursor is restored.
 */
using Core.Foundation;
using Core.Lifecycle;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Pointer
{
    public class PointerController : SingletonManaged<PointerController>
    {
        [SerializeField] private PointerPreset normalPointer;
        [SerializeField] private PointerPreset hoverPointer;
        [SerializeField] private PointerPreset clickPointer;
        [SerializeField] private PointerPreset waitPointer;

        /// <summary>
        /// This starts as None so that the SetState(Normal) call in Ready is not skipped by the
        /// same-state check in ChangeState.
        /// </summary>
        private PointerState currentState = PointerState.None;
        private PointerState returnStateAfterOneShot;

        private bool isOneShotPlaying;

        private int currentFrameIndex;
        private float timer;

        protected override void Ready()
        {
            SetState(PointerState.Normal);
        }

        protected override void Tick()
        {
            var pointer = GetPointer(currentState);

            if (!IsValid(pointer))
                return;

            // A single-frame preset has nothing to animate, so a one-frame click ends on the very
            // next tick instead of after one frame duration.
            if (pointer.frames.Length <= 1)
            {
                if (isOneShotPlaying)
                    FinishOneShot();

                return;
            }

            timer += Time.unscaledDeltaTime;

            // At the default 12 frames per second a frame lasts about 0.083 s. IsValid has already
            // rejected rates of zero or less, so no division by zero happens here.
            var frameDuration = 1f / pointer.framesPerSecond;

            if (timer < frameDuration)
                return;

            // Subtracting instead of zeroing keeps the leftover time so pacing does not drift.
            // Still, at most one frame is advanced per tick, even if several durations have
            // passed.
            timer -= frameDuration;

            if (isOneShotPlaying)
            {
                // The one-shot ends one frame duration after its last frame is shown. With 3
                // frames, PlayClick shows frame 0, the next two intervals show frames 1 and 2, and
                // the third interval calls FinishOneShot.
                if (currentFrameIndex >= pointer.frames.Length - 1)
                {
                    FinishOneShot();
                    return;
                }

                currentFrameIndex++;
                ApplyFrame(pointer, currentFrameIndex);
            }
            else
            {
                // Looping states wrap around: with 4 frames the index runs 0, 1, 2, 3, 0.
                currentFrameIndex = (currentFrameIndex + 1) % pointer.frames.Length;
                ApplyFrame(pointer, currentFrameIndex);
            }
        }

        public void SetState(PointerState state)
        {
            if (isOneShotPlaying)
            {
                returnStateAfterOneShot = state;
                return;
            }

            ChangeState(state);
        }

        /// <summary>
        /// This bypasses ChangeState, so it always restarts the click from frame 0, even when a
        /// click is already playing. The given return state replaces any earlier one.
        /// </summary>
        public void PlayClick(PointerState returnState)
        {
            returnStateAfterOneShot = returnState;

            currentState = PointerState.Click;
            isOneShotPlaying = true;

            ResetAnimation();
            ApplyFirstFrame();
        }

        private void FinishOneShot()
        {
            isOneShotPlaying = false;
            ChangeState(returnStateAfterOneShot);
        }

        private void ChangeState(PointerState state)
        {
            // Skips an unchanged state so that repeated SetState calls with the same value do not
            // restart the animation.
            if (currentState == state && !isOneShotPlaying)
                return;

            currentState = state;
            isOneShotPlaying = false;

            ResetAnimation();
            ApplyFirstFrame();
        }

        private void ResetAnimation()
        {
            currentFrameIndex = 0;
            timer = 0;
        }

        private void ApplyFirstFrame()
        {
            var pointer = GetPointer(currentState);

            if (!IsValid(pointer))
                return;

            ApplyFrame(pointer, 0);
        }

        private void ApplyFrame(PointerPreset pointer, int frameIndex)
        {
            // A hidden or locked cursor is made visible and unlocked again whenever any frame is
            // applied.
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;

            // In software mode Unity draws the texture itself. hotSpot is the click point,
            // measured from the texture's top-left corner.
            Cursor.SetCursor(
                pointer.frames[frameIndex],
                pointer.hotSpot,
                CursorMode.ForceSoftware);
        }

        private PointerPreset GetPointer(PointerState state)
        {
            // Any other state, including None, falls back to the normal preset.
            return state switch
            {
                PointerState.Normal => normalPointer,
                PointerState.Hover => hoverPointer,
                PointerState.Click => clickPointer,
                PointerState.Wait => waitPointer,
                _ => normalPointer
            };
        }

        /// <summary>
        /// A preset is usable when it is present, has at least one frame, its first frame is set
        /// and its rate is positive. For an unusable preset, Tick and ApplyFirstFrame do nothing,
        /// which leaves the previous cursor image in place.
        /// </summary>
        private bool IsValid(PointerPreset pointer)
        {
            return pointer != null
                   && pointer.frames != null
                   && pointer.frames.Length > 0
                   && pointer.frames[0] != null
                   && pointer.framesPerSecond > 0;
        }

        protected override void OnDestroy()
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }

    /// <summary>
    /// The inspector-edited animation for one pointer state: its frames play in order at
    /// framesPerSecond and all share one hotSpot.
    /// </summary>
    [System.Serializable]
    public class PointerPreset
    {
        public Texture2D[] frames;
        public Vector2 hotSpot;
        public float framesPerSecond = 12f;
    }
}
