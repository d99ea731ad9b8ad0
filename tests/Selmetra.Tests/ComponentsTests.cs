using System;
using System.Drawing;
using System.Linq;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.SmartView.Components;
using Xunit;

namespace Selmetra.Tests
{
    public class ComponentsTests
    {
        [Fact]
        public void HistoryKeepsRecentValuesFirstOnceAndWithinItsLimit()
        {
            History<string> history = new History<string>();
            history.AddItem("a");
            history.AddItem("b");
            history.AddItem("  ");
            history.AddItem((string)null);
            history.AddItem("a");
            Assert.Equal(new[] { "a", "b" }, history.ToArray());

            for (int i = 0; i < History<string>.MaxItems + 3; i++)
                history.AddItem("x" + i);
            Assert.Equal(History<string>.MaxItems, history.Count());
            Assert.Equal("x" + (History<string>.MaxItems + 2), history.First());

            // The untyped form the old history file is read through takes only values of the history's type.
            ((IHistory)history).AddItem(42);
            ((IHistory)history).AddItem("old");
            Assert.Equal("old", history.First());
            Assert.DoesNotContain(history.Cast<object>(), o => o is int);
        }

        [Fact]
        public void ImageHistoryKeepsCopiesAndKnowsEqualPictures()
        {
            History<Image> history = new History<Image>();
            using (Bitmap red = new Bitmap(4, 4))
            using (Bitmap sameRed = new Bitmap(4, 4))
            using (Bitmap blue = new Bitmap(4, 4))
            {
                using (Graphics g = Graphics.FromImage(red)) g.Clear(Color.Red);
                using (Graphics g = Graphics.FromImage(sameRed)) g.Clear(Color.Red);
                using (Graphics g = Graphics.FromImage(blue)) g.Clear(Color.Blue);
                history.AddItem(red);
                history.AddItem(blue);
                history.AddItem(sameRed);
                Assert.Equal(2, history.Count());
                Assert.NotSame(red, history.First());
                Assert.Equal(Color.Red.ToArgb(), ((Bitmap)history.First()).GetPixel(0, 0).ToArgb());
            }
            // The copies outlive the callers' pictures.
            Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)history.Last()).GetPixel(1, 1).ToArgb());
            history.Dispose();
            Assert.Empty(history);
        }

        [Fact]
        public void EnumComboBoxMapsValuesByNumberAcrossUnitEnums()
        {
            using (EnumComboBox box = new EnumComboBox())
            {
                box.EnumeratedType = typeof(TemperatureUnit_UI);
                Assert.Equal(3, box.Items.Count);
                int changes = 0;
                box.SelectedValueChanged += delegate { changes++; };

                // A TemperatureUnit chooses the UI entry of the same number, and reads back as one.
                box.SelectedValue = TemperatureUnit.Fahrenheit;
                Assert.Equal(TemperatureUnit_UI.fahrenheit_UI, box.SelectedValue);
                Assert.Equal(TemperatureUnit.Fahrenheit, (TemperatureUnit)box.SelectedValue);
                Assert.Equal(1, changes);

                box.RemoveValue(TemperatureUnit_UI.kelvin_UI);
                Assert.Equal(2, box.Items.Count);
                box.SelectedValue = TemperatureUnit.Kelvin;
                Assert.Null(box.SelectedValue);

                // Setting the type lists the other enum's values again.
                box.EnumeratedType = typeof(TemperatureUnit_UI_SIOnly);
                box.SelectedValue = TemperatureUnit_UI_SIOnly.centigrade_UI;
                Assert.Equal(TemperatureUnit_UI_SIOnly.centigrade_UI, box.SelectedValue);
            }
        }
    }
}
