/*
 * Drives a VPN on/off switch. A knob image slides between two cached anchored positions while the
 * on/off images and a status label are swapped. While the window is enabled it listens to the
 * service's OnConnectionChanged event and redraws instantly through UpdateView. Ready wires the
 * button, caches both knob positions and draws the current state, and UpdateView and ClickVPN
 * depend on those caches. A click toggles the service, then tweens CircleOff toward the side
 * matching the new state and calls NotifyConnectionChanged once the tween completes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using Core.Foundation;
using Game.Windows;
using Pixelplacement;


public class VPNWindow : BaseWindow
{
    [SerializeField] private Button SwitchVPN;

    [SerializeField] private Image CircleOff;
    [SerializeField] private Image CircleOn;
    [SerializeField] private Image LineOff;
    [SerializeField] private Image LineOn;
    [SerializeField] private TMP_Text TextConnection;

    private const string VPN_CONNECTION_TEXT = "Подключено";
    private const string VPN_DISCONNECTION_TEXT = "Не подключено";

    private Vector2 cachedLeftPosition;
    private Vector2 cachedRightPosition;

    protected override void OnEnable()
    {
        base.OnEnable();
        VPNService.I.OnConnectionChanged += UpdateView;
    }

    protected override void OnDisable()
    {
        // Unity's implicit bool is false once the service object is destroyed, for example during
        // teardown, so unsubscribing is skipped in that case.
        if (VPNService.I)
        {
            VPNService.I.OnConnectionChanged -= UpdateView;
        }
        base.OnDisable();
    }

    protected override void Ready()
    {
        base.Ready();
        SwitchVPN.onClick.AddListener(ClickVPN);
        // CircleOff's layout position becomes the "off" spot and CircleOn's becomes the "on" spot.
        // Both are read before any tween has moved the knob.
        cachedLeftPosition = CircleOff.rectTransform.anchoredPosition;
        cachedRightPosition = CircleOn.rectTransform.anchoredPosition;
        UpdateView();
    }

    private void UpdateView()
    {
        if (VPNService.I.IsVPNConnected)
        {
            // CircleOff is moved to the right even while hidden, so a later disconnect tween
            // starts from the "on" side.
            CircleOff.rectTransform.anchoredPosition = cachedRightPosition;
            CircleOff.gameObject.SetActive(false);
            LineOff.gameObject.SetActive(false);
            CircleOn.gameObject.SetActive(true);
            LineOn.gameObject.SetActive(true);
            TextConnection.text = VPN_CONNECTION_TEXT;
        }
        else
        {
            CircleOff.rectTransform.anchoredPosition = cachedLeftPosition;
            CircleOff.gameObject.SetActive(true);
            LineOff.gameObject.SetActive(true);
            CircleOn.gameObject.SetActive(false);
            LineOn.gameObject.SetActive(false);
            TextConnection.text = VPN_DISCONNECTION_TEXT;
        }
    }

    private void ClickVPN()
    {
        // The branch below reads the connection state after this toggle, so it animates toward the
        // new state.
        VPNService.I.ToggleVPN(false);

        if (VPNService.I.IsVPNConnected == true)
        {
            AudioManager.I.Play("VPN");
            // Connecting passes no start callback. The visuals swap and the notification fire only
            // when the 0.3-second tween completes, and the final true makes the tween follow
            // Time.timeScale.
            Tween.AnchoredPosition(CircleOff.rectTransform, cachedRightPosition, 0.3f, 0f, Tween.EaseInOut, Tween.LoopType.None, null,
                () =>
                {
                    CircleOff.gameObject.SetActive(false);
                    LineOff.gameObject.SetActive(false);
                    CircleOn.gameObject.SetActive(true);
                    LineOn.gameObject.SetActive(true);
                    TextConnection.text = VPN_CONNECTION_TEXT;
                    VPNService.I.NotifyConnectionChanged();
                }, true);
        }
        else
        {
            AudioManager.I.Play("VPN");
            // Disconnecting swaps the visuals in the start callback, so the off knob is visible
            // while it slides left. The notification still waits for the completion callback.
            Tween.AnchoredPosition(CircleOff.rectTransform, cachedLeftPosition, 0.3f, 0f, Tween.EaseInOut, Tween.LoopType.None,
                () =>
                {
                    CircleOff.gameObject.SetActive(true);
                    LineOff.gameObject.SetActive(true);
                    CircleOn.gameObject.SetActive(false);
                    LineOn.gameObject.SetActive(false);
                    TextConnection.text = VPN_DISCONNECTION_TEXT;
                }, 
                () =>{
                    VPNService.I.NotifyConnectionChanged();
                }, true);
        }
    }
}
