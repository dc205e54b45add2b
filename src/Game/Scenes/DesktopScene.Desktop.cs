using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using _Game.Code.Runtime.Game.Mission;
using Game.Pointer;
using Game.ScriptableObjects;
using Game.Taskbar;
using Game.Windows;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.Scenes
{
    /// <summary>
    /// The desktop: the services, the root canvas with the shortcuts, the window container, the
    /// mission list, the taskbar, and the scenario's start and ending screens.
    /// </summary>
    public partial class DesktopScene
    {
        /// <summary>
        /// Высота панели задач.
        /// </summary>
        private const float TaskBarHeight = 40f;

        /// <summary>
        /// Builds the desktop. Objects are made in activation order: each singleton comes before the
        /// components whose Awake or OnEnable use it, and the scenario comes last.
        /// </summary>
        private void BuildDesktop()
        {
            // The EventSystem and its input module come first, so the canvas buttons built below
            // get pointer events.
            AddService<EventSystem>("EventSystem").gameObject.AddComponent<StandaloneInputModule>();

            var pointer = AddService<PointerController>("PointerController");
            // Frames are named by preset and index, e.g. PointerWait0 to PointerWait3. At 12
            // frames a second, the four wait frames loop every third of a second.
            Set(pointer, "normalPointer", PointerFrames("PointerNormal", 2));
            Set(pointer, "hoverPointer", PointerFrames("PointerHover", 2));
            Set(pointer, "clickPointer", PointerFrames("PointerClick", 3));
            Set(pointer, "waitPointer", PointerFrames("PointerWait", 4));

            BuildAudioManager();
            AddService<VPNService>("VPNService");

            var messenger = AddService<MessengerService>("MessengerService");
            messenger.AvatarMom = Blank("AvatarMom");
            messenger.AvatarMax = Blank("AvatarMax");
            messenger.AvatarSister = Blank("AvatarSister");
            messenger.AvatarNone = Blank("AvatarNone");

            // When the scene root is active, AddComponent runs Awake at once. The registry and
            // container set further down are therefore not there yet during that Awake.
            var windowSystem = AddService<WindowSystem>("WindowSystem");
            var missions = AddService<MissionController>("MissionController");
            AddService<WindowFocusInput>("WindowFocusInput");

            var canvasNode = Node("Canvas", sceneRoot, typeof(Canvas), typeof(GraphicRaycaster));
            canvasNode.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            var canvas = canvasNode.transform;

            // Sibling order is draw order on this canvas. The wallpaper comes first, and each
            // later child (shortcuts, windows, mission list, taskbar, ending panels) draws above
            // the ones before it.
            Stretch(Picture("Desktop", canvas, "Wallpaper").gameObject);
            BuildShortcut(canvas, "Messenger", WindowType.Messenger, 0);
            BuildShortcut(canvas, "Browser", WindowType.Browser, 1);
            BuildShortcut(canvas, "VPN", WindowType.VPN, 2);

            var windows = Node("Windows", canvas);
            // Arguments run left, bottom, right, top. The bottom inset of TaskBarHeight keeps
            // windows off the 40-pixel taskbar.
            Stretch(windows, 0f, TaskBarHeight, 0f, 0f);

            var registry = ScriptableObject.CreateInstance<WindowRegistry>();
            // The windows list holds the three window prefabs; the modal dialog is kept apart in
            // modalWindow.
            Set(registry, "windows", new List<BaseWindow> { BuildMessengerWindow(), BuildBrowserWindow(), BuildVpnWindow() });
            Set(registry, "modalWindow", BuildModalWindow());
            Set(windowSystem, "windowRegistry", registry);
            Set(windowSystem, "container", windows.transform);

            BuildMissionList(canvas, missions);
            BuildTaskBar(canvas);

            // The scenario is made last, after everything it refers to. Its panels are the
            // canvas's last children, so they cover the whole desktop.
            var scenario = AddService<Scenario>("Scenario");
            Set(scenario, "runWidows", FullScreenPanel("RunWindows", canvas, "Windows is starting..."));
            Set(scenario, "bedEnd", FullScreenPanel("BadEnd", canvas, "Конец: за тобой пришли."));
        }

        /// <summary>
        /// A scene object of its own under the scene root, holding one component.
        /// </summary>
        private T AddService<T>(string name) where T : Component
        {
            var node = new GameObject(name);
            // Passing false keeps the new object's local transform at its defaults under the scene
            // root.
            node.transform.SetParent(sceneRoot, false);
            return node.AddComponent<T>();
        }

        /// <summary>
        /// A pointer preset of blank frames named after it, played at 12 frames a second.
        /// </summary>
        private static PointerPreset PointerFrames(string name, int count)
        {
            var frames = new Texture2D[count];

            for (var i = 0; i < count; i++)
            {
                frames[i] = BlankTexture(name + i);
            }

            return new PointerPreset { frames = frames, framesPerSecond = 12f };
        }

        /// <summary>
        /// The audio manager with its three sources, a mixer and a blank clip for every sound id the
        /// game plays.
        /// </summary>
        private void BuildAudioManager()
        {
            var audio = AddService<AudioManager>("AudioManager");
            Set(audio, "audioMixer", new AudioMixer());

            foreach (var source in new[] { "music", "sfx", "ui" })
            {
                var node = new GameObject(source + "Source", typeof(AudioSource));
                node.transform.SetParent(audio.transform, false);
                // Field names follow the source names: musicSource, sfxSource and uiSource.
                Set(audio, source + "Source", node.GetComponent<AudioSource>());
            }

            // Every id the game plays needs an entry here, and each gets a blank clip named after
            // it.
            var ids = new[] { "RunWindows", "MainMusic", "End", "CrossOut", "NewTask", "Done", "Delete", "Error", "VPN" };
            Set(audio, "sounds", Array.ConvertAll(ids, id => new AudioManager.Sound { id = id, clip = Clip(id) }));
        }

        /// <summary>
        /// A desktop icon with its label, opening a window of the given type.
        /// </summary>
        private static void BuildShortcut(Transform parent, string title, WindowType windowType, int index)
        {
            var button = MakeButton(title + "Shortcut", parent, title);
            // Shortcuts stack down the top-left corner 96 pixels apart: index 2 sits at y = -16 -
            // 192 = -208.
            Place(button.gameObject, new Vector2(0f, 1f), new Vector2(16f, -16f - index * 96f), new Vector2(80f, 80f));
            Place(button.transform.Find("Label").gameObject, new Vector2(0.5f, 0f), Vector2.zero, new Vector2(80f, 24f));

            var icon = Picture("Icon", button.transform, title + "Icon");
            // The icon does not catch the pointer, so clicks on it reach the button.
            icon.raycastTarget = false;
            Place(icon.gameObject, new Vector2(0.5f, 1f), Vector2.zero, new Vector2(48f, 48f));

            var shortcut = button.gameObject.AddComponent<Shortcut>();
            Set(shortcut, "link", button);
            Set(shortcut, "windowType", windowType);
        }

        /// <summary>
        /// The mission list in the top right corner, over the windows but never catching the
        /// pointer: the suspicion slider and a view per mission. Hidden until the first mission.
        /// </summary>
        private static void BuildMissionList(Transform parent, MissionController controller)
        {
            var root = Node("Missions", parent);
            Place(root, new Vector2(1f, 1f), new Vector2(-16f, -16f), new Vector2(280f, 130f));

            var slider = Node("Suspicion", root.transform, typeof(Slider)).GetComponent<Slider>();
            // The slider only shows suspicion; the player cannot drag it.
            slider.interactable = false;
            Place(slider.gameObject, new Vector2(0f, 1f), Vector2.zero, new Vector2(280f, 36f));
            Place(Label("Label", slider.transform, "Suspicion").gameObject, new Vector2(0f, 1f), Vector2.zero, new Vector2(280f, 20f));
            var bar = Picture("Background", slider.transform, "SuspicionBar");
            bar.raycastTarget = false;
            Place(bar.gameObject, new Vector2(0f, 0f), Vector2.zero, new Vector2(280f, 12f));

            // MissionData is a non-public nested type, so the list is built by reflection as a
            // List<MissionData>. GetNestedType with NonPublic returns null if the type is renamed
            // or made public, and CreateInstance then throws.
            var dataType = typeof(MissionController).GetNestedType("MissionData", BindingFlags.NonPublic);
            var missions = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(dataType));
            var entries = new[]
            {
                ("Carrot", "Удалить всё оранжевое"),
                ("Cucumber", "Удалить всё с огурцами"),
                ("Cabbage", "Удалить всё с капустой")
            };

            for (var i = 0; i < entries.Length; i++)
            {
                // Rows step 28 pixels below the 36-pixel slider. The third row sits at -100 and
                // ends at -124, inside the 130-pixel root.
                var view = Node("Mission" + entries[i].Item1, root.transform, typeof(UiScope));
                Place(view, new Vector2(0f, 1f), new Vector2(0f, -44f - i * 28f), new Vector2(280f, 24f));

                var check = Picture("Check", view.transform, "Check");
                check.raycastTarget = false;
                // As UiNode objects, their names serve as ids within the row's UiScope, so "Check"
                // and "Text" must keep their names.
                check.gameObject.AddComponent<UiNode>();
                Place(check.gameObject, new Vector2(0f, 0.5f), Vector2.zero, new Vector2(20f, 20f));

                var text = Label("Text", view.transform, entries[i].Item2);
                text.gameObject.AddComponent<UiNode>();
                Stretch(text.gameObject, 26f, 0f, 0f, 0f);

                var mission = Activator.CreateInstance(dataType);
                // These ids must equal the Mission strings of the posts and photos, case included.
                Set(mission, "Id", entries[i].Item1);
                Set(mission, "Text", entries[i].Item2);
                // Goal 3 equals the number of entries tagged with each id across PostList and
                // PhotoList; Carrot, for example, is on y1, y4 and p1.
                Set(mission, "Goal", 3);
                Set(mission, "View", view);
                missions.Add(mission);
            }

            // The list stays hidden until the first mission; the controller gets the root to show
            // it.
            root.SetActive(false);
            Set(controller, "missionsRoot", root);
            Set(controller, "suspicionSlider", slider);
            Set(controller, "missions", missions);
        }

        /// <summary>
        /// The bar at the bottom with a button per window (from the ItemTask template) and the
        /// clock on the right.
        /// </summary>
        private void BuildTaskBar(Transform parent)
        {
            var bar = Node("TaskBar", parent, typeof(Image));
            var rect = Stretch(bar);
            // Stretch spans the parent. Pulling anchorMax down to the bottom edge and offsetMax up
            // to 40 leaves a 40-pixel strip along the bottom.
            rect.anchorMax = new Vector2(1f, 0f);
            rect.offsetMax = new Vector2(0f, TaskBarHeight);

            var tasks = Node("Tasks", bar.transform).AddComponent<HorizontalLayoutGroup>();
            // The 200-pixel right inset keeps task buttons clear of the clock, which spans 8 to
            // 198 pixels from the right edge.
            Stretch(tasks.gameObject, 4f, 0f, 200f, 0f);
            tasks.spacing = 4f;
            tasks.childAlignment = TextAnchor.MiddleLeft;
            // Width is left to the items, so each keeps its 48-pixel template width.
            tasks.childControlWidth = false;
            tasks.childForceExpandWidth = false;

            var time = Label("Time", bar.transform, string.Empty);
            Place(time.gameObject, new Vector2(1f, 0.5f), new Vector2(-8f, 0f), new Vector2(190f, TaskBarHeight));

            // The item template lives under the prefab holder, not in the bar.
            var item = Node("ItemTask", prefabs).AddComponent<ItemTask>();
            ((RectTransform)item.transform).sizeDelta = new Vector2(48f, TaskBarHeight);
            // Both buttons cover the whole item, the inactive one drawn over the active one.
            var active = TaskButton("Active", item.transform);
            var inactive = TaskButton("Inactive", item.transform);
            var notification = Picture("Notification", item.transform, "NotificationDot");
            notification.raycastTarget = false;
            Place(notification.gameObject, new Vector2(1f, 1f), new Vector2(-2f, -2f), new Vector2(10f, 10f));
            // The notification dot starts hidden.
            notification.gameObject.SetActive(false);

            Set(item, "active", active.targetGraphic);
            Set(item, "inactive", inactive.targetGraphic);
            Set(item, "buttonActive", active);
            Set(item, "buttonInactive", inactive);
            Set(item, "notification", notification.gameObject);

            var taskBar = bar.AddComponent<TaskBar>();
            Set(taskBar, "prefabItemTask", item);
            Set(taskBar, "containerTasks", tasks.transform);
            Set(taskBar, "timeText", time);
        }

        /// <summary>
        /// An icon button over the whole taskbar item; ItemTask sets its sprite.
        /// </summary>
        private static Button TaskButton(string name, Transform parent)
        {
            var node = Node(name, parent, typeof(Image), typeof(Button), typeof(PointerButtonTarget));
            Stretch(node);
            var button = node.GetComponent<Button>();
            button.targetGraphic = node.GetComponent<Image>();
            return button;
        }

        /// <summary>
        /// A full-screen panel with a line of text, hidden until the scenario shows it.
        /// </summary>
        private static GameObject FullScreenPanel(string name, Transform parent, string text)
        {
            // The background sprite is named after the panel, e.g. BadEndScreen.
            var panel = Picture(name, parent, name + "Screen").gameObject;
            Stretch(panel);
            Place(Label("Text", panel.transform, text, 28f).gameObject, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(800f, 60f));
            // Panels start hidden until the scenario shows them.
            panel.SetActive(false);
            return panel;
        }
    }
}
