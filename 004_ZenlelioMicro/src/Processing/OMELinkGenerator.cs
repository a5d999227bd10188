/*
 * Hands out sequential identifiers of the form "Name:n" for image, pixels and instrument elements,
 * with a separate counter for each LinkType. It also remembers which identifier was issued for
 * each of the application's own instrument references. GetNewLinkString draws from the counters.
 * AddLinkConversion stores a reference-to-identifier pair in a map per instrument kind, created on
 * first use, and GetOMELinkName looks that pair up again. Reset, which the constructor also runs,
 * restarts every counter at 1 and discards all maps, so call it between two documents that must be
 * numbered independently.
 */
using System.Collections.Generic;
using System;
using System.Text;

namespace Zenlelio.Micro.Processing
{
    internal class OMELinkGenerator
    {
        /// <summary>
        /// The next number to issue for each link type. Reset gives every enum member an entry of
        /// 1, so the first identifier of a type ends in ":1".
        /// </summary>
        private Dictionary<LinkType, int> counters;

        /// <summary>
        /// Maps from an application reference to its issued identifier, one map per instrument
        /// kind. Each stays null until its first conversion is added and goes back to null on
        /// Reset.
        /// </summary>
        private Dictionary<string, string> linkConversionObjectives;
        private Dictionary<string, string> linkConversionLightSources;
        private Dictionary<string, string> linkConversionDetectors;
        private Dictionary<string, string> linkConversionDichroics;
        private Dictionary<string, string> linkConversionFilters;
        private Dictionary<string, string> linkConversionFilterSets;

        #region public

        /// <summary>
        /// Every member has its own counter and a text prefix in GetLinkName. Of the Instrument*
        /// members, all but Instrument itself also have a conversion map.
        /// </summary>
        public enum LinkType
        {
             Image,
             Pixels,
             InstrumentObjective,
             Instrument,
             InstrumentLightSource,
             InstrumentDetector,
             InstrumentDichroic,
             InstrumentFilter,
             InstrumentFilterSet
        }


        public OMELinkGenerator()
        {
            this.counters = new Dictionary<LinkType, int>();
            // Without this call the counters would be empty, and GetNewLinkString would start
            // numbering at 0, the default TryGetValue yields.
            this.Reset();
        }


        /// <summary>
        /// Resets the link counters and link conversion dictionaries
        /// </summary>
        public void Reset()
        {
            // Enumerating the enum gives a newly added member its counter automatically, but
            // GetLinkName still needs a case for it.
            foreach (LinkType i in Enum.GetValues(typeof(LinkType)))
            {
                this.counters[i] = 1;
            }

            // Dropping the maps instead of clearing them lets the same application references be
            // added again after a reset without duplicate-key exceptions.
            linkConversionObjectives = null;
            linkConversionLightSources = null;
            linkConversionDetectors = null;
            linkConversionDichroics = null;
            linkConversionFilters = null;
            linkConversionFilterSets = null;

        }

        /// <summary>
        /// Returns a new link for the given LinkType
        /// </summary>
        public string GetNewLinkString(LinkType lt)
        {
            // get the current value of the counter for the given link type
            int link;
            // Trace: the first call for Pixels reads 1, stores 2 and returns "Pixels:1", and the
            // next call returns "Pixels:2". Counters are per type, so "Image:1" and "Pixels:1" can
            // both exist.
            this.counters.TryGetValue(lt, out link);

            // inrement the counter for the next time
            this.counters[lt] = link + 1;

            // return new StringBildeŕ
            StringBuilder s = new StringBuilder();

            s.AppendFormat("{0}:{1}", GetLinkName(lt), link);

            return s.ToString();
        }

        /// <summary>
        /// Records which identifier stands for an application reference of one instrument kind.
        /// Adding the same zenLink twice for one kind makes Dictionary.Add throw, and a null
        /// zenLink throws as well.
        /// </summary>
        public void AddLinkConversion(LinkType linkType, string zenLink, string omeLink)
        {
            switch (linkType)
            {
                case LinkType.InstrumentObjective:

                    AddKnownLinkConversion(ref this.linkConversionObjectives, zenLink, omeLink);
                    return;

                case LinkType.InstrumentLightSource:

                    AddKnownLinkConversion(ref this.linkConversionLightSources, zenLink, omeLink);
                    return;

                case LinkType.InstrumentDetector:

                    AddKnownLinkConversion(ref this.linkConversionDetectors, zenLink, omeLink);
                    return;

                case LinkType.InstrumentDichroic:

                    AddKnownLinkConversion(ref this.linkConversionDichroics, zenLink, omeLink);
                    return;

                case LinkType.InstrumentFilter:

                    AddKnownLinkConversion(ref this.linkConversionFilters, zenLink, omeLink);
                    return;

                case LinkType.InstrumentFilterSet:

                    AddKnownLinkConversion(ref this.linkConversionFilterSets, zenLink, omeLink);
                    return;
                // Image, Pixels and Instrument have no conversion map, so asking to convert them
                // is rejected.
                default:
                    throw new ArgumentException("Illegal linkType");

            }
        }

        /// <summary>
        /// Looks the reference up in the map for the same kind used when adding it. Returns null if
        /// the reference was never recorded or nothing was added since the last Reset, so callers
        /// must handle null.
        /// </summary>
        public string GetOMELinkName(LinkType linkType, string zenLink)
        {
            IDictionary<string, string> dictionary;

            switch (linkType)
            {
                case LinkType.InstrumentObjective:

                    dictionary = this.linkConversionObjectives;
                    break;

                case LinkType.InstrumentLightSource:

                    dictionary = this.linkConversionLightSources;
                    break;

                case LinkType.InstrumentDetector:

                    dictionary = this.linkConversionDetectors;
                    break;

                case LinkType.InstrumentDichroic:

                    dictionary = this.linkConversionDichroics;
                    break;

                case LinkType.InstrumentFilter:

                    dictionary = this.linkConversionFilters;
                    break;

                case LinkType.InstrumentFilterSet:

                    dictionary = this.linkConversionFilterSets;
                    break;
                default:
                    throw new ArgumentException("Illegal linkType");
            }

            string omeLink;

            // The null check covers the state after Reset. A null zenLink only throws once that
            // kind's map exists.
            if (dictionary != null && dictionary.TryGetValue(zenLink, out omeLink))
            {
                return omeLink;
            }

            return null;
        }

        /// <summary>
        /// The ref parameter is needed so that a newly created dictionary is stored in the field
        /// the caller passed, not only in a local copy of the reference.
        /// </summary>
        private static void AddKnownLinkConversion(ref Dictionary<string, string> dictionary, string zenLink, string omeLink)
        {
            if (dictionary == null)
            {
                dictionary = new Dictionary<string, string>();
            }

            dictionary.Add(zenLink, omeLink);
        }

        
        /// <summary>
        /// Return the name of the linktyp as a string
        /// </summary>
        private static string GetLinkName(LinkType lt)
        {
            // Supplies the text before the colon. The instrument parts drop their "Instrument"
            // prefix, so InstrumentObjective gives "Objective".
            switch (lt)
            {
                case LinkType.Image:
                    return "Image";

                case LinkType.Pixels:
                    return "Pixels";

                case LinkType.InstrumentObjective:
                    return "Objective";

                case LinkType.Instrument:
                    return "Instrument";

                case LinkType.InstrumentLightSource:
                    return "LightSource";

                case LinkType.InstrumentDetector:
                    return "Detector";

                case LinkType.InstrumentDichroic:
                    return "Dichroic";

                case LinkType.InstrumentFilter:
                    return "Filter";

                case LinkType.InstrumentFilterSet:
                    return "FilterSet";

            }
            return null;
        }


        #endregion // public
    }
}
