using System.Diagnostics;

namespace Zenlelio.Micro
{
    /// <summary>
    /// A named string value, e.g. one metadata entry of a <see cref="Parameter"/>.
    /// </summary>
    [DebuggerDisplay("{Name}={Value}")]
    public class NameValuePair
    {
        public NameValuePair(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; set; }
    }
}
