/*
 * Maps readable names to the concrete CFXMessage types of the SDK assembly, so that settings can
 * name a type as text and get the Type back. Each name is the class name split into words by
 * AddSpacesToSentence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CFX;

namespace MultiPlug.Ext.CFX.Components.CFXEndpoint
{
    /// <summary>
    /// The CFX message types that can be published, by their spaced names.
    /// </summary>
    public static class MessageTypes
    {
        /// <summary>
        /// Built once, when the class is initialised. Class names must differ across namespaces,
        /// since ToDictionary throws on a repeated key.
        /// </summary>
        public static readonly Dictionary<string, Type> Types = typeof(CFXMessage).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(CFXMessage)) && !t.IsAbstract)
            .ToDictionary(t => AddSpacesToSentence(t.Name, preserveAcronyms: true));

        /// <summary>
        /// "StationStateChanged" gives "Station State Changed"; with acronyms kept, "CFXHandle"
        /// gives "CFX Handle".
        /// </summary>
        public static string AddSpacesToSentence(string theText, bool preserveAcronyms)
        {
            if (string.IsNullOrWhiteSpace(theText))
            {
                return string.Empty;
            }

            StringBuilder Spaced = new StringBuilder(theText.Length * 2);
            Spaced.Append(theText[0]);
            for (int i = 1; i < theText.Length; i++)
            {
                if (char.IsUpper(theText[i]))
                {
                    bool AfterLower = theText[i - 1] != ' ' && !char.IsUpper(theText[i - 1]);
                    // Example CFXHandle: C, F and X stay joined because the letter after each is
                    // upper case. H follows an upper-case letter and comes before a lower-case
                    // one, so a space goes in before it. Without acronyms kept, CFXHandle stays
                    // unchanged.
                    bool EndsAcronym = preserveAcronyms && char.IsUpper(theText[i - 1]) && i < theText.Length - 1 && !char.IsUpper(theText[i + 1]);
                    if (AfterLower || EndsAcronym)
                    {
                        Spaced.Append(' ');
                    }
                }
                Spaced.Append(theText[i]);
            }
            return Spaced.ToString();
        }
    }
}
