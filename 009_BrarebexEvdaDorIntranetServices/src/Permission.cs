using System;
using Brarebex;
using Brarebex.EvdaDor.IntranetServices;
using Brarebex.EvdaDor.WebPortal;

namespace Brarebex.EvdaDor.IntranetServices
{
    [Serializable]
    public class Permission
    {
        /// <summary>
        ///     Parses an input string into a <see cref="Permission" /> instance.
        /// </summary>
        /// <param name="input">The input string must be in the form "&lt;action&gt; &lt;resource&gt;"</param>
        /// <returns>A instance of <see cref="Permission" /></returns>
        public static Permission Parse(string input)
        {
            if (input.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(input));
            }

            // Space and colon both separate, and empty pieces are dropped, so "A B", "A:B" and "A
            // : B" all give two parts. Any other number of parts is rejected.
            var split = input.Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length != 2)
            {
                throw new ArgumentException("Input string is not in a proper format.");
            }

            // The action comes first and the resource second, the same order ToString writes.
            return new Permission
                   {
                       Action = Enum<ResourceAction>.Parse(split[0]),
                       Resource = Enum<Resource>.Parse(split[1])
                   };
        }

        public ResourceAction Action { get; set; }

        public Resource Resource { get; set; }

        /// <summary>
        ///     Gets a string representation of the <see cref="Permission" /> instance. It is in the form "&lt;action&gt;
        ///     &lt;resource&gt;"
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1}", Action, Resource);
        }
    }
}
