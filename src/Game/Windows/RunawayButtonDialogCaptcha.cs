/*
 * Shows a confirmation dialog whose Yes button (LeftButton) jumps elsewhere in the panel each time
 * the mouse moves onto it. After ten jumps it stays put and can be clicked to complete, while No
 * cancels.
 */
using UnityEngine;

namespace Game.Windows
{
	public sealed class RunawayButtonDialogCaptcha : DialogBrowserCaptchaBase
	{
		private const int RequiredEscapes = 10;

		private int escapeCount;

		private bool active;

		private bool pointerInsideYesButton;

		protected override void ShowDialog()
		{
			escapeCount = 0;
			active = true;
			pointerInsideYesButton = false;
			SetMessage("Вы уверены, что хотите удалить эту фотографию?");
			ConfigureButtons("Да", CompleteCaptcha, "Нет", CancelCaptcha);
		}

		private void Update()
		{
			// Polled every frame while shown; once ten escapes are reached the button no longer
			// moves.
			if (!active || escapeCount >= RequiredEscapes || LeftButton == null)
			{
				return;
			}
			RectTransform rectTransform = LeftButton.transform as RectTransform;
			if (rectTransform != null)
			{
				bool pointerInside = RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition);
				// Only the moment the pointer enters counts, not every frame it stays inside.
				// After a move the flag is cleared, so a button landing under the pointer counts
				// as a new entry.
				if (pointerInside && !pointerInsideYesButton)
				{
					OnYesPointerEntered();
				}
				else
				{
					pointerInsideYesButton = pointerInside;
				}
			}
		}

		protected override void OnHidden()
		{
			active = false;
			pointerInsideYesButton = false;
			base.OnHidden();
		}

		private void OnYesPointerEntered()
		{
			if (escapeCount < RequiredEscapes)
			{
				escapeCount++;
				MoveButtonInsidePanel(LeftButton);
				pointerInsideYesButton = false;
			}
		}
	}
}
