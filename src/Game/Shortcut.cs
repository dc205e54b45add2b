/*
 * Opens the window of the configured type through the window system each time the linked button is
 * clicked; the click listener is added once, in Ready.
 */
using Core.Lifecycle;
using Game.Windows;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class Shortcut : ManagedBehaviour
    {
        [SerializeField] private Button link;
        [SerializeField] private WindowType windowType;

        protected override void Ready()
        {
            link.onClick.AddListener(LinkClicked);
        }

        private void LinkClicked()
        {
            WindowSystem.I.OpenWindow(windowType);
        }
    }

}
