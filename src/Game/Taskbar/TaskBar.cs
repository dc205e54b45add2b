/*
 * A singleton taskbar. Whenever the window system reports a change to the window list, it rebuilds
 * one ItemTask per window. On a focus change it only toggles the highlights of the existing
 * entries. An entry is shown active only when its window is the focused one and is active in the
 * hierarchy. On each fixed tick it also refreshes a clock text whose digits are made monospace.
 */
using System;
using System.Collections.Generic;
using Core.Foundation;
using Core.Helpers;
using Game.Windows;
using TMPro;
using UnityEngine;

namespace Game.Taskbar
{
    public class TaskBar : SingletonManaged<TaskBar>
    {
        [SerializeField] private ItemTask prefabItemTask;
        [SerializeField] private Transform containerTasks;
        [SerializeField] private TMP_Text timeText;

        List<ItemTask> itemTasks = new();

        /// <summary>
        /// This subscribes in OnEnable and unsubscribes in OnDisable, so the handlers run only
        /// while the taskbar is enabled. WindowSystem.I must already exist when this object is
        /// enabled.
        /// </summary>
        void OnEnable()
        {
            WindowSystem.I.OnChangeWindow += ChangeWindow;
            WindowSystem.I.OnFocusWindowChanged += FocusWindowChanged;
        }

        private void OnDisable()
        {
            WindowSystem.I.OnChangeWindow -= ChangeWindow;
            WindowSystem.I.OnFocusWindowChanged -= FocusWindowChanged;
        }

        protected override void Ready()
        {
            timeText.richText = true;
            UpdateTime();
        }

        protected override void FixedTick()
        {
            UpdateTime();
        }

        private void UpdateTime()
        {
            // Gives the 24-hour time followed by day, month and year.
            var origin = DateTime.Now.ToString("HH:mm dd.MM.yyyy");

            timeText.text = TextMeshProTextUtility.MakeDigitsMonospace(0.5f, origin);
        }

        void ChangeWindow()
        {
            // Rebuilds from scratch: every old entry is destroyed, and one new entry is created
            // per window in the order of WindowSystem.I.Windows.
            foreach (var itemTask in itemTasks)
                Destroy(itemTask.gameObject);

            itemTasks.Clear();
        
            var focusedWindow = WindowSystem.I.FocusWindow;

            foreach (var window in WindowSystem.I.Windows)
            {
                var itemTask = Instantiate(prefabItemTask, containerTasks);
                // Placing each new entry last keeps the taskbar in the same order as the window
                // list.
                itemTask.transform.SetAsLastSibling();
                itemTask.Setup(window);

                if (focusedWindow == window && focusedWindow.gameObject.activeInHierarchy)
                    itemTask.SetActive(true);
                else
                    itemTask.SetActive(false);

                itemTasks.Add(itemTask);
            }
        }

        /// <summary>
        /// Only the highlights of existing entries change. If focus moves to a window that has no
        /// entry, no entry is highlighted.
        /// </summary>
        void FocusWindowChanged()
        {
            var focused = WindowSystem.I.FocusWindow;

            foreach (var itemTask in itemTasks)
            {
                if (focused == itemTask.Window && focused.gameObject.activeInHierarchy)
                    itemTask.SetActive(true);
                else
                    itemTask.SetActive(false);
            }
        }
    }
}
