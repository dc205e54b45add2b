/*
 * Drives the game's browser end to end through a loaded desktop scene, and separately checks
 * BrowserService's rules on bare components. BrowserTests clicks, types, drags and waits through
 * the SceneTest driver, then reads the rendered text back. Its assertions treat "[label]" as a
 * clickable label, "<text>" as an input's contents, "(disabled)" as a greyed control, "~text~" as
 * struck through and "{Check}" as a check mark. Private helpers replay the opening dialogue, focus
 * windows through the taskbar and delete one post or photo at a time from a freshly loaded page,
 * so the story tests can reach later missions. BrowserServiceRuleTests builds only a VPN service
 * and a browser service with two registered sites, and it resets the shared Player state around
 * every test.
 */
using System;
using System.Linq;
using _Game.Code.Runtime.Game.Mission;
using Game.Windows;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The browser, its sites, the missions and the story, played through the loaded scene with
    /// typed input.
    /// </summary>
    public class BrowserTests : SceneTest
    {
        [Fact]
        public void BrowserTabsStopAtFiveAndClosingTheLastOpensAFreshHomeTab()
        {
            // The clicks start from one existing tab, so four new tabs reach the cap of five and
            // the fifth click is refused, which is why no Tab6 exists. Afterwards the address bar
            // shows the home address of a newly opened tab.
            OpenSite("YLink");
            for (var i = 0; i < 5; i++)
            {
                Driver.Click("NewTabButton");
            }
            Assert.Equal(5, BrowserService.I.Tabs.Count);
            Assert.NotNull(Finder.Find("Tab5"));
            Assert.Throws<InvalidOperationException>(() => Finder.Find("Tab6"));
            Assert.Contains("<browser.local/home>", Screen("AddressInput"));

            // Selecting a tab shows its address; closing the last one leaves a home tab.
            Driver.Click("Tab1");
            Assert.Contains("<y.com/home>", Screen("AddressInput"));
            // Each later tab slides into the second slot when Tab2 closes, so four closes remove
            // tabs 2 to 5 and only Tab1, still on the Y feed, remains.
            for (var i = 0; i < 4; i++)
            {
                Driver.Click("Tab2/Close");
            }
            Assert.Contains("Морковка — лучший друг зрения!", Screen());
            // The replacement tab is titled Sites, and its home page lists the Deanon link.
            Driver.Click("Tab1/Close");
            Assert.Single(BrowserService.I.Tabs);
            Assert.Contains("[Sites]", Screen("Tabs"));
            Assert.Contains("<browser.local/home>", Screen("AddressInput"));
            Assert.Contains("[Deanon]", Screen());
        }

        [Fact]
        public void BrowserAddressBarHistoryRefreshAndErrorPagesFollowTheVpn()
        {
            OpenSite("InstaLink");
            // Typing an address navigates the active tab and adds a history entry, so Back becomes
            // enabled while Forward stays disabled.
            Driver.Type("AddressInput", "y.com/home");
            Assert.Contains("Y — лента", Screen());
            Assert.Contains("[<]", Screen("BackButton"));
            Assert.Contains("(disabled)", Screen("ForwardButton"));

            // Going back leaves an entry ahead, which enables Forward; going forward to the newest
            // entry disables it again.
            Driver.Click("BackButton");
            Assert.Contains("<insta.com/home>", Screen("AddressInput"));
            Assert.Contains("Insta — фото", Screen());
            Assert.DoesNotContain("(disabled)", Screen("ForwardButton"));
            Driver.Click("ForwardButton");
            Assert.Contains("<y.com/home>", Screen("AddressInput"));
            Assert.Contains("(disabled)", Screen("ForwardButton"));
            // This returns to the Insta page, where the grey_cat photo is opened next.
            Driver.Click("BackButton");

            // Refresh loads the page afresh: the open photo closes.
            Driver.Click("grey_cat");
            Assert.Contains("Мой кот Барсик", Screen());
            Driver.Click("RefreshButton");
            Assert.DoesNotContain("Мой кот Барсик", Screen());
            Assert.Contains("<insta.com/home>", Screen("AddressInput"));

            // An unregistered host and an onion host without the VPN give different error texts,
            // and the tab strip shows the error as the tab's title.
            Driver.Type("AddressInput", "nowhere.com");
            Assert.Contains("Site not found", Screen("ErrorText"));
            Driver.Type("AddressInput", "deanon.onion/home");
            Assert.Contains("VPN required", Screen("ErrorText"));
            Assert.Contains("[VPN required]", Screen("Tabs"));

            // The VPN turns every tab over in place: the onion site opens, the others refuse.
            Driver.Click("NewTabButton");
            // Tab2 is on y.com when the VPN turns on. The error text read afterwards therefore
            // belongs to that active tab, while Tab1 has turned into the Deanon site.
            Driver.Type("AddressInput", "y.com/home");
            SwitchVpn();
            var tabs = Screen("Tabs");
            Assert.Contains("[Deanon]", tabs);
            Assert.Contains("[VPN must be disabled]", tabs);
            Assert.Contains("VPN must be disabled", Screen("ErrorText"));
            Driver.Click("Tab1");
            Assert.Contains("Deanon — здесь знают, кто что постил.", Screen());
        }

        [Fact]
        public void YSiteDeletesForTheMissionAndGatesTheNextDeletionWithItsCaptcha()
        {
            // PlayToCarrot brings the story to the orange mission, so the deletion below counts
            // toward it.
            PlayToCarrot();
            Driver.Click("Browser");
            Driver.Wait(0.5f);
            Driver.Click("YLink");

            // The first deletion on a fresh page goes through and counts for its mission.
            Driver.Click("Удалить#4");
            Assert.DoesNotContain("Апельсиновый фреш", Screen());
            Assert.Contains("Delete", Speaker.Played);
            Assert.Contains("Удалить всё оранжевое (1/3)", Screen("Missions"));

            // The next one asks for the post's captcha; cancelling keeps the post.
            Driver.Click("Удалить#1");
            Assert.Contains("Type: privacy", Screen());
            Driver.Click("CaptchaCancelButton");
            Assert.DoesNotContain("Type: privacy", Screen());
            Assert.Contains("Морковка — лучший друг зрения!", Screen());

            // An open captcha comes back with its tab.
            Driver.Click("Удалить#1");
            Driver.Click("NewTabButton");
            Assert.DoesNotContain("Type: privacy", Screen());
            Driver.Click("Tab1");
            Assert.Contains("Type: privacy", Screen());

            // The answer is typed as two entries in turn, privacy and then delete. Only after both
            // entries and a half-second wait is the carrot post gone and the count at 2/3.
            Driver.Type("CaptchaAnswerInput", "privacy");
            Driver.Type("CaptchaAnswerInput", "delete");
            Driver.Wait(0.5f);
            Assert.DoesNotContain("Морковка — лучший друг зрения!", Screen());
            Assert.Contains("Удалить всё оранжевое (2/3)", Screen("Missions"));
        }

        [Fact]
        public void InstaOpensAPhotoDeletesItAndGatesTheNextWithItsCaptcha()
        {
            // The first deletion from an open photo needs no check: the photo leaves the grid and
            // its panel closes.
            OpenSite("InstaLink");
            Driver.Click("cucumber_salad");
            Assert.Contains("Салат из огурцов на ужин", Screen("PanelOpenPhoto"));
            Driver.Click("Удалить");
            Assert.DoesNotContain("cucumber_salad", Screen());
            Assert.Throws<InvalidOperationException>(() => Finder.Find("PanelOpenPhoto"));

            // The second deletion shows the Я не робот check instead. The photo stays in the grid
            // until the check is ticked, Next is pressed and both waits have passed.
            Driver.Click("grey_cat");
            Driver.Click("Удалить");
            Assert.Contains("Я не робот", Screen());
            Assert.Contains("[grey_cat]", Screen("Photos"));
            Driver.Click("Я не робот");
            Driver.Wait(1f);
            Driver.Click("NextButton");
            Driver.Wait(0.5f);
            Assert.DoesNotContain("grey_cat", Screen());
            Assert.Throws<InvalidOperationException>(() => Finder.Find("PanelOpenPhoto"));
        }

        [Fact]
        public void DeanonShowsPagesAndPostsByLinksAndPublishesBehindItsCaptcha()
        {
            // Deanon needs the VPN, which SwitchVpn turns on once mom's exchange has been played.
            PlayMomExchange();
            SwitchVpn();
            Driver.Click("Browser");
            Driver.Wait(0.5f);
            Driver.Click("DeanonLink");
            Assert.Contains("Deanon — здесь знают, кто что постил.", Screen());

            // Each link changes the address to its own page, such as deanon.onion/post#2, and only
            // that post's text is shown.
            Driver.Click("Пост 2");
            Assert.Contains("<deanon.onion/post#2>", Screen("AddressInput"));
            Assert.Contains("Пост 2: огуречники среди нас.", Screen());
            Assert.DoesNotContain("Пост 1:", Screen());
            Driver.Click("Главная");
            Driver.Click("Пост 3");
            Assert.Contains("Пост 3: капустный заговор раскрыт.", Screen());
            Driver.Click("Чат");
            Assert.Contains("<deanon.onion/chat>", Screen("AddressInput"));
            Assert.Contains("Чат: «Кто-нибудь видел мем с морковкой?»", Screen());

            Driver.Click("Профиль");
            // Publishing asks a sum. A wrong pick shows the retry text and keeps the question
            // open; the right pick closes it and shows the published post.
            Driver.Click("Опубликовать пост");
            Assert.Contains("Докажите, что вы не овощ: 2 + 2 = ?", Screen());
            Driver.Click("5");
            Assert.Contains("Неверно. Попробуйте ещё раз.", Screen());
            Driver.Click("4");
            var screen = Screen();
            Assert.DoesNotContain("Докажите", screen);
            Assert.Contains("Ваш пост опубликован: «Я никогда не ел овощей».", screen);
        }

        [Fact]
        public void MissionsCountAndStrikeThroughAndFullSuspicionEndsBadly()
        {
            // A deletion before the mission exists is counted when it appears.
            OpenSite("YLink");
            // This first deletion on a fresh Y page needs no captcha, and it removes the carrot
            // post before Max's dialogue creates the orange mission.
            Driver.Click("Удалить#1");
            Focus("Messenger");
            Driver.Click("Макс");
            Answer("Нет, я только проснулся", "За какие ещё посты?", "Какой из 48?", "Ого, пойду удалять");
            // The mission opens at 1/3 rather than 0/3, and it is not yet checked off.
            Assert.Contains("Удалить всё оранжевое (1/3)", Screen("Missions"));
            Assert.DoesNotContain("{Check}", Screen("Missions"));
            Assert.Contains("NewTask", Speaker.Played);

            Focus("Browser");
            // Two more orange items bring the count to 3/3, shown struck through with a check
            // mark.
            DeletePost("y4");
            DeletePhoto("pumpkin_halloween");
            var missions = Screen("Missions");
            Assert.Contains("~Удалить всё оранжевое (3/3)~", missions);
            Assert.Contains("{Check}", missions);

            // A wrong deletion adds ten seconds of suspicion.
            var slider = Player.Roots[0].transform.Find("Canvas/Missions/Suspicion").GetComponent<Slider>();
            var before = slider.value;
            DeletePhoto("grey_cat");
            // The upper bound leaves room for the suspicion timer running on during DeletePhoto's
            // clicks.
            Assert.InRange(slider.value - before, 10f, 10.5f);

            // Pushed to a second before full to keep the run short; the timer fills the rest.
            MissionController.I.AddSuspicionTime(599f - slider.value);
            // Starting from 599, a 0.9 s wait does not fill the slider but 1.1 s in total does, so
            // the End sound marks the moment suspicion becomes full. The ending text follows only
            // after a further wait of up to 15 s.
            Driver.Wait(0.9f);
            Assert.DoesNotContain("End", Speaker.Played);
            Driver.Wait(0.2f);
            Assert.Contains("End", Speaker.Played);
            Assert.DoesNotContain("Конец: за тобой пришли.", Screen());
            Driver.Wait(15f);
            Assert.Contains("Конец: за тобой пришли.", Screen());
            AssertLocked();
        }

        [Fact]
        public void StoryPlaysThroughTheThreeMissionsToTheGoodEnding()
        {
            PlayToCarrot();
            // The cucumber mission appears only after the orange one is done and the next stretch
            // of dialogue has been answered.
            Assert.DoesNotContain("Удалить всё с огурцами", Screen("Missions"));
            Driver.Click("Browser");
            Driver.Wait(0.5f);
            DeletePost("y1");
            DeletePost("y4");
            DeletePhoto("pumpkin_halloween");

            Answer("Удалял оранжевую улику)))", "Точно нет", "Я хотел забыть...", "Что, опять?!", "Что происходит... Пойду искать.");
            Driver.Wait(0.5f);
            // The next mission starts at 0/3, and the cabbage one stays hidden until the cucumbers
            // are done.
            Assert.Contains("Удалить всё с огурцами (0/3)", Screen("Missions"));
            Assert.DoesNotContain("Удалить всё с капустой", Screen("Missions"));
            Answer("Что!?", "Да что случилось!?", "НЕТ Я НЕ УСПЕВАЮ С ЭТИМИ УДАЛЕНИЯМИ ПОСТОВ!", "=))");
            DeletePost("y3");
            DeletePost("y7");
            DeletePhoto("cucumber_salad");

            Answer("Что?", "...", "ЗА ЧТО?!", "Вот бы запретили идиотизм...");
            Driver.Wait(0.5f);
            Assert.Contains("Удалить всё с капустой (0/3)", Screen("Missions"));
            DeletePost("y5");
            DeletePhoto("cabbage_garden");
            DeletePhoto("coleslaw");
            Assert.Contains("~Удалить всё с капустой (3/3)~", Screen("Missions"));

            Answer("...?", "ДА ЧТО ЗАПРЕТИЛИ!?", "???", "Мы победили..?");
            // After the last mission and its dialogue, three seconds pass before the good ending
            // text appears, and the desktop is then locked.
            Driver.Wait(3f);
            Assert.Contains("Мы победили, бро)", Screen());
            AssertLocked();
        }

        /// <summary>
        /// Plays mom's exchange and Max's dialogue up to the first mission.
        /// </summary>
        private static void PlayToCarrot()
        {
            PlayMomExchange();
            Driver.Click("Макс");
            Answer("Нет, я только проснулся", "За какие ещё посты?", "Какой из 48?", "Ого, пойду удалять");
        }

        /// <summary>
        /// Brings the messenger to the front and picks each reply as soon as it is offered.
        /// </summary>
        private static void Answer(params string[] replies)
        {
            Focus("Messenger");
            foreach (var reply in replies)
            {
                // This polls up to 60 times at half-second intervals, which is 30 s of game time,
                // until the reply is offered as a clickable label. If the label never appears, the
                // click is still attempted.
                for (var i = 0; i < 60 && !Screen().Contains("[" + reply + "]"); i++)
                {
                    Driver.Wait(0.5f);
                }
                Driver.Click(reply);
            }
            Driver.Wait(0.1f);
        }

        /// <summary>
        /// Brings a window to the front through its taskbar button.
        /// </summary>
        private static void Focus(string window)
        {
            // Only an inactive task button is clicked, so focusing a window that is already in
            // front does nothing.
            if (Screen("TaskBar").Contains("[" + window + "TaskInactive]"))
            {
                Driver.Click(window + "TaskInactive");
                Driver.Wait(0.5f);
            }
        }

        /// <summary>
        /// Loads the Y feed afresh in the browser and deletes the post; the first deletion on a
        /// fresh page needs no captcha.
        /// </summary>
        private static void DeletePost(string id)
        {
            Focus("Browser");
            // Retyping the address gives the fresh page that the summary relies on, even when the
            // feed is already showing.
            Driver.Type("AddressInput", "y.com/home");
            // Button numbers follow the live post list and start at 1. For example, if y4 sits at
            // index 2 after earlier deletions, the click goes to Удалить#3; an id that is not
            // found gives index -1 and so Удалить#0.
            var index = YSiteService.I.PostsList.ToList().FindIndex(post => post.idUnique == id);
            Driver.Click("Удалить#" + (index + 1));
            Assert.Null(YSiteService.I.GetPost(id));
        }

        /// <summary>
        /// Loads the Insta grid afresh, opens the photo and deletes it.
        /// </summary>
        private static void DeletePhoto(string picture)
        {
            Focus("Browser");
            // The grid is reloaded so that this deletion is the page's first and needs no Я не
            // робот check, as in the Insta test.
            Driver.Type("AddressInput", "insta.com/home");
            Driver.Click(picture);
            Driver.Click("Удалить");
            Assert.DoesNotContain(picture, Screen("Photos"));
        }

        /// <summary>
        /// Opens the VPN window, moves it off the browser, flips the switch and waits for it.
        /// </summary>
        private static void SwitchVpn()
        {
            Driver.Click("VPN");
            Driver.Wait(0.5f);
            Driver.Drag("VPN-клиент", 480f, 0f);
            // One click flips the switch; the tests here call this helper once, to turn the VPN
            // on.
            Driver.Click("SwitchVPN");
            Driver.Wait(0.5f);
        }

        /// <summary>
        /// The desktop is locked: a shortcut opens nothing.
        /// </summary>
        private static void AssertLocked()
        {
            // The VPN shortcut serves as the probe: one second after it is clicked, no VPN window
            // may exist. Neither test that calls this helper opens the VPN window earlier.
            Driver.Click("VPN");
            Driver.Wait(1f);
            Assert.Null(WindowSystem.I.GetWindow(WindowType.VPN));
        }
    }

    /// <summary>
    /// BrowserService's tab, history and VPN rules, outside the desktop scene.
    /// </summary>
    public class BrowserServiceRuleTests : IDisposable
    {
        private readonly BrowserService service;
        private readonly VPNService vpn;

        public BrowserServiceRuleTests()
        {
            // The shared Player state is cleared before the services are built. Because xUnit
            // creates a new instance of this class for every test, each test starts with exactly
            // these two sites.
            Player.Reset();
            vpn = new GameObject("VPNService").AddComponent<VPNService>();
            service = new GameObject("BrowserService").AddComponent<BrowserService>();
            var page = new GameObject("Page");
            // Both sites share one page object, and only dark.onion requires the VPN. nowhere.com
            // stays unregistered for the not-found case.
            service.RegisterSite("plain.com", "Plain", page);
            service.RegisterSite("dark.onion", "Dark", page, requiresVpn: true);
        }

        public void Dispose()
        {
            Player.Reset();
        }

        [Fact]
        public void TabsStopAtFiveAndClosingActivatesTheNeighbourOrAFreshHomeTab()
        {
            // A new service already holds one home tab, so four more OpenTab calls reach the cap
            // and the fifth returns null.
            Assert.Single(service.Tabs);
            Assert.True(service.ActiveTab.CurrentPage.IsHome);
            for (var i = 0; i < 4; i++)
            {
                Assert.NotNull(service.OpenTab("plain.com"));
            }
            Assert.Null(service.OpenTab());
            Assert.Equal(5, service.Tabs.Count);
            var ids = service.Tabs.Select(tab => tab.Id).ToArray();

            // The tab sliding into the closed slot becomes active; at the end, the new last one.
            service.SelectTab(ids[1]);
            service.CloseTab(ids[1]);
            Assert.Equal(ids[2], service.ActiveTab.Id);
            service.SelectTab(ids[4]);
            service.CloseTab(ids[4]);
            Assert.Equal(ids[3], service.ActiveTab.Id);
            service.CloseTab(ids[0]);
            Assert.Equal(ids[3], service.ActiveTab.Id);

            // Closing the last two tabs leaves none, so the service opens a fresh home tab with an
            // id that none of the closed tabs had.
            service.CloseTab(ids[2]);
            service.CloseTab(ids[3]);
            var fresh = Assert.Single(service.Tabs);
            Assert.DoesNotContain(fresh.Id, ids);
            Assert.Same(fresh, service.ActiveTab);
            Assert.Equal(BrowserAddress.HomeUrl, fresh.Url);
        }

        [Fact]
        public void NavigatingAfterGoingBackDropsTheForwardEntries()
        {
            // History begins with the home entry, giving home, a, b, c. Two GoBack calls land on
            // a, with b and c still ahead.
            service.Navigate("plain.com/a");
            service.Navigate("plain.com/b");
            service.Navigate("plain.com/c");
            service.GoBack();
            service.GoBack();
            Assert.Equal("plain.com/a", service.ActiveTab.Url);
            Assert.True(service.CanGoForward());

            // Navigating from a drops b and c, which gives home, a, d, and GoForward then does
            // nothing.
            service.Navigate("plain.com/d");
            var tab = service.ActiveTab;
            Assert.Equal(new[] { BrowserAddress.HomeUrl, "plain.com/a", "plain.com/d" }, tab.History);
            Assert.False(service.CanGoForward());
            service.GoForward();
            Assert.Equal("plain.com/d", tab.Url);

            // Refresh reloads the page without adding an entry. A GoBack past the first entry
            // leaves the tab on home.
            service.Refresh();
            Assert.Equal(3, tab.History.Count);
            service.GoBack();
            service.GoBack();
            Assert.False(service.CanGoBack());
            service.GoBack();
            Assert.Equal(BrowserAddress.HomeUrl, tab.Url);
        }

        [Fact]
        public void VpnOpensOnionSitesAndClosesTheOthersInEveryTab()
        {
            service.Navigate("dark.onion/home");
            var onion = service.ActiveTab;
            var plain = service.OpenTab("plain.com/home");
            var missing = service.OpenTab("nowhere.com");
            Assert.Equal("VPN required", onion.CurrentPage.ErrorMessage);
            Assert.False(plain.CurrentPage.IsError);
            Assert.Equal("Plain", plain.Title);
            Assert.Equal("Site not found", missing.CurrentPage.ErrorMessage);

            // Turning the VPN on raises OnPageChanged once for all three tabs rather than once per
            // tab. It reloads each tab in place without a history entry and leaves the
            // unregistered host at Site not found.
            var changes = 0;
            service.OnPageChanged += () => changes++;
            vpn.ToggleVPN(true);
            Assert.Equal(1, changes);
            Assert.False(onion.CurrentPage.IsError);
            Assert.Equal("Dark", onion.Title);
            Assert.Equal("VPN must be disabled", plain.CurrentPage.ErrorMessage);
            Assert.Equal("Site not found", missing.CurrentPage.ErrorMessage);
            Assert.Equal(2, onion.History.Count);
        }
    }
}
