using System;
using Core.Lifecycle;
using Pixelplacement;
using Pixelplacement.TweenSystem;
using UnityEngine;

namespace Game.Windows
{
    /// <summary>
    /// Короткие анимации открытия, закрытия, сворачивания и восстановления окна.
    /// Каждый обработчик завершения вызывается один раз, в конце анимации.
    /// </summary>
    public class WindowAnimation : ManagedBehaviour
    {
        #region Field

        /// <summary>
        /// Длительность анимации в секундах.
        /// </summary>
        [SerializeField] private float duration = 0.2f;

        /// <summary>
        /// Масштаб окна в начале открытия и в конце закрытия.
        /// </summary>
        [SerializeField] private float hiddenScale = 0.8f;

        /// <summary>
        /// Масштаб окна, свёрнутого в панель задач.
        /// </summary>
        [SerializeField] private float minimizedScale = 0.1f;

        /// <summary>
        /// Текущая анимация.
        /// </summary>
        private TweenBase tween;

        /// <summary>
        /// Завершение текущей анимации: конечное состояние и обработчик.
        /// </summary>
        private Action finishTween;

        #endregion

        #region Public_Methodes

        /// <summary>
        /// Проигрывает открытие окна.
        /// </summary>
        /// <param name="onComplete">Обработчик после анимации.</param>
        public void PlayOpenAnimation(Action onComplete = null)
        {
            Vector2 position = Rect.anchoredPosition;

            Play(hiddenScale, 1f, position, position, () =>
            {
                Rect.localScale = Vector3.one;
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// Проигрывает закрытие окна.
        /// </summary>
        /// <param name="onComplete">Обработчик после анимации.</param>
        public void PlayCloseAnimation(Action onComplete)
        {
            Vector2 position = Rect.anchoredPosition;

            Play(1f, hiddenScale, position, position, onComplete);
        }

        /// <summary>
        /// Сворачивает окно в панель задач. В конце окно неактивно, а его положение и масштаб
        /// возвращены.
        /// </summary>
        /// <param name="taskBar">Панель задач.</param>
        /// <param name="onComplete">Обработчик после анимации.</param>
        public void PlayMinimizeAnimation(RectTransform taskBar, Action onComplete)
        {
            Vector2 position = Rect.anchoredPosition;

            Play(1f, minimizedScale, position, position + TowardTaskBar(taskBar), () =>
            {
                gameObject.SetActive(false);
                Rect.localScale = Vector3.one;
                Rect.anchoredPosition = position;
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// Активирует окно и разворачивает его из панели задач на его место.
        /// </summary>
        /// <param name="taskBar">Панель задач.</param>
        /// <param name="onComplete">Обработчик после анимации.</param>
        public void PlayRestoreAnimation(RectTransform taskBar, Action onComplete)
        {
            FinishRunning();
            gameObject.SetActive(true);

            Vector2 position = Rect.anchoredPosition;

            Play(minimizedScale, 1f, position + TowardTaskBar(taskBar), position, () =>
            {
                Rect.localScale = Vector3.one;
                Rect.anchoredPosition = position;
                onComplete?.Invoke();
            });
        }

        #endregion

        #region Private_Methodes

        /// <summary>
        /// Трансформ окна.
        /// </summary>
        private RectTransform Rect => (RectTransform)transform;

        /// <summary>
        /// Запускает анимацию масштаба и положения. Незавершённая анимация сначала завершается.
        /// </summary>
        private void Play(float fromScale, float toScale, Vector2 fromPosition, Vector2 toPosition, Action onEnd)
        {
            FinishRunning();

            RectTransform rect = Rect;
            finishTween = onEnd;

            Action<float> apply = value =>
            {
                rect.localScale = Vector3.one * Mathf.LerpUnclamped(fromScale, toScale, value);
                rect.anchoredPosition = Vector2.LerpUnclamped(fromPosition, toPosition, value);
            };

            // The tween moves from the next frame on, so the first state is shown at once.
            apply(0f);
            tween = Tween.Value(0f, 1f, apply, duration, 0f, Tween.EaseInOut, Tween.LoopType.None, null, () =>
            {
                tween = null;
                Finish();
            });
        }

        /// <summary>
        /// Останавливает текущую анимацию и сразу применяет её завершение.
        /// </summary>
        private void FinishRunning()
        {
            if (tween != null)
            {
                tween.Stop();
                tween = null;
            }

            Finish();
        }

        /// <summary>
        /// Вызывает завершение анимации один раз.
        /// </summary>
        private void Finish()
        {
            Action finish = finishTween;
            finishTween = null;
            finish?.Invoke();
        }

        /// <summary>
        /// Смещение от окна к панели задач в пространстве родителя окна.
        /// </summary>
        private Vector2 TowardTaskBar(RectTransform taskBar)
        {
            if (taskBar == null || transform.parent == null)
            {
                return Vector2.zero;
            }

            return transform.parent.InverseTransformPoint(taskBar.position) - transform.localPosition;
        }

        /// <summary>
        /// Останавливает анимацию уничтоженного окна.
        /// </summary>
        private void OnDestroy()
        {
            tween?.Stop();
        }

        #endregion
    }
}
