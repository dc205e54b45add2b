/*
 * Plays the desktop through the loaded scene: the start splash and messenger lock, the scripted
 * exchange that unlocks the desktop, window focus and taskbar, the VPN switch, pointer sprites,
 * audio, global pause and window locks. Several tests reach an unlocked desktop through the shared
 * Intro and PlayMomExchange helpers. Tests act through Driver clicks, drags and waits, then assert
 * on Screen text, the clips Speaker played and the singleton services' state. MusicDecibels reads
 * the private mixer by reflection.
 */
using System.Linq;
using System.Reflection;
using _Game.Code.Runtime.Game.Mission;
using Game.Pointer;
using Game.Scenes;
using Game.Taskbar;
using Game.Windows;
using StandIn;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The desktop's jobs, played through the loaded scene with typed input.
    /// </summary>
    public class DesktopTests : SceneTest
    {
        [Fact]
        public void StartShowsTheSplashThenLocksTheDesktopToTheMessenger()
        {
            // One second in, the splash is up; by 6.5 s it is gone, the startup clip has played
            // and the five chats are loaded.
            Driver.Wait(1f);
            Assert.Contains("Windows is starting...", Screen());

            Driver.Wait(5.5f);
            Assert.DoesNotContain("Windows is starting...", Screen());
            Assert.Contains("RunWindows", Speaker.Played);
            Assert.Equal(5, MessengerService.I.ChatsList.Count);

            // At about 10.5 s the messenger holds focus.
            Driver.Wait(4f);
            Assert.IsType<MessengerWindow>(WindowSystem.I.FocusWindow);
            Assert.Contains("Мессенджер", Screen());

            // The lock lets no other window open.
            Driver.Click("Browser");
            Driver.Wait(1f);
            Assert.Null(WindowSystem.I.GetWindow(WindowType.Browser));
        }

        [Fact]
        public void MomAnswersTheChosenReplyAfterTypingThenTheDesktopUnlocksWithMusic()
        {
            Intro();
            var messenger = (MessengerWindow)WindowSystem.I.FocusWindow;
            // The messenger starts notified and clears as soon as the chat is opened.
            Assert.True(messenger.IsNotified());

            Driver.Click("Мама");
            Assert.False(messenger.IsNotified());
            Assert.Contains("Ты в прошлый раз грел ложку вместе с супом.", Screen());

            // Picking "Поем чуть позже" completes its step, so the other reply of that step leaves
            // the screen.
            Driver.Click("Это был стресс-тест.");
            Driver.Click("Поем чуть позже");
            Assert.DoesNotContain("[Да, я нормально поел]", Screen());

            // At 1.5 s the typing line shows without the answer; at 3 s the answer matching the
            // chosen reply shows, the other reply's answer never does, and the main music starts.
            Driver.Wait(1.5f);
            Assert.Contains("Мама печатает...", Screen());
            Assert.DoesNotContain("Через 10 минут проверю.", Screen());

            Driver.Wait(1.5f);
            var screen = Screen();
            Assert.Contains("Через 10 минут проверю.", screen);
            Assert.DoesNotContain("Ну хорошо. Но суп всё равно съешь потом.", screen);
            Assert.Contains("MainMusic", Speaker.Played);

            // Only now does the Browser shortcut open a window.
            Driver.Click("Browser");
            Driver.Wait(1f);
            Assert.NotNull(WindowSystem.I.GetWindow(WindowType.Browser));
        }

        [Fact]
        public void WindowsOpenFocusDragMinimizeRestoreCloseAndHoldAModal()
        {
            PlayMomExchange();
            Driver.Click("VPN");
            Driver.Wait(1f);
            var vpn = WindowSystem.I.FocusWindow.transform;
            var before = vpn.localPosition;
            // Dragging the title bar by (480, -50) moves the window by exactly that many local
            // units.
            Driver.Drag("VPN-клиент", 480f, -50f);
            Assert.Equal(before + new Vector3(480f, -50f, 0f), vpn.localPosition);

            // Two clicks on the shortcut still leave a single browser window, and it takes focus.
            Driver.Click("Browser");
            Driver.Click("Browser");
            Driver.Wait(1f);
            Assert.Single(WindowSystem.I.Windows, window => window.WindowType == WindowType.Browser);
            Assert.Equal(WindowType.Browser, WindowSystem.I.FocusWindow.WindowType);

            Driver.Click("VPN-клиент");
            Assert.Equal(WindowType.VPN, WindowSystem.I.FocusWindow.WindowType);

            // The focused window's taskbar button minimizes it; the other button restores it.
            Driver.Click("VPNTaskActive");
            Driver.Wait(1f);
            Assert.False(vpn.gameObject.activeSelf);
            Assert.Equal(WindowType.Browser, WindowSystem.I.FocusWindow.WindowType);
            Driver.Click("VPNTaskInactive");
            Driver.Wait(1f);
            Assert.True(vpn.gameObject.activeSelf);
            Assert.Equal(WindowType.VPN, WindowSystem.I.FocusWindow.WindowType);
            Assert.Equal(Vector3.one, vpn.localScale);

            Driver.Click("VPNWindow(Clone)/TitleBar/CloseButton");
            Driver.Wait(1f);
            Assert.Null(WindowSystem.I.GetWindow(WindowType.VPN));

            // A modal dialog blocks its window until it is answered, and reports after closing.
            ModalWindow.DialogResult? result = null;
            var browser = WindowSystem.I.GetWindow(WindowType.Browser);
            WindowSystem.I.OpenModalWindow(WindowType.Browser, ModalWindow.Type.Confirm, "Удалить?", "Да", "Нет",
                answer => result = answer);
            Driver.Wait(1f);
            Assert.True(browser.IsModalOpen);
            Assert.Contains("Удалить?", Screen());
            // While the modal is open, the browser's close button leaves the window in place.
            Driver.Click("BrowserWindow(Clone)/TitleBar/CloseButton");
            Driver.Wait(1f);
            Assert.NotNull(WindowSystem.I.GetWindow(WindowType.Browser));

            Driver.Click("Нет");
            // Right after the click the callback has not run; it reports Cancel only after the
            // modal has closed.
            Assert.Null(result);
            Driver.Wait(1f);
            Assert.Equal(ModalWindow.DialogResult.Cancel, result);
            Assert.False(browser.IsModalOpen);
            Assert.DoesNotContain("Удалить?", Screen());
        }

        [Fact]
        public void TaskbarHasAButtonPerWindowHighlightsTheFocusedOneAndShowsClockAndDot()
        {
            PlayMomExchange();
            Driver.Click("Browser");
            Driver.Wait(1f);

            // Each taskbar button's name ends in Active or Inactive to mark whether its window has
            // focus.
            var screen = Screen("TaskBar");
            Assert.Contains("[BrowserTaskActive]", screen);
            Assert.Contains("[MessengerTaskInactive]", screen);
            Assert.DoesNotContain("[MessengerTaskActive]", screen);

            // The clock text is read raw to check its monospace tag; the date shows as
            // day.month.year.
            var clock = Object.FindObjectsByType<TaskBar>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)[0]
                .transform.Find("Time").GetComponent<TMPro.TMP_Text>().text;
            Assert.StartsWith("<mspace=0.5em>", clock);
            Assert.Contains(System.DateTime.Now.ToString("dd.MM.yyyy"), Screen("Time"));

            // Max writes right after the unlock: the messenger's taskbar button shows the dot
            // until his chat is read.
            Assert.Contains("{NotificationDot}", screen);
            Driver.Click("MessengerTaskInactive");
            Driver.Click("Макс");
            Driver.Wait(0.1f);
            Assert.DoesNotContain("{NotificationDot}", Screen("TaskBar"));
        }

        [Fact]
        public void VpnSwitchMovesItsKnobWithSoundThenShowsTheStatus()
        {
            PlayMomExchange();
            Driver.Click("VPN");
            Driver.Wait(1f);
            Assert.Contains("Не подключено", Screen());

            // Counts OnConnectionChanged events to show they arrive only after the knob animation.
            var changes = 0;
            VPNService.I.OnConnectionChanged += () => changes++;
            var knob = (RectTransform)Finder.Find("CircleOff").transform;
            var start = knob.anchoredPosition;

            // The click connects at once, plays the VPN clip and starts moving the knob, but no
            // event has fired yet.
            Driver.Click("SwitchVPN");
            Driver.Wait(0.1f);
            Assert.Contains("VPN", Speaker.Played);
            Assert.True(VPNService.I.IsVPNConnected);
            Assert.Equal(0, changes);
            Assert.NotEqual(start, knob.anchoredPosition);

            // After half a second the single event fires and the status text switches.
            Driver.Wait(0.5f);
            Assert.Equal(1, changes);
            Assert.Contains("Подключено", Screen());
            Assert.DoesNotContain("Не подключено", Screen());

            // Switching back fires the second event and returns the knob to its start.
            Driver.Click("SwitchVPN");
            Driver.Wait(0.5f);
            Assert.False(VPNService.I.IsVPNConnected);
            Assert.Equal(2, changes);
            Assert.Contains("Не подключено", Screen());
            Assert.Equal(start, ((RectTransform)Finder.Find("CircleOff").transform).anchoredPosition);
        }

        [Fact]
        public void PointerAnimatesAndShowsHoverAndClick()
        {
            // One frame shows frame 0 of the normal cursor animation; by 0.1 s it is on frame 1.
            Player.Frame();
            Assert.Contains("cursor: PointerNormal0", Screen());
            Driver.Wait(0.1f);
            Assert.Contains("cursor: PointerNormal1", Screen());

            // The splash covers the desktop at first; then the desktop is locked, so a click on a
            // shortcut changes nothing but the cursor.
            Intro();
            Driver.Hover("VPN");
            Assert.Contains("cursor: PointerHover", Screen());

            // A press shows the click sprite on the next frame, and half a second after release
            // the hover sprite is back.
            Mouse.Press();
            Player.Frame();
            Assert.Contains("cursor: PointerClick0", Screen());
            Mouse.Release();
            Driver.Wait(0.5f);
            Assert.Contains("cursor: PointerHover", Screen());

            Driver.Hover("Wallpaper");
            Assert.Contains("cursor: PointerNormal", Screen());
        }

        [Fact]
        public void AudioPlaysByIdFadesMusicAndKeepsVolumesInDecibels()
        {
            Driver.Wait(0.1f);
            AudioManager.I.Play("Delete");
            AudioManager.I.PlayUI("Error");
            AudioManager.I.PlayAt("Done", Vector3.zero);
            // The last three clips come in call order, whichever of the three Play calls started
            // them.
            Assert.Equal(new[] { "Delete", "Error", "Done" }, Speaker.Played.Skip(Speaker.Played.Count - 3));

            // An unknown id plays nothing and writes a log line.
            AudioManager.I.Play("Missing");
            Assert.Contains(Log.Lines, line => line.Contains("Sound not found: Missing"));

            var music = AudioManager.I.transform.Find("musicSource").GetComponent<AudioSource>();
            AudioManager.I.PlayMusic("MainMusic");
            // At 0.75 s the music is still fading in, so the volume sits strictly between 0 and 1;
            // by 3.75 s it is at full volume.
            Driver.Wait(0.75f);
            Assert.Equal("MainMusic", music.clip.name);
            Assert.True(music.isPlaying);
            Assert.InRange(music.volume, 0.05f, 0.95f);
            Driver.Wait(3f);
            Assert.Equal(1f, music.volume);

            // Asking for the music again while it fades out keeps it playing.
            AudioManager.I.StopMusic();
            Driver.Wait(0.1f);
            AudioManager.I.PlayMusic("MainMusic");
            Driver.Wait(2f);
            Assert.True(music.isPlaying);
            Assert.Equal(1f, music.volume);

            AudioManager.I.SetMusicVolume(0.5f);
            // A linear 0.5 is stored on the mixer as 20 * log10(0.5) = -6.02 dB, checked to two
            // decimals.
            Assert.Equal(-6.02f, MusicDecibels(), 2);

            // The saved volume is loaded again when the scene starts anew.
            Player.Reset();
            DesktopScene.Load();
            Driver.Wait(0.1f);
            Assert.Equal(-6.02f, MusicDecibels(), 2);
            AudioManager.I.SetMusicVolume(1f);
        }

        [Fact]
        public void GlobalPauseStopsTicksUntilEveryPauserLetsGo()
        {
            Driver.Wait(1f);
            // The suspicion slider grows while the game runs, and it is positive after one second.
            var slider = Player.Roots[0].transform.Find("Canvas/Missions/Suspicion").GetComponent<Slider>();
            var before = slider.value;
            Assert.True(before > 0f);

            var pointer = PointerController.I;
            // Two pausers hold the pause, so releasing the pointer alone keeps the slider frozen;
            // it moves only after the window system lets go too.
            pointer.Pause();
            WindowSystem.I.Pause();
            Driver.Wait(1f);
            Assert.Equal(before, slider.value);

            pointer.UnPause();
            Driver.Wait(1f);
            Assert.Equal(before, slider.value);

            WindowSystem.I.UnPause();
            Driver.Wait(1f);
            Assert.True(slider.value > before);
        }

        [Fact]
        public void WindowLockBlocksOtherWindowsKeepsTheirStatesAndRefusesCloseAndMinimize()
        {
            PlayMomExchange();
            Driver.Click("Browser");
            Driver.Wait(1f);
            WindowSystem.I.OpenWindow(WindowType.VPN);
            Driver.Wait(1f);
            var browser = WindowSystem.I.GetWindow(WindowType.Browser);
            var vpn = WindowSystem.I.GetWindow(WindowType.VPN);
            var browserGroup = browser.GetComponent<CanvasGroup>();

            // Locking to VPN makes the browser ignore input and raycasts while VPN still takes
            // them, and CanUseWindow agrees.
            WindowSystem.I.LockToWindow(WindowType.VPN);
            Assert.False(browserGroup.interactable);
            Assert.False(browserGroup.blocksRaycasts);
            Assert.True(vpn.GetComponent<CanvasGroup>().blocksRaycasts);
            Assert.False(WindowSystem.I.CanUseWindow(browser));

            // Under a lock nothing else opens, and even the locked window stays open.
            WindowSystem.I.OpenWindow(WindowType.Browser);
            WindowSystem.I.CloseWindow(vpn);
            WindowSystem.I.MinimizeWindow(vpn);
            Driver.Wait(1f);
            Assert.Equal(vpn, WindowSystem.I.FocusWindow);
            Assert.True(vpn.gameObject.activeSelf);

            // Moving the lock keeps the first saved states; unlocking gives every window back.
            WindowSystem.I.LockToWindow(WindowType.Browser);
            Assert.True(browserGroup.interactable);
            Assert.False(vpn.GetComponent<CanvasGroup>().interactable);
            Driver.Wait(1f);
            Assert.Equal(browser, WindowSystem.I.FocusWindow);
            // Unlocking gives VPN back both input and raycasts.
            WindowSystem.I.UnlockWindows();
            Assert.True(vpn.GetComponent<CanvasGroup>().interactable);
            Assert.True(vpn.GetComponent<CanvasGroup>().blocksRaycasts);

            // Locking to a minimized window restores it.
            WindowSystem.I.MinimizeWindow(vpn);
            Driver.Wait(1f);
            Assert.False(vpn.gameObject.activeSelf);
            WindowSystem.I.LockToWindow(WindowType.VPN);
            Driver.Wait(1f);
            Assert.True(vpn.gameObject.activeSelf);
            Assert.Equal(vpn, WindowSystem.I.FocusWindow);
        }

        private static float MusicDecibels()
        {
            // Reads the private audioMixer field by reflection, then reads the exposed MusicVolume
            // parameter, which is in decibels; GetFloat's success flag is ignored.
            var mixer = (AudioMixer)typeof(AudioManager).GetField("audioMixer", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(AudioManager.I);
            mixer.GetFloat("MusicVolume", out var value);
            return value;
        }
    }
}
