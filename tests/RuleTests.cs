/*
 * Checks rules of the game's own classes on bare GameObjects built inside each test, without
 * loading the desktop scene. The rules cover address parsing, the messenger's reply steps and
 * answer queue, singleton uniqueness, id lookup in a UI scope, and width capping of a text bubble.
 * The constructor and Dispose both call Player.Reset, so each test runs between two resets. Small
 * helpers build reply variants and UI nodes, and write private fields by reflection.
 */
using System;
using System.Reflection;
using Core.Foundation;
using Game.Windows;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Rules that the jobs rest on, checked on the game's own classes outside the desktop scene.
    /// </summary>
    public class RuleTests : IDisposable
    {
        public RuleTests()
        {
            Player.Reset();
        }

        public void Dispose()
        {
            Player.Reset();
        }

        [Fact]
        public void BrowserAddressParsesAndNormalizes()
        {
            // The input is trimmed, and only the host is lower-cased: "/Home" keeps its case.
            var site = BrowserAddress.Parse("  Y.Com/Home ");
            Assert.Equal("y.com", site.Host);
            Assert.Equal("/Home", site.Path);
            Assert.Equal("y.com/Home", site.NormalizedUrl);

            // Blank input and about:blank both lead to the home listing.
            Assert.Equal(BrowserAddress.HomeUrl, BrowserAddress.Parse("").NormalizedUrl);
            Assert.Equal(BrowserAddress.HomeUrl, BrowserAddress.Parse("about:blank").NormalizedUrl);

            // A bare host gets the root path; another scheme is kept in the URL; the fragment is unescaped.
            Assert.Equal("insta.com/", BrowserAddress.Parse("insta.com").NormalizedUrl);
            // Scheme and host are lower-cased and %20 in the fragment becomes a space. RouteKey
            // drops both scheme and fragment, while NormalizedUrl keeps them.
            var other = BrowserAddress.Parse("HTTPS://Deanon.onion/post#Part%20Two");
            Assert.Equal("https", other.Scheme);
            Assert.Equal("Part Two", other.Fragment);
            Assert.Equal("https://deanon.onion/post#Part Two", other.NormalizedUrl);
            Assert.Equal("deanon.onion/post", other.RouteKey);
        }

        [Fact]
        public void MessengerStepsTakeOneReplyAndCompanionAnswersQueueAcrossChats()
        {
            var service = new GameObject("MessengerService").AddComponent<MessengerService>();
            Player.Frame();
            service.AddChat(new MessengerService.Friend { Nickname = "A" });
            service.AddChat(new MessengerService.Friend { Nickname = "B" });
            var a = service.ChatsList[0];
            var b = service.ChatsList[1];

            var yes = Reply("yes");
            var no = Reply("no");
            var later = Reply("later");
            // AddMessageStep returns the new step's index, 0 then 1, and only step 0's variants
            // are offered at first.
            Assert.Equal(0, service.AddMessageStep(a, "first", yes, no));
            Assert.Equal(1, service.AddMessageStep(a, "second", later));
            Assert.Equal(new[] { yes, no }, service.GetAvailableMessageVariants(a));

            // A variant of a step that is not open does nothing; one reply completes the step.
            service.SendMessageVariant(a, later);
            Assert.Empty(a.Messages);
            // The first reply closes step 0, so "no" after it adds nothing and the step offers no
            // more variants.
            service.SendMessageVariant(a, yes);
            service.SendMessageVariant(a, no);
            Assert.Single(a.Messages);
            Assert.True(a.Messages[0].IsMine);
            Assert.True(service.WasMessageVariantSent(a, "yes"));
            Assert.False(service.WasMessageVariantSent(a, "no"));
            Assert.Empty(service.GetAvailableMessageVariants(a));

            // One queue serves every chat, each answer after the typing delay.
            service.ReceiveCompanionMessage(b, "to b");
            service.ReceiveCompanionMessage(a, "one");
            service.ReceiveCompanionMessage(a, "two", 1);
            Driver.Wait(1.3f);
            Assert.Equal("to b", b.Messages[0].Message);
            Assert.Single(a.Messages);
            Driver.Wait(1.2f);
            Assert.Equal("one", a.Messages[1].Message);
            // While an answer for a is still queued, a counts as waiting and offers no variants;
            // after the last answer, step 1's "later" opens.
            Assert.True(a.WaitingForCompanionResponse);
            Assert.Empty(service.GetAvailableMessageVariants(a));
            Driver.Wait(1.2f);
            Assert.Equal("two", a.Messages[2].Message);
            Assert.False(a.WaitingForCompanionResponse);
            Assert.Equal(new[] { later }, service.GetAvailableMessageVariants(a));
        }

        [Fact]
        public void ASecondSingletonIsGoneAtOnceWithoutInitAndTheFirstStays()
        {
            // Inits is static and outlives a test, so it is zeroed before counting.
            CountedSingleton.Inits = 0;
            var first = new GameObject("First").AddComponent<CountedSingleton>();
            var second = new GameObject("Second").AddComponent<CountedSingleton>();

            // Unity's overloaded == is true for a destroyed object, whereas a plain reference
            // check would still see the C# object.
            Assert.True(second == null);
            Assert.Same(first, CountedSingleton.I);
            Assert.Equal(1, CountedSingleton.Inits);
        }

        [Fact]
        public void UiScopeFindsNodesByIdKeepsTheFirstAndRequireThrows()
        {
            // The first Title sits directly under the scope, and a second Title sits under Panel.
            var scope = new GameObject("Scope").AddComponent<UiScope>();
            var first = Node("Title", scope.transform).AddComponent<TextMeshProUGUI>();
            var inner = Node("Panel", scope.transform);
            Node("Title", inner.transform).AddComponent<TextMeshProUGUI>();
            Node("Icon", inner.transform).AddComponent<Image>();
            // Refresh is needed after adding nodes.
            scope.Refresh();

            // Refresh keeps the first Title and logs the duplicate id.
            Assert.Same(first, scope.Text("Title"));
            Assert.Contains(Log.Lines, line => line.Contains("Duplicate UiNode id 'Title'"));
            Assert.NotNull(scope.Image("Icon"));
            Assert.Null(scope.Get("Missing"));
            // Button on a node holding only an Image gives null, whereas Require throws for the
            // same lookup.
            Assert.Null(scope.Button("Icon"));
            Assert.Throws<Exception>(() => scope.Require<Button>("Icon"));
            Assert.Same(first, scope.Path<TMP_Text>("Title"));
        }

        [Fact]
        public void TextWidthDebugAddsPaddingAndCapsAtTheMaximum()
        {
            var node = new GameObject("Bubble");
            var text = node.AddComponent<TextMeshProUGUI>();
            var layout = node.AddComponent<LayoutElement>();
            var debug = node.AddComponent<TextWidthDebug>();
            // The text and layout fields are private, so they are set by reflection.
            Set(debug, "text", text);
            Set(debug, "layoutElement", layout);

            text.text = "Да";
            debug.ForceUpdate();
            // Preferred width is the text's own width plus 20 units of padding, and flexible width
            // is set to -1.
            Assert.Equal(text.GetPreferredValues("Да", Mathf.Infinity, Mathf.Infinity).x + 20f, layout.preferredWidth);
            Assert.True(layout.preferredWidth < 120f);
            Assert.Equal(-1f, layout.flexibleWidth);

            text.text = "Кофе — это не еда, и суп тоже надо съесть сегодня";
            debug.ForceUpdate();
            // Text wider than the cap leaves the preferred width at exactly 120.
            Assert.Equal(120f, layout.preferredWidth);
        }

        /// <summary>
        /// Counts Init calls, so the test can show that only the first instance runs it.
        /// </summary>
        private sealed class CountedSingleton : SingletonManaged<CountedSingleton>
        {
            public static int Inits;

            protected override void Init() => Inits++;
        }

        /// <summary>
        /// Id and Message share the same value, so the test can refer to a variant by either one.
        /// </summary>
        private static MessengerService.ChatMessageVariant Reply(string id) =>
            new MessengerService.ChatMessageVariant { Id = id, Message = id };

        private static GameObject Node(string name, Transform parent)
        {
            // Each node gets a RectTransform and a UiNode; SetParent with false keeps its local
            // values under the new parent.
            var node = new GameObject(name, typeof(RectTransform), typeof(UiNode));
            node.transform.SetParent(parent, false);
            return node;
        }

        /// <summary>
        /// Writes a private instance field by name; a wrong name makes GetField return null and the
        /// call throw.
        /// </summary>
        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
