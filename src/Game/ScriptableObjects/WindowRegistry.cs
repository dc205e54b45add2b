/*
 * An asset that holds a list of windows and one modal window, so callers can look up a window by
 * its type.
 */
using System.Collections.Generic;
using Game.Windows;
using UnityEngine;

namespace Game.ScriptableObjects
{
    [CreateAssetMenu(fileName = "WindowRegistry", menuName = "WindowRegistry")]
    public class WindowRegistry : ScriptableObject
    {
        [SerializeField] private List<BaseWindow> windows;
        [SerializeField] private ModalWindow modalWindow;

        /// <summary>
        /// Linear search that returns the first entry of the given type. With duplicate types,
        /// later entries are never found; it returns null when nothing matches.
        /// </summary>
        public BaseWindow GetWindow(WindowType windowType)
        {
            foreach (var window in windows)
            {
                if (window.WindowType == windowType)
                    return window;
            }
            return null;
        }
        
        public ModalWindow GetModalWindow()
        {
            return modalWindow;
        }
    }
}
