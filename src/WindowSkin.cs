/*
 * Applies one serialized colour set to a window's title bar, title text, content background and
 * outline once, on Awake. Any reference that is not assigned is skipped, and so is any null entry
 * in imagesOutline.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WindowSkin : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Image[] imagesOutline;
    [SerializeField] private Outline outline;
    [SerializeField] private Image backgroundContent;
    [SerializeField] private Image titleBar;
    [SerializeField] private TMP_Text title;
    private void Awake() => ApplySkin();

    /// <summary>
    /// Called on Awake. The outline colour is used for both the Outline effect and every image in
    /// imagesOutline.
    /// </summary>
    private void ApplySkin()
    {
        if (titleBar != null) titleBar.color = colorTitle;
        if (title != null) title.color = colorTitleText;
        if (backgroundContent != null) backgroundContent.color = colorBackgroundContent;
        if (outline != null) outline.effectColor = colorOutline;
        if (imagesOutline != null)
            foreach (var img in imagesOutline)
                if (img != null) img.color = colorOutline;
    }

    /// <summary>
    /// Defaults used until they are changed in the Inspector. Color32 channel bytes become 0–1
    /// floats, so 71 becomes about 0.278.
    /// </summary>
    [Header("Colors")]
    [SerializeField] private Color colorTitle           = Color.white;
    [SerializeField] private Color colorTitleText       = Color.black;
    [SerializeField] private Color colorOutline         = new Color32(71, 66, 61, 255);
    [SerializeField] private Color colorBackgroundContent = new Color32(245, 215, 189, 255);

}
