/*
 * Gives a GameObject a lookup key: the serialized id, or the object's own name when that id is
 * blank.
 */
using UnityEngine;

public class UiNode : MonoBehaviour
{
    [SerializeField] private string id;

    public string Id
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(id))
                return id;

            return gameObject.name;
        }
    }
}
