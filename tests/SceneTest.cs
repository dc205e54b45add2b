using System;
using System.Linq;
using Game.Scenes;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Loads the desktop scene afresh for each test, as the start does, and drives it with the
    /// start's own input calls. A test fails when the game threw anywhere while it ran.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        protected SceneTest()
        {
            Player.Reset();
            DesktopScene.Load();
        }

        public void Dispose()
        {
            var exceptions = Log.Exceptions.ToList();
            Player.Reset();
            Assert.Empty(exceptions);
        }

        /// <summary>
        /// The visible screen, or the part under the target, as text.
        /// </summary>
        protected static string Screen(string target = null) => Driver.Show(target);

        /// <summary>
        /// Runs the start until the messenger is locked open and mom's chat is ready.
        /// </summary>
        protected static void Intro() => Driver.Wait(12f);

        /// <summary>
        /// Plays mom's exchange with the given reply; the desktop is unlocked after it.
        /// </summary>
        protected static void PlayMomExchange(string reply = "Да, я нормально поел")
        {
            Intro();
            Driver.Click("Мама");
            Driver.Click("Это был стресс-тест.");
            Driver.Click(reply);
            Driver.Wait(3f);
        }

        /// <summary>
        /// Plays mom's exchange, opens the browser from its shortcut and follows a link of its
        /// home page (YLink, InstaLink, DeanonLink).
        /// </summary>
        protected static void OpenSite(string link)
        {
            PlayMomExchange();
            Driver.Click("Browser");
            Driver.Wait(0.5f);
            Driver.Click(link);
            Driver.Wait(0.1f);
        }
    }
}
