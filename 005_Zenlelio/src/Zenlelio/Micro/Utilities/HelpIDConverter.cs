using System;

namespace Zenlelio.Micro.Utilities
{
    public static class HelpIDConverter
    {
        /// <summary>
        /// Returns the numeric value of the T member named by name, as a string, or an empty string
        /// if name is null, empty or matches no member.
        /// </summary>
        public static string GetHelpID<T>(string name) where T : struct
        {
            if (!String.IsNullOrEmpty(name))
            {
                // Check if the enum value itself is already enough to get the assigned value
                T result;
                if (Enum.TryParse(name, out result))
                {
                    return (Convert.ToInt32(result)).ToString();
                }
                else
                {
                    // Cuts at the first '.' or '(' and retries with the text before it, so
                    // "Foo.Bar" and "Foo(int)" both resolve as "Foo".
                    int index = name.IndexOfAny(new Char[] { '.', '(' });
                    if (index > -1)
                    {
                        // The name seems to be an interface method name including the signature. 
                        // Now we try to cut the last part and remove the namespace and repeat our enum value test.
                        string enumName;
                        enumName = name.Substring(0, index);
                        if (Enum.TryParse(enumName, out result))
                        {
                            return (Convert.ToInt32(result)).ToString();
                        }
                    }
                }
            }
            return String.Empty;
        }
    }
}
