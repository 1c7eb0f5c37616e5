/*
 * Checks the shared helpers: text compression, list and string helpers, rectangle arithmetic, the
 * JSON round trip, animations run on the main loop, random background colors over a view tree, and
 * a repeating timer. Animation and timer tests advance the shared main loop themselves
 * (RunUntilIdle or RunFor) and then assert on the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.UI.Animation;
using Common.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace Common.Tests
{
    public class UtilsTests
    {
        public class Broadcast
        {
            public string Title { get; set; }
            public DateTime Time { get; set; }
            public List<int> Genres { get; set; }
        }

        [Fact]
        public void CompressionRoundTripsAndKeepsTheLength()
        {
            // The "ä" takes two UTF-8 bytes, so the byte count checked below differs from the
            // character count.
            string text = string.Concat(Enumerable.Repeat("Tätort <[0]> news ", 50));
            string compressed = text.Compress();
            Assert.True(compressed.Length < text.Length);
            // The first four bytes of the decoded Base64 hold the UTF-8 byte length of the input
            // as an Int32.
            Assert.Equal(System.Text.Encoding.UTF8.GetByteCount(text), BitConverter.ToInt32(Convert.FromBase64String(compressed), 0));
            Assert.Equal(text, compressed.Decompress());
        }

        [Fact]
        public void ListAndStringHelpers()
        {
            IList<int> list = Enumerable.Range(0, 10).ToList();
            // SubList(3, 3) starts at index 3 and takes three items: 3, 4, 5.
            Assert.Equal(new[] { 3, 4, 5 }, list.SubList(3, 3));
            Assert.True(list.Identical(Enumerable.Range(0, 10).ToList()));
            // Equal items in a different count are not identical.
            Assert.False(list.Identical(list.SubList(0, 9)));
            list.Shuffle();
            // Shuffling keeps exactly the same items.
            Assert.Equal(Enumerable.Range(0, 10), list.OrderBy(x => x));

            Assert.Equal("b", "a[b]c".SubString("[", "]"));
            // A null start marker means from the beginning, and a null end marker means to the
            // end; a marker that is not found gives an empty string.
            Assert.Equal("a[b", "a[b]c".SubString(null, "]"));
            Assert.Equal("b]c", "a[b]c".SubString("[", null));
            Assert.Equal(string.Empty, "a[b]c".SubString("(", ")"));
            Assert.Equal(string.Empty, "a[b".SubString("[", "]"));
        }

        [Fact]
        public void RectangleHelpers()
        {
            var rect = new Rectangle(1.25, 2.75, 10.5, 20.5);
            Assert.Equal(new Point(1.25, 2.75), rect.Position());
            Assert.Equal(new Size(10.5, 20.5), rect.Size());
            // Inflate(1) moves each side out by 1, e.g. x 1.25 becomes 0.25 and width 10.5 becomes
            // 12.5; Deflate does the opposite.
            Assert.Equal(new Rectangle(0.25, 1.75, 12.5, 22.5), rect.Inflate(1));
            Assert.Equal(new Rectangle(2.25, 3.75, 8.5, 18.5), rect.Deflate(1));
            Assert.Equal(new Rectangle(1, 2, 10, 20), rect.Floor());
            Assert.Equal(new Rectangle(2, 3, 11, 21), rect.Ceiling());
            // Each component is rounded: 2.75 gives 3, while 10.5 and 20.5 give 10 and 20, as
            // halves go to the even number.
            Assert.Equal(new Rectangle(1, 3, 10, 20), rect.Round());
        }

        [Fact]
        public void JsonUtilRoundTrips()
        {
            var broadcast = new Broadcast { Title = "News \"live\"", Time = new DateTime(2026, 12, 11, 18, 0, 0, DateTimeKind.Utc), Genres = new List<int> { 3, 5 } };
            string json = JsonUtil.Serialize(broadcast);
            // Quotes inside the title are escaped in the JSON.
            Assert.Contains("\"Title\":\"News \\\"live\\\"\"", json);
            Broadcast back = JsonUtil.Deserialize<Broadcast>(json);
            Assert.Equal(broadcast.Title, back.Title);
            // The time read back is converted to UTC before comparing.
            Assert.Equal(broadcast.Time, back.Time.ToUniversalTime());
            Assert.Equal(broadcast.Genres, back.Genres);
        }

        [Fact]
        public void AnimationsReachTheirTargetsThroughTheEasingAndCompleteWithTheirTag()
        {
            new Application { MainPage = new ContentPage() };
            var view = new BoxView();
            AbsoluteLayout.SetLayoutBounds(view, new Rectangle(0, 0, 10, 10));
            var completedTags = new List<object>();
            var manualValues = new List<double>();

            AnimationHelper.Scale(view, TimeSpan.FromMilliseconds(100), Easing.Linear, 2, (v, tag) => completedTags.Add(tag), "scale");
            AnimationHelper.Opacity(view, TimeSpan.FromMilliseconds(100), Easing.Linear, 0.5, (v, tag) => completedTags.Add(tag), "opacity");
            AnimationHelper.AbsolutePosition(view, TimeSpan.FromMilliseconds(100), Easing.Linear, new Point(30, 40), (v, tag) => completedTags.Add(tag), "position");
            // Four animations run together; each completion callback receives its own tag.
            AnimationHelper.Manual(TimeSpan.FromMilliseconds(200), Easing.CubicIn, 0, 100, (value, tag) => manualValues.Add(value), (v, tag) => completedTags.Add(tag), null, "manual");
            MainLoop.Current.RunUntilIdle();

            Assert.Equal(2, view.Scale);
            Assert.Equal(0.5, view.Opacity);
            Assert.Equal(new Rectangle(30, 40, 10, 10), AbsoluteLayout.GetLayoutBounds(view));
            // Tags are sorted, so the completion order is not asserted.
            Assert.Equal(new[] { "manual", "opacity", "position", "scale" }, completedTags.Cast<string>().OrderBy(t => t));
            Assert.Equal(100, manualValues.Last());
            Assert.True(manualValues.Count > 2);
            // Successive manual values never decrease.
            Assert.All(manualValues.Zip(manualValues.Skip(1)), pair => Assert.True(pair.First <= pair.Second));
            double middle = manualValues[manualValues.Count / 2];
            Assert.True(middle < 50, "CubicIn keeps the first half of the way below the middle value");
        }

        [Fact]
        public void RandomColorsOverATreeOfLayoutsSkipTheExcludedViews()
        {
            var excluded = new Label();
            var inner = new BoxView();
            var grid = new Grid { Children = { inner } };
            var root = new StackLayout { Children = { excluded, grid } };

            // The root, the grid and the inner view get colors; the excluded label keeps
            // Color.Default.
            ColorUtils.SetRandomBackgroundColorsOnVisualTree(root, new List<View> { excluded });

            Assert.Equal(Color.Default, excluded.BackgroundColor);
            Assert.All(new View[] { root, grid, inner }, view => Assert.NotEqual(Color.Default, view.BackgroundColor));
        }

        [Fact]
        public void TimerRepeatsWhileItsHandlerReturnsTrue()
        {
            var timer = new Timer();
            var tags = new List<object>();
            // The handler stops the timer by returning false on its third call, so 300 ms gives
            // exactly three ticks even though 10 ms periods would allow more.
            timer.TimerElapsed += (sender, tag) => { tags.Add(tag); return tags.Count < 3; };
            timer.Start(TimeSpan.FromMilliseconds(10), "tick");
            MainLoop.Current.RunFor(TimeSpan.FromMilliseconds(300));
            Assert.Equal(new object[] { "tick", "tick", "tick" }, tags);
        }
    }
}
