/*
 * Checks that FocusPointStrategyConverter's label and parse form a round trip for each labelled
 * strategy, and that a strategy without a label falls back to the default the caller gives.
 */
using System;
using Xunit;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Wizards;

namespace Tests.Acquisition017
{
    public class FocusPointStrategyConverterTests
    {
        // The wizard's focus point strategy labels read back as the strategy they were written for.
        [Theory]
        [InlineData(FocusPointStrategyTypes.OnionSkinFocusPointStrategy)]
        [InlineData(FocusPointStrategyTypes.EveryNthRowAndColumnFocusPointStrategy)]
        [InlineData(FocusPointStrategyTypes.EveryTileFocusPointStrategy)]
        [InlineData(FocusPointStrategyTypes.FixedNumberOfPointsFocusPointStrategy)]
        [InlineData(FocusPointStrategyTypes.FocusPointDensityStrategy)]
        [InlineData(FocusPointStrategyTypes.GridFocusPointStrategy)]
        [InlineData(FocusPointStrategyTypes.CenterOfGravityFocusPointStrategy)]
        public void LabelReadsBackAsItsStrategy(FocusPointStrategyTypes strategy)
        {
            string label = FocusPointStrategyConverter.ToString(strategy);

            Assert.NotEqual("unknown", label);
            // FocusOnThreshold is not among the inline cases, so a Parse that fell back to its
            // default would fail here instead of passing by accident.
            Assert.Equal(strategy, FocusPointStrategyConverter.Parse(label, FocusPointStrategyTypes.FocusOnThreshold));
        }

        // A strategy without a label gives "unknown", which parses to the caller's default.
        [Fact]
        public void StrategyWithoutLabelFallsBackToTheDefault()
        {
            string label = FocusPointStrategyConverter.ToString(FocusPointStrategyTypes.CenterArea);

            Assert.Equal("unknown", label);
            // The default differs from CenterArea, which shows that "unknown" yields the caller's
            // default and not the strategy the label came from.
            Assert.Equal(FocusPointStrategyTypes.EveryTileFocusPointStrategy,
                FocusPointStrategyConverter.Parse(label, FocusPointStrategyTypes.EveryTileFocusPointStrategy));
        }
    }
}
