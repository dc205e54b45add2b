using System;
using System.Reflection;
using Game.Pointer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Scenes
{
    /// <summary>
    /// The desktop scene and its prefabs, built in code as Unity would load them from the scene
    /// and prefab assets. Everything is built under an inactive root and activated last, so that
    /// Awake and OnEnable run with the serialized fields already set. Prefabs are templates kept
    /// under an inactive holder: they never run, and Instantiate copies them.
    /// </summary>
    public partial class DesktopScene
    {
        #region Field

        /// <summary>
        /// Корень сцены, активируется последним.
        /// </summary>
        private readonly Transform sceneRoot;

        /// <summary>
        /// Неактивный держатель префабов.
        /// </summary>
        private readonly Transform prefabs;

        #endregion

        #region Public_Methodes

        /// <summary>
        /// Builds the scene and activates it.
        /// </summary>
        /// <returns>The scene's root object.</returns>
        public static GameObject Load()
        {
            var root = new GameObject("DesktopScene");
            root.SetActive(false);

            var holder = new GameObject("Prefabs");
            holder.transform.SetParent(root.transform, false);
            holder.SetActive(false);

            var scene = new DesktopScene(root.transform, holder.transform);
            scene.BuildDesktop();
            scene.BuildSites();

            root.SetActive(true);
            return root;
        }

        #endregion

        #region Construction

        private DesktopScene(Transform sceneRoot, Transform prefabs)
        {
            this.sceneRoot = sceneRoot;
            this.prefabs = prefabs;
        }

        /// <summary>
        /// Creates a UI object with a RectTransform under the parent.
        /// </summary>
        private static GameObject Node(string name, Transform parent, params Type[] components)
        {
            var node = new GameObject(name, typeof(RectTransform));
            node.transform.SetParent(parent, false);

            foreach (var component in components)
            {
                node.AddComponent(component);
            }

            return node;
        }

        /// <summary>
        /// Stretches the object over its parent with the given insets (left, bottom, right, top).
        /// </summary>
        private static RectTransform Stretch(GameObject node, float left = 0f, float bottom = 0f, float right = 0f, float top = 0f)
        {
            var rect = (RectTransform)node.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = new Vector2(left, bottom);
            rect.offsetMax = new Vector2(-right, -top);
            return rect;
        }

        /// <summary>
        /// Places the object at an anchor of its parent (0..1 each way), its pivot there, moved by
        /// the position and sized by the size.
        /// </summary>
        private static RectTransform Place(GameObject node, Vector2 anchor, Vector2 position, Vector2 size)
        {
            var rect = (RectTransform)node.transform;
            rect.anchorMin = anchor;
            rect.anchorMax = anchor;
            rect.pivot = anchor;
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            return rect;
        }

        /// <summary>
        /// A line of text.
        /// </summary>
        private static TextMeshProUGUI Label(string name, Transform parent, string text, float fontSize = 14f)
        {
            var label = Node(name, parent).AddComponent<TextMeshProUGUI>();
            label.text = text;
            label.fontSize = fontSize;
            label.raycastTarget = false;
            return label;
        }

        /// <summary>
        /// An image showing a blank placeholder sprite of the given name.
        /// </summary>
        private static Image Picture(string name, Transform parent, string spriteName = null)
        {
            var image = Node(name, parent).AddComponent<Image>();
            image.sprite = spriteName == null ? null : Blank(spriteName);
            return image;
        }

        /// <summary>
        /// A clickable button with an image, a pointer target and a child "Label" text.
        /// </summary>
        private static Button MakeButton(string name, Transform parent, string label)
        {
            var node = Node(name, parent);
            var image = node.AddComponent<Image>();
            var button = node.AddComponent<Button>();
            button.targetGraphic = image;
            node.AddComponent<PointerButtonTarget>();

            var text = Label("Label", node.transform, label);
            Stretch(text.gameObject);
            return button;
        }

        /// <summary>
        /// A one-line input field with its text component.
        /// </summary>
        private static TMP_InputField MakeInput(string name, Transform parent, string text = "")
        {
            var node = Node(name, parent);
            node.AddComponent<Image>();
            var input = node.AddComponent<TMP_InputField>();
            var textComponent = Label("Text", node.transform, text);
            Stretch(textComponent.gameObject, 4f, 0f, 4f, 0f);
            input.textComponent = textComponent;
            input.text = text;
            return input;
        }

        /// <summary>
        /// A blank placeholder sprite named after what it shows.
        /// </summary>
        private static Sprite Blank(string name)
        {
            var texture = BlankTexture(name);
            var sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }

        /// <summary>
        /// A blank placeholder texture named after what it shows.
        /// </summary>
        private static Texture2D BlankTexture(string name, int width = 32, int height = 32)
        {
            return new Texture2D(width, height) { name = name };
        }

        /// <summary>
        /// A blank placeholder sound named after what it plays.
        /// </summary>
        private static AudioClip Clip(string name)
        {
            return AudioClip.Create(name, 44100, 1, 44100, false);
        }

        /// <summary>
        /// Sets a serialized field as the inspector would, private ones of base classes included.
        /// </summary>
        private static T Set<T>(T target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);

                if (info != null)
                {
                    info.SetValue(target, value);
                    return target;
                }
            }

            throw new MissingFieldException(target.GetType().Name, field);
        }

        #endregion
    }
}
