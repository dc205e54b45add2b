using System;
using System.Collections.Generic;
using System.Reflection;
using Game.Pointer;
using Game.Windows;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Scenes
{
    /// <summary>
    /// The browser's sites: the browser service, the post and photo services with their content,
    /// a module per site with its site prefab, and the browser home page prefab.
    /// </summary>
    public partial class DesktopScene
    {
        #region Content

        /// <summary>
        /// Сайты браузера: хост, заголовок, нужен ли VPN.
        /// </summary>
        private static readonly (string Host, string Title, bool Vpn)[] SiteList =
        {
            ("y.com", "Y", false),
            ("insta.com", "Insta", false),
            ("deanon.onion", "Deanon", true),
        };

        /// <summary>
        /// Посты сайта Y: id, миссия, капча, ник, дата, текст.
        /// </summary>
        private static readonly (string Id, string Mission, string Captcha, string Nick, string Date, string Message)[] PostList =
        {
            ("y1", "Carrot", "text", "zaychik", "12.03.2019", "Морковка — лучший друг зрения!"),
            ("y2", null, "reverse", "kotik_murka", "02.05.2020", "Купил коту лежанку. Спит на клавиатуре."),
            ("y3", "Cucumber", "math", "dacha_life", "17.07.2021", "Засолила 20 банок огурцов. Хрустят!"),
            ("y4", "Carrot", "grid", "vitamin_c", "01.12.2018", "Апельсиновый фреш с утра — жизнь удалась"),
            ("y5", "Cabbage", "traffic", "babushka_ok", "09.10.2017", "Щи из свежей капусты, рецепт в комментах"),
            ("y6", null, "entities", "sky_watcher", "23.06.2022", "Какое сегодня синее небо!"),
            ("y7", "Cucumber", "rotation", "popovich_fan", "11.11.2019", "Огуречная маска творит чудеса. Проверено."),
        };

        /// <summary>
        /// Фото сайта Insta: id, миссия, капча, картинка, подпись.
        /// </summary>
        private static readonly (string Id, string Mission, string Captcha, string Image, string Message)[] PhotoList =
        {
            ("p1", "Carrot", "targets", "pumpkin_halloween", "Тыква к Хэллоуину готова!"),
            ("p2", null, "robot", "grey_cat", "Мой кот Барсик"),
            ("p3", "Cabbage", "sequential", "cabbage_garden", "Первый урожай капусты на даче"),
            ("p4", "Cucumber", "inline-yes", "cucumber_salad", "Салат из огурцов на ужин"),
            ("p5", null, "timed-yes", "forest_after_rain", "Лес после дождя"),
            ("p6", "Cabbage", "runaway", "coleslaw", "Коулслоу: капуста и немного любви"),
        };

        /// <summary>
        /// Страницы сайта Deanon: имя, текст, ссылки на странице (имя кнопки, подпись).
        /// </summary>
        private static readonly (string Name, string Text, (string Name, string Label)[] Links)[] DeanonPages =
        {
            ("HomePage", "Deanon — здесь знают, кто что постил.", new[] { ("PostOneLink", "Пост 1"), ("PostTwoLink", "Пост 2"), ("PostThreeLink", "Пост 3") }),
            ("ProfilePage", "Профиль: аноним_404. Постов: 0.", new[] { ("PublishButton", "Опубликовать пост") }),
            ("ChatPage", "Чат: «Кто-нибудь видел мем с морковкой?»", new (string, string)[0]),
            ("PostPage", "Пост из ленты Deanon:", new (string, string)[0]),
        };

        /// <summary>
        /// Фрагменты страницы поста Deanon: имя блока, текст.
        /// </summary>
        private static readonly (string Name, string Text)[] DeanonPosts =
        {
            ("PostOneBlock", "Пост 1: список тех, кто лайкал морковку."),
            ("PostTwoBlock", "Пост 2: огуречники среди нас."),
            ("PostThreeBlock", "Пост 3: капустный заговор раскрыт."),
        };

        #endregion

        #region Sites

        /// <summary>
        /// Builds the browser service, the site services with their content and a module per site.
        /// </summary>
        private void BuildSites()
        {
            AddService<BrowserService>("BrowserService");

            var posts = new List<YSiteService.Post>();

            foreach (var post in PostList)
            {
                // Mission and Captcha stay plain strings. A Mission must equal a mission Id from
                // BuildMissionList, and null ties the post to none of them. UsernameDate reads
                // e.g. "@zaychik · 12.03.2019", and the avatar is a blank named avatar_zaychik.
                posts.Add(new YSiteService.Post
                {
                    idUnique = post.Id,
                    MissionId = post.Mission,
                    CaptchaId = post.Captcha,
                    Avatar = Blank("avatar_" + post.Nick),
                    UsernameDate = $"@{post.Nick} · {post.Date}",
                    Message = post.Message
                });
            }

            // The site services are made before the modules and the site prefabs.
            Set(AddService<YSiteService>("YSiteService"), "Posts", posts);

            var photos = new List<InstaSiteService.Photo>();

            foreach (var photo in PhotoList)
            {
                photos.Add(new InstaSiteService.Photo
                {
                    Id = photo.Id,
                    MissionId = photo.Mission,
                    CaptchaId = photo.Captcha,
                    Image = Blank(photo.Image),
                    Message = photo.Message
                });
            }

            Set(AddService<InstaSiteService>("InstaSiteService"), "photos", photos);

            // Prefabs pair with SiteList by index, so this array must list the sites in the same
            // order: Y, Insta, Deanon.
            var sitePrefabs = new[] { BuildYSite(), BuildInstaSite(), BuildDeanonSite() };

            for (var i = 0; i < SiteList.Length; i++)
            {
                // There is one module per site, named after its title, e.g. YSiteModule.
                // requiresVpn is true only for deanon.onion.
                var module = AddService<BrowserSiteModule>(SiteList[i].Title + "SiteModule");
                Set(module, "host", SiteList[i].Host);
                Set(module, "title", SiteList[i].Title);
                Set(module, "sitePrefab", sitePrefabs[i]);
                Set(module, "stretchView", true);
                Set(module, "requiresVpn", SiteList[i].Vpn);
            }
        }

        /// <summary>
        /// The browser home page prefab: a link button per site to its home.
        /// </summary>
        private GameObject BuildHomePage()
        {
            var page = Node("BrowserHome", prefabs, typeof(Image));
            Stretch(page);
            var controller = page.AddComponent<BrowserHomeController>();
            Place(Label("Title", page.transform, "Сайты", 18f).gameObject, new Vector2(0f, 1f), new Vector2(16f, -8f), new Vector2(300f, 28f));

            // BrowserHomeLink is non-public, so the links are built by reflection.
            // Array.CreateInstance gives an array typed by that nested type, not object[].
            var linkType = typeof(BrowserHomeController).GetNestedType("BrowserHomeLink", BindingFlags.NonPublic);
            var links = Array.CreateInstance(linkType, SiteList.Length);

            for (var i = 0; i < SiteList.Length; i++)
            {
                var button = MakeButton(SiteList[i].Title + "Link", page.transform, SiteList[i].Title);
                Place(button.gameObject, new Vector2(0f, 1f), new Vector2(16f, -44f - i * 40f), new Vector2(200f, 32f));

                // Passing true lets Activator use a non-public parameterless constructor.
                var link = Activator.CreateInstance(linkType, true);
                Set(link, "button", button);
                // Each link points at the site's home, e.g. y.com/home; the third button sits at
                // -124.
                Set(link, "url", SiteList[i].Host + "/home");
                links.SetValue(link, i);
            }

            Set(controller, "links", links);
            return page;
        }

        /// <summary>
        /// The Y site prefab: a post list and its inactive post template.
        /// </summary>
        private GameObject BuildYSite()
        {
            var site = SitePrefab("YSite", "Y — лента");
            var controller = site.AddComponent<YSiteController>();

            // Posts stack from the top left with 2-pixel gaps, and the container starts 26 pixels
            // down, under the header.
            var container = Node("Posts", site.transform, typeof(VerticalLayoutGroup));
            var layout = container.GetComponent<VerticalLayoutGroup>();
            layout.childControlWidth = true;
            layout.childAlignment = TextAnchor.UpperLeft;
            layout.spacing = 2f;
            layout.padding = new RectOffset(4, 4, 0, 4);

            var post = Node("Post", site.transform, typeof(Image), typeof(UiScope), typeof(LayoutElement));
            // The post template stays inactive beside the container, not in it.
            post.SetActive(false);
            ((RectTransform)post.transform).sizeDelta = new Vector2(0f, 38f);
            // Height 38 is set both as size and as preferred height, so a row is 38 pixels whether
            // or not the layout drives heights.
            post.GetComponent<LayoutElement>().preferredHeight = 38f;

            // UiId marks each part as a UiNode of the post's UiScope, so these object names are
            // the ids and must keep their spelling.
            Place(UiId(Picture("Avatar", post.transform)), new Vector2(0f, 0.5f), new Vector2(4f, 0f), new Vector2(30f, 30f));
            // The two text lines share the row: the name-and-date line fills the top 14 pixels and
            // the message the bottom 20. The 100-pixel right inset clears the 86-pixel remove
            // button.
            Stretch(UiId(Label("UsernameData", post.transform, "", 11f)), 42f, 22f, 100f, 2f);
            Stretch(UiId(Label("Message", post.transform, "", 13f)), 42f, 2f, 100f, 16f);
            Place(UiId(MakeButton("ButtonRemove", post.transform, "Удалить")), new Vector2(1f, 0.5f), new Vector2(-6f, 0f), new Vector2(86f, 26f));

            Set(controller, "ContainerForPosts", Stretch(container, 0f, 0f, 0f, 26f));
            Set(controller, "prefabPostTemplate", post);
            Set(controller, "deletedPostsBeforeCaptcha", 1);
            return site;
        }

        /// <summary>
        /// The Insta site prefab: a photo grid on the left, the open photo on the right.
        /// </summary>
        private GameObject BuildInstaSite()
        {
            var site = SitePrefab("InstaSite", "Insta — фото");
            var controller = site.AddComponent<InstaSiteController>();

            var container = Node("Photos", site.transform, typeof(GridLayoutGroup));
            var grid = container.GetComponent<GridLayoutGroup>();
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            // Three 90-pixel columns with 6-pixel gaps and 8-pixel side padding take 8 + 270 + 12
            // + 8 = 298 pixels, inside the 300-pixel strip set below.
            grid.constraintCount = 3;
            grid.cellSize = new Vector2(90f, 90f);
            grid.spacing = new Vector2(6f, 6f);
            grid.padding = new RectOffset(8, 8, 0, 8);
            var gridRect = Stretch(container, 0f, 0f, 0f, 26f);
            // Pulling anchorMax.x to the left edge and offsetMax.x to 300 makes the grid a
            // 300-pixel strip on the left, 26 pixels below the top.
            gridRect.anchorMax = new Vector2(0f, 1f);
            gridRect.offsetMax = new Vector2(300f, -26f);

            var photo = Node("Photo", site.transform, typeof(Image), typeof(Button), typeof(PointerButtonTarget));
            photo.GetComponent<Button>().targetGraphic = photo.GetComponent<Image>();
            photo.SetActive(false);

            var panel = Node("PanelOpenPhoto", site.transform, typeof(Image), typeof(UiScope));
            // The open-photo panel starts where the grid ends, 300 pixels from the left.
            Stretch(panel, 300f, 0f, 0f, 26f);
            panel.SetActive(false);
            // Image, message and button stack down the panel at 4 to 184, 190 to 226, and 232 to
            // 260 pixels below its top.
            Place(UiId(Picture("Image", panel.transform)), new Vector2(0.5f, 1f), new Vector2(0f, -4f), new Vector2(180f, 180f));
            Place(UiId(Label("Message", panel.transform, "", 13f)), new Vector2(0.5f, 1f), new Vector2(0f, -190f), new Vector2(300f, 36f));
            Place(UiId(MakeButton("ButtonRemove", panel.transform, "Удалить")), new Vector2(0.5f, 1f), new Vector2(0f, -232f), new Vector2(120f, 28f));

            Set(controller, "prefabPhotoTemplate", photo.GetComponent<Button>());
            Set(controller, "panelOpenPhoto", panel);
            Set(controller, "ContainerForPhoto", gridRect);
            Set(controller, "deletedPhotosBeforeCaptcha", 1);
            return site;
        }

        /// <summary>
        /// The Deanon site prefab: the controller finds its pages, blocks and buttons by name.
        /// </summary>
        private GameObject BuildDeanonSite()
        {
            // With no header, the navigation buttons take the top line instead.
            var site = SitePrefab("DeanonSite", null);
            site.AddComponent<DeanonSiteController>();

            var nav = new[] { ("HomeLink", "Главная"), ("ProfileLink", "Профиль"), ("ChatLink", "Чат") };

            for (var i = 0; i < nav.Length; i++)
            {
                // Nav buttons are 90 wide at 96-pixel steps, leaving 6-pixel gaps.
                Place(MakeButton(nav[i].Item1, site.transform, nav[i].Item2).gameObject, new Vector2(0f, 1f), new Vector2(8f + i * 96f, -4f), new Vector2(90f, 24f));
            }

            GameObject postPage = null;

            // Pages, blocks and buttons are found by these names, so they must match the
            // controller's names exactly.
            foreach (var (name, text, links) in DeanonPages)
            {
                var page = Node(name, site.transform);
                // Pages sit 34 pixels below the top, clear of the nav buttons that end at 28. They
                // stop 36 above the bottom, clear of the published block at 6 to 30.
                Stretch(page, 8f, 36f, 8f, 34f);
                // Only the home page starts shown.
                page.SetActive(name == "HomePage");
                // postPage comes from the entry named PostPage. If that name changes, postPage
                // stays null and the block loop below throws.
                postPage = name == "PostPage" ? page : postPage;
                Place(Label("Text", page.transform, text).gameObject, new Vector2(0f, 1f), Vector2.zero, new Vector2(560f, 24f));

                for (var i = 0; i < links.Length; i++)
                {
                    Place(MakeButton(links[i].Name, page.transform, links[i].Label).gameObject, new Vector2(0f, 1f), new Vector2(0f, -32f - i * 30f), new Vector2(200f, 26f));
                }
            }

            foreach (var (name, text) in DeanonPosts)
            {
                var block = Node(name, postPage.transform);
                // Blocks leave the top 30 pixels of the post page to the page's own text line.
                Stretch(block, 0f, 0f, 0f, 30f);
                // Only the first post block starts shown.
                block.SetActive(name == "PostOneBlock");
                Place(Label("Text", block.transform, text).gameObject, new Vector2(0f, 1f), Vector2.zero, new Vector2(560f, 24f));
            }

            var published = Node("PublishedPostBlock", site.transform);
            Place(published, Vector2.zero, new Vector2(8f, 6f), new Vector2(560f, 24f));
            Stretch(Label("Text", published.transform, "Ваш пост опубликован: «Я никогда не ел овощей».").gameObject);
            published.SetActive(false);

            // The overlay is made after the pages and the published block, so it draws over them.
            // While it is shown, its full-size Image takes the clicks meant for them.
            var overlay = Node("CaptchaOverlay", site.transform, typeof(Image));
            Stretch(overlay);
            overlay.SetActive(false);
            Place(Label("Text", overlay.transform, "Докажите, что вы не овощ: 2 + 2 = ?", 16f).gameObject, new Vector2(0.5f, 0.5f), new Vector2(0f, 50f), new Vector2(400f, 28f));
            Place(MakeButton("CaptchaCorrectButton", overlay.transform, "4").gameObject, new Vector2(0.5f, 0.5f), new Vector2(-60f, 0f), new Vector2(100f, 28f));
            Place(MakeButton("CaptchaWrongButton", overlay.transform, "5").gameObject, new Vector2(0.5f, 0.5f), new Vector2(60f, 0f), new Vector2(100f, 28f));

            // As a child of the overlay, the error block can show only while the overlay does.
            var error = Node("CaptchaErrorBlock", overlay.transform);
            Place(error, new Vector2(0.5f, 0.5f), new Vector2(0f, -44f), new Vector2(400f, 24f));
            Stretch(Label("Text", error.transform, "Неверно. Попробуйте ещё раз.").gameObject);
            error.SetActive(false);
            return site;
        }

        /// <summary>
        /// A site prefab root under the prefab holder, stretched over the page view, with a header
        /// line when one is given.
        /// </summary>
        private GameObject SitePrefab(string name, string header)
        {
            var site = Node(name, prefabs, typeof(Image));
            Stretch(site);

            if (header != null)
            {
                // The 22-pixel header at 2 below the top fits the 26 pixels the content areas
                // leave free.
                Place(Label("Header", site.transform, header, 16f).gameObject, new Vector2(0f, 1f), new Vector2(8f, -2f), new Vector2(300f, 22f));
            }

            return site;
        }

        /// <summary>
        /// Marks the component's object as a UiScope node, its id being the object's name.
        /// </summary>
        private static GameObject UiId(Component component)
        {
            // Returning the GameObject lets the result go straight into Place or Stretch.
            component.gameObject.AddComponent<UiNode>();
            return component.gameObject;
        }

        #endregion
    }
}
