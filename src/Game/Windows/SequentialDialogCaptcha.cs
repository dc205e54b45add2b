/*
 * Walks through six fixed confirmation questions, each with two button labels and one label that
 * counts as correct. The correct label sits sometimes on the left and sometimes on the right, and
 * its wording varies. A click whose label differs from the step's correct text cancels at once,
 * while six correct clicks complete the captcha.
 */
namespace Game.Windows
{
	public sealed class SequentialDialogCaptcha : DialogBrowserCaptchaBase
	{
		private readonly struct Step
		{
			public readonly string Message;

			public readonly string LeftText;

			public readonly string RightText;

			public readonly string CorrectText;

			public Step(string message, string leftText, string rightText, string correctText)
			{
				Message = message;
				LeftText = leftText;
				RightText = rightText;
				CorrectText = correctText;
			}
		}

		private readonly Step[] steps = new Step[]
		{
			new Step("Вы уверены, что хотите удалить эту фотографию?", "Да", "Нет", "Да"),
			new Step("Вы действительно уверены?", "Да", "Нет", "Да"),
			new Step("Точно?", "Не точно", "Точно", "Точно"),
			new Step("А если подумать?", "Да", "Нет", "Да"),
			new Step("Может не стоит?", "Не стоит", "Стоит", "Стоит"),
			new Step("Вы действительно уверены?", "Нет", "Да", "Да")
		};

		private int stepIndex;

		protected override void ShowDialog()
		{
			stepIndex = 0;
			ShowStep();
		}

		private void ShowStep()
		{
			Step step = steps[stepIndex];
			SetMessage(step.Message);
			// The closures capture this step's labels, and Choose compares the clicked label's
			// text, not the button side, with CorrectText.
			ConfigureButtons(step.LeftText, delegate
			{
				Choose(step.LeftText);
			}, step.RightText, delegate
			{
				Choose(step.RightText);
			});
		}

		private void Choose(string value)
		{
			if (value != steps[stepIndex].CorrectText)
			{
				CancelCaptcha();
				return;
			}
			stepIndex++;
			if (stepIndex >= steps.Length)
			{
				CompleteCaptcha();
			}
			else
			{
				ShowStep();
			}
		}
	}
}
