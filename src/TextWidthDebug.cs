/*
 * ForceUpdate sizes the layout to the text's single-line width plus padding, capped at maxWidth.
 * Nothing in OnEnable or Update triggers it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[ExecuteAlways]
public class TextWidthDebug : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private LayoutElement layoutElement;
    [SerializeField] private float maxWidth = 120f;
    [SerializeField] private float padding = 20f; // рамки + отступы

    private void OnEnable()
    {
    }

    private void Update()
    {
    }

    public void ForceUpdate()
    {
        if (text == null || layoutElement == null)
            return;

        // Получаем ширину без переноса (в 1 строку)
        Vector2 preferred = text.GetPreferredValues(
            text.text,
            Mathf.Infinity,
            Mathf.Infinity
        );

        float width = preferred.x + padding;

        layoutElement.preferredWidth = Mathf.Min(width, maxWidth);
        // A negative flexible width makes the LayoutElement ignore that setting.
        layoutElement.flexibleWidth = -1f;
    }
}
