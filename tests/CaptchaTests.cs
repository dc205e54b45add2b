/*
 * Drives every captcha gate through the loaded scene with clicks, typed keys and waits. Each test
 * reaches its captcha through MeetPost or MeetPhoto, which first clear one deletion and then ask
 * to delete the chosen item. It answers wrong, checks that the captcha and the item are still
 * there, then answers right and checks that both are gone. The rotation, target and runaway tests
 * read transforms through Finder. Turn, Yes and WaitForYes turn those reads into quarter turns,
 * button positions and elapsed seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Windows;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each captcha kind met by deleting its post or photo, answered wrong and right with typed
    /// input. The answer rules (case and spaces, reversal, integers, exact grids, challenge
    /// sequences, rotation masks, runaway escapes) are checked on the same paths.
    /// </summary>
    public class CaptchaTests : SceneTest
    {
        [Fact]
        public void TextAsksEachWordIgnoresCaseAndSpacesAndCancelLeavesThePost()
        {
            // Post 1 gets the text captcha, which asks for two words in turn: "privacy", then
            // "delete".
            var post = MeetPost(1);
            // A misspelt word keeps the same word on screen and adds the error line, so the step
            // does not advance.
            Driver.Type("CaptchaAnswerInput", "privcy");
            Assert.Contains("Wrong answer", Screen());
            Assert.Contains("Type: privacy", Screen());

            // Cancel closes only the captcha; the post stays listed.
            Driver.Click("Cancel");
            Assert.DoesNotContain("Type: privacy", Screen());
            Assert.Contains(post, Screen());

            // The cancelled deletion keeps the gate armed: deleting again asks again.
            Driver.Click("Удалить#1");
            // Upper case and padding spaces still match "privacy", so the second word appears as
            // step 2/2.
            Driver.Type("CaptchaAnswerInput", "  PRIVACY ");
            Assert.Contains("Type: delete", Screen());
            Assert.Contains("2/2", Screen());
            // Mixed case "Delete" matches the last word, which completes the captcha and removes
            // the post.
            Driver.Type("CaptchaAnswerInput", "Delete");
            AssertSolved(post, "Type:");
        }

        [Fact]
        public void ReverseWantsEachWordBackwards()
        {
            // Post 2 gets the reverse captcha: each shown word must be typed back to front.
            var post = MeetPost(2);
            Assert.Contains("Type backwards: browser", Screen());
            // The word typed forwards is rejected.
            Driver.Type("CaptchaAnswerInput", "browser");
            Assert.Contains("Wrong answer", Screen());

            // "resworb" is "browser" reversed; the match ignores case and the surrounding spaces.
            Driver.Type("CaptchaAnswerInput", " ResworB ");
            Assert.Contains("Type backwards: captcha", Screen());
            // "captcha" reversed is "ahctpac".
            Driver.Type("CaptchaAnswerInput", "ahctpac");
            AssertSolved(post, "Type backwards");
        }

        [Fact]
        public void MathTakesOnlyTheIntegerOfEachExample()
        {
            var post = MeetPost(3);
            Assert.Contains("12 + 7 = ?", Screen());
            // "19.0" is numerically 12 + 7, but it is refused and the same example stays up, so
            // only the plain integer text passes.
            Driver.Type("CaptchaAnswerInput", "19.0");
            Assert.Contains("Wrong answer", Screen());
            Assert.Contains("12 + 7 = ?", Screen());

            Driver.Type("CaptchaAnswerInput", "19");
            // The examples come in a fixed order: 6 * 7 = 42, then 50 - 18 = 32.
            Assert.Contains("6 * 7 = ?", Screen());
            Driver.Type("CaptchaAnswerInput", "42");
            Assert.Contains("50 - 18 = ?", Screen());
            Driver.Type("CaptchaAnswerInput", "32");
            AssertSolved(post, "= ?");
        }

        [Fact]
        public void GridPassesOnlyTheExactSetOfCats()
        {
            var post = MeetPost(4);
            // Three of the four cats are marked, so submitting fails.
            foreach (var cell in new[] { "Cat1", "Cat2", "Cat3" })
                Driver.Click(cell);
            Driver.Click("CaptchaSubmitButton");
            Assert.Contains("Wrong selection", Screen());

            // All the cats and one more fails as well.
            Driver.Click("Cat4");
            // Marking Cat4 completes the cats, but Dog1 is marked too, so this submit fails as
            // well.
            Driver.Click("Dog1");
            Driver.Click("CaptchaSubmitButton");
            // Each failed submit plays the Error clip once, which gives two so far.
            Assert.Equal(2, Speaker.Played.Count(clip => clip == "Error"));

            // A second click on Dog1 unmarks it, which leaves exactly Cat1 to Cat4.
            Driver.Click("Dog1");
            Driver.Click("CaptchaSubmitButton");
            AssertSolved(post, "Select all images with cats");
        }

        [Fact]
        public void TrafficLightsNeedsBothPicturesAndResetClearsTheMarks()
        {
            var post = MeetPost(5);
            // The first picture is cut into 16 cells, a 4 by 4 grid; the second, checked below,
            // has 9 cells, a 3 by 3 grid.
            Assert.Equal(16, Count(Screen(), "[TrafficLight1]"));
            // Cells 1 and 5 alone miss part of the light, so Next shows the instruction again as
            // an error.
            Driver.Click("Cell1");
            Driver.Click("Cell5");
            Driver.Click("NextButton");
            Assert.Contains("Выберите все квадраты со светофором", Screen());

            // A toggle clears the error; the first picture passing shows the second, not the end.
            Driver.Click("Cell9");
            Assert.DoesNotContain("Выберите все квадраты со светофором", Screen());
            Driver.Click("NextButton");
            // Cells 1, 5 and 9 pass the first picture, and the 3 by 3 second picture replaces it.
            Assert.Equal(9, Count(Screen(), "[TrafficLight2]"));
            Assert.DoesNotContain("✓", Screen());

            // Cells 0 and 5 are marked only to show that Reset removes every check mark.
            Driver.Click("Cell0");
            Driver.Click("Cell5");
            Driver.Click("ResetButton");
            Assert.DoesNotContain("✓", Screen());
            // Cells 5 and 8 are the set that passes the second picture.
            Driver.Click("Cell5");
            Driver.Click("Cell8");
            Driver.Click("NextButton");
            AssertSolved(post, "TrafficLight");
        }

        [Fact]
        public void EntitiesNeedEveryCatThenEveryCarrotWhereverTheyAreShuffled()
        {
            // Step 1 of 2 wants every cat.
            var post = MeetPost(6);
            Assert.Contains("Выберите всех котов", Screen());
            Assert.Contains("1/2", Screen());
            // Two of the three cats are not enough.
            Driver.Click("Cat1");
            Driver.Click("Cat2");
            Driver.Click("NextButton");
            Assert.Contains("Выбраны неправильные картинки", Screen());

            Driver.Click("Cat3");
            Driver.Click("NextButton");
            // With Cat3 added, step 2 of 2 asks for carrots.
            Assert.Contains("Выберите все морковки", Screen());
            Assert.Contains("2/2", Screen());

            // Reset reshuffles and drops the marks.
            Driver.Click("Cucumber1");
            Driver.Click("ResetButton");
            Assert.DoesNotContain("✓", Screen());
            // Cells are clicked by their picture names, so the reshuffle does not change which
            // ones are clicked.
            Driver.Click("Carrot1");
            Driver.Click("Carrot2");
            Driver.Click("NextButton");
            AssertSolved(post, "Выберите все морковки");
        }

        [Fact]
        public void RotationAcceptsBorderTilesAtAnyTurnButInnerOnesOnlyUpright()
        {
            var post = MeetPost(7);
            // The tiles start scrambled, so Next fails before any turn.
            Driver.Click("NextButton");
            Assert.Contains("Картинка еще не собрана", Screen());

            // Tile i of the 6 by 6 grid sits in row i / 6 and column i % 6; a value of 0 or 5 (x %
            // 5 == 0) marks the border. Tile 14 is row 2, column 2, so it is inner; tile 5 is
            // column 5, so it is border. That leaves 4 by 4 = 16 inner tiles.
            var inner = Enumerable.Range(0, 36).Where(i => i / 6 % 5 != 0 && i % 6 % 5 != 0).ToArray();
            Assert.Equal(16, inner.Length);
            // At least one border tile starts turned, so the final pass shows that border tiles
            // are accepted at any angle.
            Assert.Contains(Enumerable.Range(0, 36).Except(inner), i => Turn(i) != 0);
            foreach (var i in inner)
            {
                // Each click adds one quarter turn, so a tile at turn t needs (4 - t) % 4 clicks:
                // t = 1 needs 3, and t = 0 needs (4) % 4 = 0.
                for (var n = (4 - Turn(i)) % 4; n > 0; n--)
                    Driver.Click("ImageGrid/Cell" + i);
            }

            // One inner tile a quarter off fails; three more turns bring it round again.
            Driver.Click("ImageGrid/Cell14");
            Driver.Click("NextButton");
            Assert.Contains("Картинка еще не собрана", Screen());
            // Three more clicks make four in all, a full turn back to upright.
            for (var n = 0; n < 3; n++)
                Driver.Click("ImageGrid/Cell14");
            Driver.Click("NextButton");
            AssertSolved(post, "Соберите картинку");
        }

        [Fact]
        public void TargetsRetryAfterAMissedRoundThenFiveClicksPass()
        {
            // This photo gets the moving targets captcha, which needs five clicks within a round.
            MeetPhoto("pumpkin_halloween");
            Assert.Contains("Click 5 targets", Screen());

            // Each of the round's ten targets crosses the play area from one edge to the far one.
            var area = (RectTransform)Finder.Find("PlayArea").transform;
            var spawned = new HashSet<Transform>();
            var inside = new HashSet<Transform>();
            for (var frame = 0; frame < 375; frame++)
            {
                Driver.Wait(0.02f);
                for (var i = 0; i < area.childCount; i++)
                {
                    var target = area.GetChild(i);
                    spawned.Add(target);
                    // The target's local position is tested against the area's own rect, so each
                    // target must be seen inside the play area at least once.
                    if (area.rect.Contains(target.localPosition))
                        inside.Add(target);
                }
            }

            // Ten distinct targets over the round, and every one of them was sampled inside the
            // area.
            Assert.Equal(10, spawned.Count);
            Assert.Equal(spawned, inside);
            // The missed round shows the retry text, which is gone within a second.
            Assert.Contains("Try again", Screen());
            Driver.Wait(1f);
            Assert.DoesNotContain("Try again", Screen());

            // Clicks the target nearest the middle of the play area, not one at its rim.
            var start = Time.time;
            while (Screen().Contains("Click 5 targets"))
            {
                Assert.True(Time.time - start < 30f, "five targets were not clicked in time");
                // The centre is read again on each pass, in case the area moves.
                var middle = Finder.Find("PlayArea").transform.position;
                // Visible targets are counted from the PlayArea text and addressed as the 1st to
                // the kth clone. The Vector2 cast drops depth, and squared distance keeps the same
                // order without a square root.
                var nearest = Enumerable.Range(1, Count(Screen("PlayArea"), "[Target]"))
                    .Select(k => "Target(Clone)#" + k)
                    .OrderBy(target => ((Vector2)(Finder.Find(target).transform.position - middle)).sqrMagnitude)
                    .FirstOrDefault();
                // With no target on screen, the loop waits one sample step and looks again.
                if (nearest != null)
                    Driver.Click(nearest);
                else
                    Driver.Wait(0.02f);
            }

            Assert.DoesNotContain("pumpkin_halloween", Screen());
        }

        [Fact]
        public void RobotPassesOnlyWithNotRobotAloneTicked()
        {
            MeetPhoto("grey_cat");
            // Next with no box ticked fails.
            Driver.Click("NextButton");
            Assert.Contains("Выбраны неправильный ответ", Screen());

            // Ticking the second box alongside "Я не робот" still fails: the captcha and the photo
            // both stay.
            Driver.Click("Я не робот");
            Driver.Click("Я тостер");
            Driver.Click("NextButton");
            Assert.Contains("Я тостер", Screen());
            Assert.Contains("grey_cat", Screen());

            // Unticking it leaves "Я не робот" alone, which passes and removes the photo.
            Driver.Click("Я тостер");
            Driver.Click("NextButton");
            Assert.DoesNotContain("Я тостер", Screen());
            Assert.DoesNotContain("grey_cat", Screen());
        }

        [Fact]
        public void SequentialWantsSixRightWordsOnEitherSideAndAWrongOneCancels()
        {
            MeetPhoto("cabbage_garden");
            // This photo gets the chain of confirmations, each with its two answers on either
            // side.
            Assert.Contains("Вы уверены, что хотите удалить эту фотографию?", Screen());
            // Two Left clicks reach the "Точно?" step, whose cancelling answer closes the chain
            // and keeps the photo.
            Driver.Click("LeftButton");
            Driver.Click("LeftButton");
            Assert.Contains("Точно?", Screen());
            Driver.Click("Не точно");
            Assert.DoesNotContain("Точно?", Screen());
            Assert.Contains("cabbage_garden", Screen());

            Driver.Click("ButtonRemove");
            // Left, Left, Right, Left, Right answers five steps. The sixth shows [Нет] above [Да],
            // so its right-hand button confirms.
            foreach (var side in new[] { "Left", "Left", "Right", "Left", "Right" })
                Driver.Click(side + "Button");
            // Carriage returns are dropped so that the two-line match does not depend on line
            // endings.
            Assert.Contains("[Нет]\n[Да]", Screen("DialogPanel").Replace("\r", ""));
            Driver.Click("RightButton");
            Assert.DoesNotContain("cabbage_garden", Screen());
        }

        [Fact]
        public void InlineYesIsTheOnlyConfirmAndBothNoButtonsCancel()
        {
            MeetPhoto("cucumber_salad");
            // Both big buttons read [Нет], and the lower-case [да] sits inline; each big button
            // cancels, and the photo is asked for again.
            foreach (var no in new[] { "LeftButton", "RightButton" })
            {
                var dialog = Screen("DialogPanel");
                Assert.Equal(2, Count(dialog, "[Нет]"));
                Assert.Contains("[да]", dialog);
                Driver.Click(no);
                Assert.DoesNotContain("[да]", Screen());
                Assert.Contains("cucumber_salad", Screen());
                Driver.Click("ButtonRemove");
            }

            // The dialog reopened by the last pass is confirmed by the inline yes.
            Driver.Click("InlineYesButton");
            Assert.DoesNotContain("cucumber_salad", Screen());
        }

        [Fact]
        public void TimedYesShowsForHalfASecondAfterEachWaitAndNoCancels()
        {
            MeetPhoto("forest_after_rain");
            // The timed dialog opens with [Да] hidden, and the right button cancels it.
            Assert.DoesNotContain("[Да]", Screen("DialogPanel"));
            Driver.Click("RightButton");
            Assert.DoesNotContain("[Нет]", Screen());
            Assert.Contains("forest_after_rain", Screen());

            Driver.Click("ButtonRemove");
            Assert.Contains("[Нет]", Screen("DialogPanel"));
            // Each appearance of [Да] comes at least 2.9 s into a wait, and 0.6 s later it is
            // hidden again.
            Assert.True(WaitForYes() >= 2.9f);
            Driver.Wait(0.6f);
            Assert.DoesNotContain("[Да]", Screen("DialogPanel"));
            Assert.True(WaitForYes() >= 2.9f);
            // In this dialog the left button carries [Да] while it shows, so clicking it now
            // deletes the photo.
            Driver.Click("LeftButton");
            Assert.DoesNotContain("forest_after_rain", Screen());
        }

        [Fact]
        public void RunawayYesEscapesTenEntriesThenStaysAndConfirms()
        {
            MeetPhoto("coleslaw");
            // Yes() reads the left button, which is this dialog's runaway [Да].
            var home = Yes();
            // A click on it only moves it away; the photo stays.
            Driver.Click("LeftButton");
            Assert.NotEqual(home, Yes());
            Assert.Contains("coleslaw", Screen());
            Driver.Click("RightButton");
            Assert.DoesNotContain("[Нет]", Screen());
            Assert.Contains("coleslaw", Screen());

            // A new dialog starts in place with its ten escapes again.
            Driver.Click("ButtonRemove");
            Assert.Equal(home, Yes());
            for (var i = 0; i < 10; i++)
            {
                var before = Yes();
                // Hovering the right button first makes the next hover a fresh entry onto the left
                // one; each of the first ten entries moves it.
                Driver.Hover("RightButton");
                Driver.Hover("LeftButton");
                Assert.NotEqual(before, Yes());
            }

            // The eleventh entry leaves it in place, and a click then confirms.
            var last = Yes();
            Driver.Hover("RightButton");
            Driver.Hover("LeftButton");
            Assert.Equal(last, Yes());
            Driver.Click("LeftButton");
            Assert.DoesNotContain("coleslaw", Screen());
        }

        /// <summary>
        /// Opens Y, deletes another post (a fresh page lets the first deletion through), then asks
        /// to delete post n (1-based); returns that post's message.
        /// </summary>
        private static string MeetPost(int n)
        {
            // The message is read before any deletion, while post n still sits at index n - 1.
            OpenSite("YLink");
            var message = YSiteService.I.PostsList[n - 1].Message;
            // The first deletion removes a different post: post 2 when n is 1, otherwise post 1.
            Driver.Click(n == 1 ? "Удалить#2" : "Удалить#1");
            // After post 1 is gone, post n is the (n - 1)th button: n = 3 clicks Удалить#2. For n
            // = 1 post 2 went, so Max(1, 0) keeps Удалить#1.
            Driver.Click("Удалить#" + Math.Max(1, n - 1));
            Driver.Wait(0.1f);
            // The post is still listed, because this deletion is held by its captcha.
            Assert.Contains(message, Screen());
            return message;
        }

        /// <summary>
        /// Opens Insta, deletes another photo, then asks to delete the one showing the picture.
        /// </summary>
        private static void MeetPhoto(string picture)
        {
            OpenSite("InstaLink");
            // grey_cat is the photo deleted first unless it is itself the target, in which case
            // forest_after_rain takes its place.
            foreach (var photo in new[] { picture == "grey_cat" ? "forest_after_rain" : "grey_cat", picture })
            {
                Driver.Click(photo);
                Driver.Click("ButtonRemove");
                Driver.Wait(0.1f);
            }

            Assert.Contains(picture, Screen());
        }

        private static void AssertSolved(string post, string captchaText)
        {
            // One snapshot serves both checks, so they see the same frame.
            var screen = Screen();
            Assert.DoesNotContain(captchaText, screen);
            Assert.DoesNotContain(post, screen);
        }

        /// <summary>
        /// Splitting on the part gives one more piece than there are matches: "a[X]b[X]" splits
        /// into 3 pieces, giving 2.
        /// </summary>
        private static int Count(string text, string part) => text.Split(part).Length - 1;

        /// <summary>
        /// Quarter turns of rotation tile i, as its angle shows it.
        /// </summary>
        private static int Turn(int i) =>
            ((int)Math.Round(-Finder.Find("ImageGrid/Cell" + i).transform.localEulerAngles.z / 90f) % 4 + 4) % 4;

        /// <summary>
        /// World position of the left dialog button, compared by value to tell whether it moved.
        /// </summary>
        private static Vector3 Yes() => Finder.Find("LeftButton").transform.position;

        /// <summary>
        /// Runs until the timed dialog's "Да" shows; returns the seconds waited.
        /// </summary>
        private static float WaitForYes()
        {
            // Polls in 0.02 s steps and fails once 5.2 s pass without [Да]; it returns 0 if [Да]
            // already shows.
            var waited = 0f;
            for (; !Screen("DialogPanel").Contains("[Да]"); waited += 0.02f)
            {
                Assert.True(waited < 5.2f, "Да did not show");
                Driver.Wait(0.02f);
            }

            return waited;
        }
    }
}
