/*
 * A single-step captcha that passes only when the right toggle is on and no wrong toggle is on. It
 * hooks the submit button while shown and unhooks it when hidden.
 */
using System.Collections.Generic;
using Game.Windows;
using UnityEngine;
using UnityEngine.UI;

public class ImNotRobotCaptcha : BrowserCaptcha
{
    [SerializeField] private string wrongSelectionMessage = "Выбраны неправильный ответ";
    [SerializeField] private Button submitButton;
    [SerializeField] private List<Toggle> togglesWrong;
    [SerializeField] private Toggle toggleRight;

    protected override int ChallengeCount => 1;

    protected override void OnShown()
    {
        // When no button is assigned, it is looked up by name, trying "CaptchaSubmitButton" before
        // "NextButton".
        if (submitButton == null)
            submitButton = FindComponent<Button>("CaptchaSubmitButton") ??
                           FindComponent<Button>("NextButton");

        if (submitButton != null)
        {
            // Removing before adding keeps repeated showings from registering the handler twice.
            submitButton.onClick.RemoveListener(SubmitSelection);
            submitButton.onClick.AddListener(SubmitSelection);
        }
    }

    protected override void OnHidden()
    {
        if (submitButton != null)
            submitButton.onClick.RemoveListener(SubmitSelection);
    }

    private void SubmitSelection()
    {
        // Wrong toggles are checked first, so any wrong choice fails even when the right toggle is
        // also on.
        if (togglesWrong != null)
        {
            foreach (Toggle t in togglesWrong)
            {
                if (t != null && t.isOn)
                {
                    ShowError(wrongSelectionMessage);
                    return;
                }
            }
        }

        if (toggleRight != null && toggleRight.isOn)
        {
            CompleteCaptcha();
            return;
        }

        // Reached when nothing right is selected or toggleRight is unassigned.
        ShowError(wrongSelectionMessage);
    }
}
