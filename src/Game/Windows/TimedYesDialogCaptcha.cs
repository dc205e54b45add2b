/*
 * Shows a confirmation dialog whose Yes button starts hidden. In an endless loop, it appears for
 * half a second after each random wait of 3 to 5 seconds, so it can only be clicked in those
 * windows; No stays visible and cancels.
 */
using System.Collections;
using UnityEngine;

namespace Game.Windows
{
	public sealed class TimedYesDialogCaptcha : DialogBrowserCaptchaBase
	{
		private const float MinDelay = 3f;

		private const float MaxDelay = 5f;

		private const float VisibleDuration = 0.5f;

		protected override void ShowDialog()
		{
			SetMessage("Вы уверены, что хотите удалить эту фотографию?");
			ConfigureButtons("Да", CompleteCaptcha, "Нет", CancelCaptcha);
			SetButtonVisible(LeftButton, visible: false);
			StartCoroutine(ShowYesButtonRoutine());
		}

		private IEnumerator ShowYesButtonRoutine()
		{
			while (true)
			{
				yield return new WaitForSeconds(Random.Range(MinDelay, MaxDelay));
				SetButtonVisible(LeftButton, visible: true);
				yield return new WaitForSeconds(VisibleDuration);
				SetButtonVisible(LeftButton, visible: false);
			}
		}
	}
}
