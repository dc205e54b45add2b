using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game.Pointer;
using Game.Windows;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Scenes
{
    /// <summary>
    /// The browser's captcha prefabs, one per captcha kind, each with its own CaptchaId. A prefab
    /// is stretched over the browser's page view (about 640x380) when shown, so its children are
    /// laid out from the centre and the top of that area.
    /// </summary>
    public partial class DesktopScene
    {
        private static readonly Vector2 Center = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// Builds the captcha prefabs under the prefab holder, in the order of their ids.
        /// </summary>
        private List<BrowserCaptcha> BuildCaptchas()
        {
            return new List<BrowserCaptcha>
            {
                TextCaptcha<TextBrowserCaptcha>("text", "words", new[] { "privacy", "delete" }),
                TextCaptcha<ReverseTextBrowserCaptcha>("reverse", "words", new[] { "browser", "captcha" }),
                TextCaptcha<MathBrowserCaptcha>("math", "examples", Items<MathBrowserCaptcha>("Example", false,
                    new object[] { "Question", "12 + 7 = ?", "Answer", 19 },
                    new object[] { "Question", "6 * 7 = ?", "Answer", 42 },
                    new object[] { "Question", "50 - 18 = ?", "Answer", 32 })),
                BuildGridSelectionCaptcha(),
                BuildTrafficLightsCaptcha(),
                BuildSelectEntitiesCaptcha(),
                BuildPictureRotationCaptcha(),
                BuildClickTargetsCaptcha(),
                BuildImNotRobotCaptcha(),
                DialogCaptcha<SequentialDialogCaptcha>("sequential"),
                BuildInlineYesCaptcha(),
                DialogCaptcha<TimedYesDialogCaptcha>("timed-yes"),
                BuildRunawayCaptcha()
            };
        }

        /// <summary>
        /// Nine pictures in a 3x3 grid; the cats are the correct cells.
        /// </summary>
        private BrowserCaptcha BuildGridSelectionCaptcha()
        {
            var captcha = GridCaptcha<GridSelectionBrowserCaptcha>("grid", 248f,
                ("CaptchaTitle", "Security check"), ("CaptchaQuestion", "Select all images with cats"), ("CaptchaError", ""),
                ("CaptchaSubmitButton", "Submit"), ("CaptchaCancelButton", "Cancel"));
            var grid = captcha.transform.Find("ImageGrid");
            var layout = grid.GetComponent<GridLayoutGroup>();
            layout.cellSize = new Vector2(80f, 80f);
            layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            layout.constraintCount = 3;

            var pictures = new[] { "Cat1", "Dog1", "Cat2", "Car1", "Cat3", "Tree1", "Dog2", "Bird1", "Cat4" };
            var cells = pictures.Select((picture, i) =>
            {
                var cell = MakeButton("Cell" + i, grid, "");
                ((Image)cell.targetGraphic).sprite = Blank(picture);
                return cell;
            }).ToArray();

            Set(captcha, "cells", cells);
            Set(captcha, "correctCells", pictures.Select(picture => picture.StartsWith("Cat")).ToArray());
            return captcha;
        }

        /// <summary>
        /// Two pictures cut into cells (4x4, then 3x3); the cells showing the traffic light are
        /// correct.
        /// </summary>
        private BrowserCaptcha BuildTrafficLightsCaptcha()
        {
            var captcha = GridCaptcha<TrafficLightsBrowserCaptcha>("traffic", 300f,
                ("CaptchaTitle", "Security check"), ("CaptchaQuestion", "Отметьте квадраты, где есть светофор"), ("CaptchaError", ""),
                ("NextButton", "Next"), ("ResetButton", "Reset"), ("CaptchaCancelButton", "Cancel"));

            Set(captcha, "cellTemplate", Cells(captcha, 16, true));
            Set(captcha, "nextButton", Child<Button>(captcha, "NextButton"));
            Set(captcha, "resetButton", Child<Button>(captcha, "ResetButton"));
            Set(captcha, "challenges", Items<TrafficLightsBrowserCaptcha>("Challenge", true,
                new object[] { "rows", 4, "columns", 4, "texture", BlankTexture("TrafficLight1"), "correctCells", Marked(16, 1, 5, 9) },
                new object[] { "rows", 3, "columns", 3, "texture", BlankTexture("TrafficLight2"), "correctCells", Marked(9, 5, 8) }));
            return captcha;
        }

        /// <summary>
        /// Two challenges of shuffled pictures: the cats, then the carrots.
        /// </summary>
        private BrowserCaptcha BuildSelectEntitiesCaptcha()
        {
            var captcha = GridCaptcha<SelectEntitiesCaptcha>("entities", 250f,
                ("HeadingText", ""), ("TargetText", ""), ("CaptchaProgress", ""), ("CaptchaError", ""),
                ("NextButton", "Next"), ("ResetButton", "Reset"), ("CaptchaCancelButton", "Cancel"));

            Cells(captcha, 9, true);
            Set(captcha, "challenges", Items<SelectEntitiesCaptcha>("Challenge", true,
                new object[] { "title", "Выберите всех котов", "answers", Answers("Cat", "Cat1", "Dog1", "Cat2", "Bird1", "Car1", "Cat3", "Tree1", "Dog2", "Fish1") },
                new object[] { "title", "Выберите все морковки", "answers", Answers("Carrot", "Carrot1", "Cucumber1", "Cabbage1", "Carrot2", "Apple1", "Tomato1") }));
            return captcha;
        }

        /// <summary>
        /// A picture cut into 36 tiles; the plain border tiles fit at any turn, the inner ones only
        /// upright.
        /// </summary>
        private BrowserCaptcha BuildPictureRotationCaptcha()
        {
            var captcha = GridCaptcha<PictureRotationBrowserCaptcha>("rotation", 250f,
                ("HeadingText", ""), ("TargetText", ""), ("CaptchaProgress", ""), ("CaptchaError", ""),
                ("NextButton", "Next"), ("ResetButton", "Reset"), ("CaptchaCancelButton", "Cancel"));

            Cells(captcha, 36, false);
            Set(captcha, "captchaTexture", BlankTexture("Kitten", 96, 96));
            Set(captcha, "acceptedRotationMasks", Enumerable.Range(0, 36)
                .Select(i => i / 6 == 0 || i / 6 == 5 || i % 6 == 0 || i % 6 == 5 ? 15 : 1).ToArray());
            return captcha;
        }

        /// <summary>
        /// Five of at most ten moving targets must be clicked inside the play area.
        /// </summary>
        private BrowserCaptcha BuildClickTargetsCaptcha()
        {
            var captcha = Captcha<ClickTargetsBrowserCaptcha>("targets", 0f, 600f,
                ("CaptchaTitle", "Security check"), ("CaptchaQuestion", "Click 5 targets"));

            var playArea = Node("PlayArea", captcha.transform, typeof(Image), typeof(RectMask2D));
            Stretch(playArea, 20f, 60f, 20f, 88f);
            Place(Label("CaptchaError", captcha.transform, "").gameObject, Vector2.zero, new Vector2(20f, 16f), new Vector2(400f, 28f));
            Place(MakeButton("CaptchaCancelButton", captcha.transform, "Cancel").gameObject, Vector2.right, new Vector2(-20f, 12f), new Vector2(140f, 36f));

            var target = MakeButton("Target", prefabs, "Target");
            target.targetGraphic.color = new Color(1f, 0.35f, 0.35f, 1f);

            Set(captcha, "playArea", playArea.transform);
            Set(captcha, "targetPrefab", target);
            Set(captcha, "requiredClicks", 5);
            Set(captcha, "maxTargets", 10);
            Set(captcha, "spawnInterval", 0.5f);
            Set(captcha, "targetLifetime", 2.5f);
            Set(captcha, "retryDelay", 1f);
            Set(captcha, "targetSize", new Vector2(40f, 40f));
            return captcha;
        }

        /// <summary>
        /// Three checkboxes; only "Я не робот" may be on.
        /// </summary>
        private BrowserCaptcha BuildImNotRobotCaptcha()
        {
            var captcha = Captcha<ImNotRobotCaptcha>("robot", 0f, 300f,
                ("CaptchaTitle", "Security check"), ("CaptchaQuestion", "Подтвердите, что вы не робот"),
                ("ToggleRobot", "Я робот"), ("ToggleNotRobot", "Я не робот"), ("ToggleToaster", "Я тостер"),
                ("CaptchaError", ""), ("NextButton", "Submit"), ("CaptchaCancelButton", "Cancel"));

            Set(captcha, "togglesWrong", new List<Toggle> { Child<Toggle>(captcha, "ToggleRobot"), Child<Toggle>(captcha, "ToggleToaster") });
            Set(captcha, "toggleRight", Child<Toggle>(captcha, "ToggleNotRobot"));
            return captcha;
        }

        /// <summary>
        /// The dialog with the inline message whose word "да" is the only way to confirm.
        /// </summary>
        private BrowserCaptcha BuildInlineYesCaptcha()
        {
            var captcha = DialogCaptcha<InlineYesWordDialogCaptcha>("inline-yes");
            var inline = Node("InlineMessage", captcha.transform.Find("DialogPanel"));
            Place(inline, Center, new Vector2(0f, 20f), new Vector2(420f, 64f));
            Place(Label("Text", inline.transform, "Вы уверены, что хотите удалить эту фотографию? Если да, нажмите:").gameObject,
                new Vector2(0.5f, 1f), Vector2.zero, new Vector2(420f, 28f));
            Place(MakeButton("InlineYesButton", inline.transform, "да").gameObject, new Vector2(0.5f, 0f), Vector2.zero, new Vector2(60f, 28f));
            inline.transform.SetSiblingIndex(2);
            inline.SetActive(false);
            return captcha;
        }

        /// <summary>
        /// The dialog whose "Да" button escapes inside MovementBounds, the panel above the button
        /// row, so it never covers "Нет".
        /// </summary>
        private BrowserCaptcha BuildRunawayCaptcha()
        {
            var captcha = DialogCaptcha<RunawayButtonDialogCaptcha>("runaway");
            Stretch(Node("MovementBounds", captcha.transform.Find("DialogPanel")), 0f, 60f, 0f, 40f);
            return captcha;
        }

        /// <summary>
        /// A captcha of a text kind: the words or examples set on its field, a question, an answer
        /// input and submit and cancel buttons.
        /// </summary>
        private T TextCaptcha<T>(string id, string field, object value) where T : BrowserCaptcha
        {
            var captcha = Captcha<T>(id, 0f, 320f,
                ("CaptchaTitle", ""), ("CaptchaQuestion", ""), ("CaptchaAnswerInput", ""), ("CaptchaProgress", ""),
                ("CaptchaError", ""), ("CaptchaSubmitButton", "Submit"), ("CaptchaCancelButton", "Cancel"));
            Set(captcha, field, value);
            return captcha;
        }

        /// <summary>
        /// A captcha with a picture grid on the left (ImageGrid with its GridLayoutGroup, sized as
        /// the class sizes it) and a column of labels and buttons on the right.
        /// </summary>
        private T GridCaptcha<T>(string id, float gridSize, params (string Name, string Text)[] column) where T : BrowserCaptcha
        {
            var captcha = Captcha<T>(id, 170f, 260f, column);
            var grid = Node("ImageGrid", captcha.transform, typeof(GridLayoutGroup));
            Place(grid, Center, new Vector2(-150f, 0f), new Vector2(gridSize, gridSize));
            grid.GetComponent<GridLayoutGroup>().spacing = new Vector2(4f, 4f);
            return captcha;
        }

        /// <summary>
        /// The dialog frame: DialogPanel with DialogTitle, DialogMessage, and LeftButton and
        /// RightButton each with a Label.
        /// </summary>
        private T DialogCaptcha<T>(string id) where T : DialogBrowserCaptchaBase
        {
            var captcha = Captcha<T>(id, 0f, 0f);
            var panel = Picture("DialogPanel", captcha.transform).transform;
            Place(panel.gameObject, Center, Vector2.zero, new Vector2(460f, 260f));
            Place(Label("DialogTitle", panel, "", 18f).gameObject, new Vector2(0.5f, 1f), new Vector2(0f, -12f), new Vector2(420f, 28f));
            Place(Label("DialogMessage", panel, "").gameObject, Center, new Vector2(0f, 20f), new Vector2(420f, 60f));
            Place(MakeButton("LeftButton", panel, "Да").gameObject, Center, new Vector2(-90f, -95f), new Vector2(140f, 36f));
            Place(MakeButton("RightButton", panel, "Нет").gameObject, Center, new Vector2(90f, -95f), new Vector2(140f, 36f));
            return captcha;
        }

        /// <summary>
        /// The captcha prefab: its component with the id on an object with a background that
        /// covers the page, and a column of labels, inputs, checkboxes and buttons stacked from the
        /// top (a name ending in "Button" makes a button, in "Input" an input field, starting with
        /// "Toggle" a checkbox, else a label), centred at x.
        /// </summary>
        private T Captcha<T>(string id, float x, float width, params (string Name, string Text)[] column) where T : BrowserCaptcha
        {
            var node = Node(typeof(T).Name, prefabs, typeof(Image));
            var captcha = node.AddComponent<T>();
            Set(captcha, "captchaId", id);

            var top = 16f;
            foreach (var (name, text) in column)
            {
                var item = name.EndsWith("Button") ? MakeButton(name, node.transform, text).gameObject
                    : name.EndsWith("Input") ? MakeInput(name, node.transform, text).gameObject
                    : name.StartsWith("Toggle") ? MakeToggle(name, node.transform, text).gameObject
                    : Label(name, node.transform, text).gameObject;
                var height = name.EndsWith("Button") || name.EndsWith("Input") ? 36f : 28f;
                Place(item, new Vector2(0.5f, 1f), new Vector2(x, -top), new Vector2(width, height));
                top += height + 8f;
            }

            return captcha;
        }

        /// <summary>
        /// The Cell0.. picture buttons of the ImageGrid and its inactive Template[Cell]: a RawImage
        /// button each, with a hidden SelectedMark holding a Check when marked.
        /// </summary>
        private static Button Cells(Component captcha, int count, bool marked)
        {
            var grid = captcha.transform.Find("ImageGrid");
            Button cell = null;

            for (var i = 0; i <= count; i++)
            {
                var node = Node(i < count ? "Cell" + i : "Template[Cell]", grid, typeof(RawImage), typeof(Button), typeof(PointerButtonTarget));
                cell = node.GetComponent<Button>();
                cell.targetGraphic = node.GetComponent<RawImage>();

                if (marked)
                {
                    var mark = Picture("SelectedMark", node.transform, "SelectedMark");
                    mark.raycastTarget = false;
                    Stretch(Label("Check", mark.transform, "✓").gameObject);
                    mark.gameObject.SetActive(false);
                }
            }

            cell.gameObject.SetActive(false);
            return cell;
        }

        /// <summary>
        /// A checkbox: a background, a Checkmark shown when on and a Label.
        /// </summary>
        private static Toggle MakeToggle(string name, Transform parent, string text)
        {
            var node = Node(name, parent);
            var background = node.AddComponent<Image>();
            var toggle = node.AddComponent<Toggle>();
            node.AddComponent<PointerButtonTarget>();

            var check = Picture("Checkmark", node.transform, "Checkmark");
            check.raycastTarget = false;
            Place(check.gameObject, new Vector2(0f, 0.5f), new Vector2(6f, 0f), new Vector2(24f, 24f));
            Stretch(Label("Label", node.transform, text).gameObject, 40f, 0f, 0f, 0f);

            toggle.targetGraphic = background;
            toggle.graphic = check;
            return toggle;
        }

        private static TComponent Child<TComponent>(Component captcha, string name) where TComponent : Component
        {
            return captcha.transform.Find(name).GetComponent<TComponent>();
        }

        /// <summary>
        /// The answers of an entity challenge: a blank picture each, correct when its name starts
        /// with the wanted word.
        /// </summary>
        private static object Answers(string wanted, params string[] pictures)
        {
            return Items<SelectEntitiesCaptcha>("Answer", true, pictures
                .Select(picture => new object[] { "texture", BlankTexture(picture), "isCorrect", picture.StartsWith(wanted) })
                .ToArray());
        }

        /// <summary>
        /// The answer cells of a grid: count cells, the given ones marked.
        /// </summary>
        private static bool[] Marked(int count, params int[] indices)
        {
            return Enumerable.Range(0, count).Select(indices.Contains).ToArray();
        }

        /// <summary>
        /// Items of a private serializable type nested in the captcha class, each filled from
        /// field/value pairs as the inspector would, as a list or an array as the field holding
        /// them is declared.
        /// </summary>
        private static object Items<TOwner>(string typeName, bool list, params object[][] items)
        {
            var type = typeof(TOwner).GetNestedType(typeName, BindingFlags.NonPublic);
            var array = Array.CreateInstance(type, items.Length);

            for (var i = 0; i < items.Length; i++)
            {
                var item = Activator.CreateInstance(type, true);

                for (var f = 0; f < items[i].Length; f += 2)
                {
                    type.GetField((string)items[i][f], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(item, items[i][f + 1]);
                }

                array.SetValue(item, i);
            }

            return list ? Activator.CreateInstance(typeof(List<>).MakeGenericType(type), array) : array;
        }
    }
}
