using System;
using System.Globalization;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Splits a list of numbers such as "1,2 3.5,4" into its tokens: tokens are separated by white space and/or
    /// one list separator (',' or, for cultures whose decimal separator is ',', ';').
    /// </summary>
    internal class TokenizerHelper
    {
        private readonly string text;
        private readonly char separator;
        private int position;
        private string currentToken;

        public TokenizerHelper(string text, IFormatProvider formatProvider)
        {
            this.text = text ?? string.Empty;
            var numberFormat = NumberFormatInfo.GetInstance(formatProvider);
            separator = numberFormat.NumberDecimalSeparator == "," ? ';' : ',';
        }

        /// <summary>
        /// Moves to the next token; false at the end of the text.
        /// </summary>
        public bool NextToken()
        {
            currentToken = null;
            SkipWhiteSpace();
            if (position >= text.Length)
            {
                return false;
            }

            int start = position;
            while (position < text.Length && !char.IsWhiteSpace(text[position]) && text[position] != separator)
            {
                position++;
            }

            if (position == start)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Empty token at position {0} of '{1}'.", start, text));
            }

            currentToken = text.Substring(start, position - start);

            // One separator, with white space around it, ends the token.
            SkipWhiteSpace();
            if (position < text.Length && text[position] == separator)
            {
                position++;
            }

            return true;
        }

        public string GetCurrentToken()
        {
            return currentToken;
        }

        /// <summary>
        /// Moves to the next token, which must be there.
        /// </summary>
        public string NextTokenRequired()
        {
            if (!NextToken())
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Premature end of '{0}'.", text));
            }

            return currentToken;
        }

        private void SkipWhiteSpace()
        {
            while (position < text.Length && char.IsWhiteSpace(text[position]))
            {
                position++;
            }
        }
    }
}
