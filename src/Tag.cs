/*
 * Empty component whose Start and Update hooks do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tag : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
