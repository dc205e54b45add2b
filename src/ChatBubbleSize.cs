/*
 * On ForceUpdate, writes maxWidth into the LayoutElement's preferred width, whatever the bubble's
 * text is.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[ExecuteAlways]
public class ChatBubbleSize : MonoBehaviour
{
    [SerializeField] public LayoutElement layoutElement;

    [SerializeField] private float maxWidth = 120f;
    public float MaxWidth => maxWidth;

    public void ForceUpdate()
    {
        layoutElement.preferredWidth = maxWidth;
    }
}
