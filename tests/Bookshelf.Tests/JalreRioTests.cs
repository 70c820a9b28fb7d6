using System.Collections.Generic;
using JalreRio.Core;
using Xunit;

namespace Bookshelf.Tests
{
    public class JalreRioTests
    {
        private static string Runs(HighlightedText text)
        {
            var runs = new List<string>();
            HighlightedText.HighlightedTextIterator iterator = text.GetIterator();
            while (iterator.MoveNext())
            {
                runs.Add(iterator.IsHighlighted ? "[" + iterator.CurrentString + "]" : iterator.CurrentString);
            }
            return string.Join("|", runs);
        }

        [Fact]
        public void HighlightedTextSplitsIntoRunsAtEveryCaseInsensitiveHitAndJoinsTouchingHits()
        {
            var text = new HighlightedText("The cat sat on the Cat-abcd mat");
            text.Highlight(new[] { "cat", "", "ab", "bc", null });

            Assert.Equal("The |[cat]| sat on the |[Cat]|-|[abc]|d mat", Runs(text));
        }

        [Fact]
        public void HighlightedTextReplacesOrClearsEarlierHighlights()
        {
            var text = new HighlightedText("red green blue");
            text.Highlight(new[] { "red" });
            text.Highlight(new[] { "blue" });
            Assert.Equal("red green |[blue]", Runs(text));

            text.ClearHighlights();
            Assert.Equal("red green blue", Runs(text));
        }

        [Theory]
        [InlineData(0.0, 1.0, 0.5, 255, 0, 0)]
        [InlineData(1.0 / 3, 1.0, 0.5, 0, 255, 0)]
        [InlineData(2.0 / 3, 1.0, 0.5, 0, 0, 255)]
        [InlineData(0.5, 0.5, 0.4, 51, 153, 153)]
        [InlineData(0.9, 0.0, 0.5, 128, 128, 128)]
        [InlineData(0.2, 0.6, 1.0, 255, 255, 255)]
        public void ColorUtilConvertsHslToRoundedRgb(double h, double s, double l, double r, double g, double b)
        {
            double red, green, blue;
            ColorUtil.ConvertHSLtoRGB(new HSLValue(h), new HSLValue(s), new NormalizedColorValue(l), out red, out green, out blue);

            Assert.Equal(new[] { r, g, b }, new[] { red, green, blue });
        }

        [Fact]
        public void ColorUtilRoundsNormalizedChannelsToBytes()
        {
            Assert.Equal(128, ColorUtil.ConvertNormalizedColorToByte(new NormalizedColorValue(0.5)));
            Assert.Equal(255, ColorUtil.ConvertNormalizedColorToByte(new NormalizedColorValue(1.2)));
        }

        [Fact]
        public void RelayCommandRunsOnlyWhileItsPredicateAllowsAndUntilDisposed()
        {
            var done = new List<object>();
            var guarded = new RelayCommand(p => done.Add(p), p => (int)p > 0);
            guarded.Execute(0);
            guarded.Execute(2);
            Assert.False(guarded.CanExecute(0));
            Assert.Equal(new object[] { 2 }, done);

            var typed = new RelayCommand<string>(p => done.Add(p));
            Assert.True(typed.CanExecute(null));
            typed.Execute("x");
            typed.Dispose();
            typed.Execute("y");
            Assert.False(typed.CanExecute(null));
            Assert.Equal(new object[] { 2, "x" }, done);
        }
    }
}
