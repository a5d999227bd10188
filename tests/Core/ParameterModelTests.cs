/*
 * Checks that parameter collections survive a save to XStorage and a load back, including
 * metadata, status and activation. A user state can filter which parameters get saved. Parameter
 * tracks dirty state and notifications with freezable events, and computes a difference holding
 * only what changed. BindableObject holds back notifications while frozen.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Xunit;
using Zenlelio.Micro;

namespace Tests.Core
{
    /// <summary>
    /// Device and experiment settings travel as parameter collections, stored through XStorage.
    /// </summary>
    public class ParameterModelTests
    {
        [Fact]
        public void AParameterCollectionComesBackFromItsXmlWithValuesMetadataStatusAndFlags()
        {
            var source = new ParameterCollection("Camera");
            // Status and activation are set to non-default values, so the round trip has to carry
            // them, not just the value.
            var exposure = new Parameter("ExposureTime", 12.5) { Status = ParameterStatus.Valid, IsActivated = true };
            exposure.SetMetadataValue("Unit", "ms");
            source.Add(exposure);
            source.Add(new Parameter("Binning", 2));

            var st = new XStorage("Camera");
            source.SaveToXml(st);
            var loaded = new ParameterCollection();
            // The storage goes through its XML text and Parse, so the test covers the serialised
            // form as well as the in-memory storage.
            loaded.LoadFromXml(XStorage.Parse(st.Xml));

            Assert.Equal("Camera", loaded.Name);
            Assert.True(loaded["ExposureTime"].IsEqualTo(exposure));
            Assert.True(loaded["ExposureTime"].IsActivated);
            // Binning was created from the int 2 and comes back as the string value "2".
            Assert.Equal("2", loaded["Binning"].Value);
        }

        [Fact]
        public void ASaveWhoseUserStateAsksForActiveOnlyLeavesOutTheParametersThatAreNotActivated()
        {
            var source = new ParameterCollection("Stage");
            source.Add(new Parameter("X", 1.0) { IsActivated = true });
            source.Add(new Parameter("Y", 2.0));
            var state = new UserState();
            // The "activeOnly" state on the storage asks the save to skip parameters not
            // activated, so only X is expected back.
            state.AddState("activeOnly");

            var st = new XStorage("Stage", state);
            source.SaveToXml(st);
            var loaded = new ParameterCollection();
            loaded.LoadFromXml(st);

            Assert.Equal(new[] { "X" }, loaded.GetParameterNames());
        }

        [Fact]
        public void ChangingAValueMarksTheParameterDirtyAndNotifiesUnlessItsEventsAreFrozen()
        {
            var parameter = new Parameter("Gain", 1);
            var changed = new List<string>();
            parameter.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            parameter.Value = "4";
            // Events are frozen only after the value change, so "Value" is reported but the later
            // metadata change is not.
            parameter.FreezeEvents(true);
            parameter.SetMetadataValue("Maximum", 10);

            Assert.Equal(new[] { "Value" }, changed);
            Assert.True(parameter.IsDirty);
            // Maximum reflects the metadata set while frozen, read as the double 10.0.
            Assert.Equal(10.0, parameter.Maximum);
        }

        [Fact]
        public void TheDifferenceOfTwoParametersCarriesTheNewValueAndOnlyTheChangedMetadata()
        {
            var before = new Parameter("Position", 1.0);
            before.SetMetadataValue("Unit", "mm");
            before.SetMetadataValue("Minimum", 0.0);
            // The clone starts equal to before, so only the new value and Minimum differ.
            var after = before.Clone();
            after.Value = "2";
            after.SetMetadataValue("Minimum", -5.0);

            Parameter difference = Parameter.TryGetDifference(before, after);

            // Two equal parameters have no difference, so TryGetDifference gives null.
            Assert.Null(Parameter.TryGetDifference(before, before.Clone()));
            Assert.Equal("2", difference.Value);
            Assert.Equal(-5.0, difference.Minimum);
            // Unit is the same on both sides, so the difference leaves it out.
            Assert.False(difference.HasMetadataValue("Unit"));
        }

        private sealed class Observed : BindableObject
        {
            private int count;

            public int Count
            {
                get { return count; }
                // SetProperty stores the value and raises PropertyChanged for Count, unless events
                // are frozen.
                set { SetProperty(ref count, value); }
            }
        }

        [Fact]
        public void ABindableObjectHoldsBackItsNotificationsWhileFrozenAndSendsEachNameOnceAfterwards()
        {
            var observed = new Observed();
            var changed = new List<string>();
            observed.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            observed.FreezeEvents(true);
            observed.Count = 1;
            observed.Count = 2;
            Assert.Empty(changed);
            observed.FreezeEvents(false);

            // Two changes while frozen give a single "Count" notification when events are
            // unfrozen.
            Assert.Equal(new[] { "Count" }, changed);
        }
    }
}
