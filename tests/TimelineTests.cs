/*
 * Tests the timeline's zoom scale, held in static state, and the conversions between durations and
 * pixel widths that depend on the current unit. It also tests the text formatting of times.
 */
using System;
using Calvirel.BrabeLor.Utils;
using Xunit;

namespace ZenneVio.RenmeVex.Utils.Tests
{
    /// <summary>
    /// Scale.CurrentUnit is static, so the zoom and the conversions that read it share one class.
    /// </summary>
    public class TimelineTests
    {
        [Fact]
        public void ZoomingInStepsTheUnitAndTheTickWidthUntilTheMinimum()
        {
            // Each test sets CurrentUnit first so it does not depend on what another test left.
            Scale.CurrentUnit = Scale.OneUnit * 2;
            Assert.Equal(14, Scale.GetScaleWidth());
            Assert.Equal(140, Scale.GetAdditionalWidth());

            // Zooming in from twice the base unit steps down to OneUnit and widens a tick from 14
            // to 18.
            Assert.True(Scale.CanChangeUnit(true));
            Assert.Equal(Scale.OneUnit, Scale.CurrentUnit);
            Assert.Equal(18, Scale.GetScaleWidth());
            Assert.Equal(180, Scale.GetAdditionalWidth(Scale.GetScaleWidth()));

            // At OneUnit the step fails and the unit stays, yet the tick width doubles to 36 and
            // zooming in is turned off.
            Assert.False(Scale.CanChangeUnit(true));
            Assert.Equal(36, Scale.GetScaleWidth());
            Assert.False(Scale.CanZoomIn);
            Assert.True(Scale.CanZoomOut);
        }

        [Fact]
        public void ZoomingOutStopsAtTheMaximumAndEachLimitHasItsWidth()
        {
            Scale.CurrentUnit = Scale.OneUnit * 32;
            // From 32 units one step out succeeds with a tick of 16. The next step fails, leaving
            // width 18 and zooming out off.
            Assert.True(Scale.CanChangeUnit(false));
            Assert.Equal(16, Scale.GetScaleWidth());
            Assert.False(Scale.CanChangeUnit(false));
            Assert.Equal(18, Scale.GetScaleWidth());
            Assert.False(Scale.CanZoomOut);
            Assert.True(Scale.CanZoomIn);
            // Passing a unit gives the width for that unit instead of CurrentUnit's.
            Assert.Equal(14, Scale.GetScaleWidth(Scale.OneUnit * 4));
        }

        [Fact]
        public void DurationsAndPixelsConvertBothWaysAtTheCurrentZoom()
        {
            Scale.CurrentUnit = Scale.OneUnit * 2;
            // At twice the unit a second spans 7 pixels, so 10 seconds converts to 70 and back; at
            // OneUnit a second spans 18.
            Assert.Equal(70, SelfDefineConvert.ConvertTimeSpanToDouble(TimeSpan.FromSeconds(10)), 6);
            Assert.Equal(10, SelfDefineConvert.ConvertDoubleToTimeSpan(70).TotalSeconds, 6);

            Scale.CurrentUnit = Scale.OneUnit;
            Assert.Equal(180, SelfDefineConvert.ConvertTimeSpanToDouble(TimeSpan.FromSeconds(10)), 6);

            Assert.Equal(new DateTime(1900, 1, 1), SelfDefineConvert.ConvertDoubleToDateTime(2 * 10000000000d));
            // 65 seconds prints as 00:01:05, with a CR LF between the duration and name lines.
            Assert.Equal("Duration: 00:01:05 \r\nName: clip", SelfDefineConvert.ConstructItemDescription("clip", TimeSpan.FromSeconds(65)));
        }

        [Fact]
        public void FormatStringTruncatesFractionDigits()
        {
            // Digits past the count are cut, not rounded, so 1289 becomes 12. A count of 0 drops
            // the point too, while a negative count, or a string with no point, comes back
            // unchanged.
            Assert.Equal("00:00:10.12", SelfDefineConvert.FormatString("00:00:10.1289", 2));
            Assert.Equal("00:00:10", SelfDefineConvert.FormatString("00:00:10.1289", 0));
            Assert.Equal("00:00:10.1289", SelfDefineConvert.FormatString("00:00:10.1289", -1));
            Assert.Equal("00:00:10", SelfDefineConvert.FormatString("00:00:10", 2));
            // A string whose point is its first character comes back whole even with no digits
            // asked for.
            Assert.Equal(".5", SelfDefineConvert.FormatString(".5", 0));
        }
    }
}
