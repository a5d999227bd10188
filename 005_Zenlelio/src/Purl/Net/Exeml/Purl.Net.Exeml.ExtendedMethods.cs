using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Purl.Net.Exeml
{
    /// <summary>
    /// Defines extends methods for exeml spectral library.
    /// </summary>
    public static class ExemlCollectionUtilities
    {
        /// <summary>
        /// Tokenizer states used by Tokenize.
        /// </summary>
        private const int NoToken = 0;
        private const int InDigitToken = 1;
        private const int InLetterToken = 2;
        private const char Padding = 'x';

        private static readonly Regex NonWordChars = new Regex("[^a-zA-Z0-9]+");
        private static readonly Regex LeadingDye = new Regex(" ?dye\\b", RegexOptions.IgnoreCase);
        private static readonly Regex LeadingDigitsAndBlanks = new Regex("^[ 0-9]+");
        private static readonly Regex BlankSomething = new Regex(" .");

        /// <summary>
        /// Generates short names for all emitters in the collection.  For each emitter in the collection that
        /// does not already have a name of type <code>short</code>, a name of type <code>short</code> is
        /// generated and added.  The generated names are distributed evenly throughout the space of
        /// potential names of the specified length.  The space includes <b>25+26*26+26*26*26</b>
        /// possible names <em>before</em> considering any duplications of earlier emitter named.
        /// </summary>
        /// <param name="collection">
        /// the collection of <see cref="ExemlDataSet"/> instances for which a new short name will
        /// be generated for any that do not already have a short names
        /// </param>
        /// <param name="length">
        /// a number greater than zero indicating the length of the desired short name
        /// </param>
        /// <returns>
        /// an <see cref="int"/> that holds the number of unique short names within the collection as a result
        /// of this name generation operation.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// if <paramref name="collection"/> is <code>null</code>
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// if <paramref name="length"/> is less than <code>1</code>
        /// </exception>
        public static int GenerateShortNames(IEnumerable<ExemlDataSet> collection, int length)
        {
            // Short names and what they map to.
            // Set won't permit storing a new name for the same emitter, if the new name is already there.
            if (length < 1) throw new ArgumentOutOfRangeException("length");
            var shortNames = CollectAndCleanShortNames(collection, length);
            string nameType = "short";
            // first get any emitter and determine its name, because that name may be needed as a raw name
            // even if the emitter already has a short name
            var emitters = from ds in collection.Cast<ExemlDataSet>()
                           where ds.Emitter != null && ds.Emitter.Names.All(name => name.NameType != nameType)
                           select ds.Emitter;
            // Generate and assign any not already existing short names to as-yet unnamed emitters in the collection.
            foreach (var emitter in emitters)
            {
                // Only names at least half the target length are preferred as raw names. For
                // example, length 5 gives a minimum of 2.
                var shortName = GenerateShortName(GetRawName(emitter, length / 2), length);
                int i = 0;
                // On a clash the tail is replaced by a counter. For length 4, "Abcd" tries "Abc0",
                // then "Abc1", and so on.
                while (shortNames.Contains(shortName.ToUpperInvariant()))
                {
                    var newName = i.ToString(CultureInfo.InvariantCulture);
                    // The search stops once the counter has as many digits as the name (for length
                    // 4, at 1000). If the name still clashes, the emitter gets no short name.
                    if (newName.Length == length)
                        break;
                    shortName = shortName.Substring(0, length - newName.Length) + newName;
                    i++;
                }
                if (!shortNames.Contains(shortName.ToUpperInvariant()))
                {
                    emitter.AddName(nameType, shortName);
                    shortNames.Add(shortName.ToUpperInvariant());
                }
            }
            // The count covers both the preexisting short names and the generated ones.
            return shortNames.Count;
        }

        public static void SetMaxWavelengthEmitterPropertiesFromSpectra(
            IEnumerable<ExemlDataSet> collection)
        {
            string[] propertyNames = { "emission maximum", "excitation maximum", "extinction maximum" };
            // The three slots line up by index with propertyNames.
            var spectraData = new SpectrumDataCollection[3];
            foreach (var ds in collection.Where(ds => ds.Emitter != null))
            {
                var properties = ds.Emitter.Properties;
                spectraData[0] = ds.EmissionSpectrum;
                spectraData[1] = ds.ExcitationSpectrum;
                spectraData[2] = ds.ExtinctionSpectrum;
                for (int i = 0; i < 3; i++)
                {
                    var sd = spectraData[i];
                    if (sd != null)
                    {
                        string name = propertyNames[i];
                        var existingMaxProperty =
                            (from property in properties
                             where property.Name == name
                             select property).FirstOrDefault();
                        bool isNew = existingMaxProperty == null;
                        if (isNew)
                        {
                            // A new property is added only after its value is filled in. An
                            // existing property is updated in place.
                            existingMaxProperty = new ExemlProperty(name, "1");
                        }
                        existingMaxProperty.Unit = "nm";
                        // Peak X in nm with one decimal and an invariant culture. For example,
                        // 519.63 is written as "519.6".
                        existingMaxProperty.Value = sd.Maximum.X.ToString("F1", CultureInfo.InvariantCulture);
                        if (isNew)
                        {
                            properties.Add(existingMaxProperty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds all either existing short names or partial short names and cleans them.
        /// </summary>
        /// <param name="collection">
        /// the collection of <see cref="ExemlDataSet"/> instances for which short names will
        /// be generated or cleaned (partial short names are cleaned)
        /// </param>
        /// <param name="length">
        /// a number greater than zero indicating the length of the desired short name
        /// </param>
        /// <returns>A set of themn cleaned, unduplicated and uppercased, short names for all datasets.</returns>
        private static ISet<string> CollectAndCleanShortNames(IEnumerable<ExemlDataSet> collection, int length)
        {
            ISet<string> shortNames = new HashSet<string>();
            string nameType = "short";
            foreach (var ds in collection)
            {
                if (ds.Emitter != null)
                {
                    var names = ds.Emitter.Names;
                    var alreadyHasShortName = false;
                    for (var i = 0; i < names.Count; i++)
                    {
                        var name = names[i];
                        if (name.NameType == nameType)
                        {
                            var value = name.Value.ToUpperInvariant();
                            // Per emitter, only the first short name that has the right length and
                            // is not already taken is kept; later, taken or wrong-length ones are
                            // removed.
                            if (alreadyHasShortName || shortNames.Contains(value) || value.Length != length)
                            {
                                // The index is decremented so that the element shifted into this
                                // slot is checked next.
                                names.RemoveAt(i--);
                            }
                            else
                            {
                                // Don't add duplicate short names or change preexisting names
                                shortNames.Add(value);
                                alreadyHasShortName = true;
                            }
                        }
                    }
                }
            }
            return shortNames;
        }

        private static string GenerateShortName(string rawName, int length)
        {
            string wordChunk = rawName;
            string result;
            // Names shorter than the target are padded on the right with 'x'. For example, "Cy" at
            // length 4 becomes "Cyxx".
            if (wordChunk.Length == length)
                result = wordChunk;
            else if (wordChunk.Length < length)
            {
                // Hum... strange name of length less than the short name length requirement... 
                // X-pad it right.
                var sb = new StringBuilder(wordChunk);
                while (sb.Length < length)
                    sb.Append(Padding);
                result = sb.ToString();
            }
            else
            {
                // We got a name of length greater than the desired short name length, 
                // now try tokenizing it.
                result = GenerateShortName(Tokenize(wordChunk), length);
            }
            return result;
        }

        private static string GenerateShortName(List<StringBuilder> tokens, int length)
        {
            StringBuilder chunk;

            // Strip parenthetical annotations starting with a digit. e.g. 565LS(DY505-DY550)
            var lexems = tokens.Where(s => !char.IsDigit(s[0])).ToArray();

            var lexemCount = lexems.Length;
            var lexemLen = lexems.Sum(token => token.Length);

            var digitLen = tokens.Sum(token => token.Length) - lexemLen;
            // Try to collapse the digits. 
            if (digitLen >= length - 1 || lexemCount == 1)
            {
                // The numeric tokens do not fit (>= length - 1 reserves one place for at least one letter).
                // Or just one lexem (not just single char) - collapse the digits to fit.
                chunk = lexems[0]; // Has one name with at max 9 digits, collapse it.
                // For example, with length 4, "Alexa" and "488" give "A" + "488" = "A488".
                chunk.Length = Math.Max(1, length - digitLen);
                foreach (var s in tokens.Where(s => char.IsDigit(s[0])))
                    chunk.Append(s);
                chunk.Length = length;
            }
            else
            {
                // We've got enough space to accommodate all digits, try to collapse other 
                // stuff to make everything fit.

                // First distribute space for all the digits.
                int extraSpace = length - digitLen;

                // Very long probable it's very long count of things to zero out..
                for (int i = extraSpace; i < lexemCount; i++)
                {
                    chunk = lexems[i];
                    lexemLen -= chunk.Length;
                    chunk.Length = 0;
                }

                if (lexemCount > extraSpace)
                    lexemCount = extraSpace;

                int needToTakeHere = lexemLen - extraSpace;
                // Spread taking evenly across the remaining lexems.
                int takingPerToken = extraSpace - lexemCount + 1;

                while (needToTakeHere > 0)
                {
                    for (int i = lexemCount - 1; i != -1 && needToTakeHere > 0; i--)
                    {
                        chunk = lexems[i];
                        int len = chunk.Length;

                        int canTakeFromHere = len - takingPerToken;
                        if (canTakeFromHere > 0)
                        {
                            if (canTakeFromHere > needToTakeHere)
                                canTakeFromHere = needToTakeHere;
                            chunk.Length = (len - canTakeFromHere);
                            needToTakeHere -= canTakeFromHere;
                        }
                    }
                    takingPerToken--;
                }

                var sb = new StringBuilder();
                // The result joins all tokens, digits included, because the lexems were shortened
                // in place.
                foreach (var s in tokens)
                    sb.Append(s);
                chunk = sb;
            }
            return chunk.ToString();
        }

        private static string GetRawName(Emitter emitter, int minLength)
        {
            string rawName;
            if (emitter.Names.Count == 0)
            {
                // Without any name, the emitter class is used; this assumes the class is not null.
                rawName = emitter.Class;
            }
            else
            {
                var names = emitter.Names.ToLookup(n => n.NameType);
                // get some good raw name of phrases from "trivial" or 
                // "commercial" names, try to find those that are along or bigger than 
                // the short name length we apply
                var preferredName = names["trivial"].Where(item =>
                    item.Value.Length >= minLength).FirstOrDefault();
                if (preferredName == null)
                {
                    preferredName = names["commercial"].Where(item =>
                        item.Value.Length >= minLength).FirstOrDefault();
                }
                // Oh my... no good names, just find any..
                if (preferredName == null)
                {
                    preferredName = names["trivial"].FirstOrDefault();
                }
                if (preferredName == null)
                {
                    preferredName = names["commercial"].FirstOrDefault();
                }
                if (preferredName == null)
                {
                    preferredName = emitter.Names.First();
                }
                rawName = preferredName.Value;
            }
            // Clean up everything that's suspicious
            rawName = NonWordChars.Replace(rawName, " ").Trim();
            // Strip "dye" - probably looks better
            rawName = LeadingDye.Replace(rawName, string.Empty);
            // Strip any leading digits and blanks - again looks better and might be shorter
            rawName = LeadingDigitsAndBlanks.Replace(rawName, string.Empty);
            // Lowercase the entire phrase if not a single word
            if (rawName.Contains(' '))
            {
                // The first character keeps its case; the rest is lowercased before the camel-case
                // step.
                rawName = rawName[0] + rawName.Substring(1).ToLowerInvariant();
            }
            // To camel case
            rawName = BlankSomething.Replace(rawName, m => m.Value.Substring(1).ToUpperInvariant());
            return rawName;
        }

        /// <summary>
        /// Tokenizer is initialized in the <see cref="NoToken"/> state which means 
        /// nothing came yet, as soon as some character comes we should decide whether 
        /// this is a digit or a letter or whatever else and switch to the corresponding
        /// state.
        /// Upon every new digit character we are adding it to a start of the 
        /// <see cref="InDigitToken"/> state, now adding a letter character won't break
        /// this streak, once we have a first digit all following digits are added there.
        /// Currently we don't have to handle non latin or non digit numbers here because 
        /// character.IsDigit returns false for punctuation and other signs - it's only 
        /// true for [0-9]. <see cref="InLetterToken"/>.
        /// </summary>
        /// <returns>The list of normalized tokens for names.</returns>
        private static List<StringBuilder> Tokenize(string name)
        {
            var tokens = new List<StringBuilder>();
            StringBuilder cur = null;
            int pos = 0;
            int state = NoToken;
            while (pos != name.Length)
            {
                char c = name[pos];
                switch (state)
                {
                    case NoToken:  // first char
                        cur = new StringBuilder();
                        cur.Append(c);
                        tokens.Add(cur);
                        // Any non-digit, uppercase letters included, starts a letter token. Later
                        // characters extend it only if they are lowercase a to z.
                        state = char.IsDigit(c) ? InDigitToken : InLetterToken;
                        pos++;
                        break;
                    case InLetterToken:
                        // We allow only Latin letters in lowercase (but this is not strictly necessary, 
                        // we may allow uppercase letters too).
                        if (c >= 'a' && c <= 'z')
                        {
                            // Just append to already started word token.
                            cur.Append(c);
                            pos++;
                        }
                        else
                        {
                            // Not a latin lowercase letter -  consider this word done, reinitialize the 
                            // state (but do NOT advance the string position - so that we captch 
                            // this then on the next iteration)
                            state = NoToken;
                        }
                        break;
                    case InDigitToken:
                        if (char.IsDigit(c))
                        {
                            cur.Append(c);
                            pos++;
                        }
                        else
                        {
                            state = NoToken;
                        }
                        break;
                }
            }
            return tokens;
        }
    }
}
