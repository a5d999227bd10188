/*
 * A named piece of script text offered for insertion into the script, together with a plain list
 * type for holding such snippets.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Analyzing.Controls
{
    public class CodeSnippet
    {
        public CodeSnippet(
            string name,
            string text)
        {
            Name = name;
            Text = text;
        }

        public string Name { get; internal set; }
        public string Text { get; internal set; }

    }

    public class CodeSnippetCollection : List<CodeSnippet>
    {
        public CodeSnippetCollection() : base()
        {
        }
    }
}
