// Stand-in for the custom action data of WiX DTF (Microsoft.Deployment.WindowsInstaller):
// "key=value" pairs joined by ';', where ";;" stands for a ';' inside a value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Microsoft.Deployment.WindowsInstaller
{
    public class CustomActionData : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> _Data = new Dictionary<string, string>();

        public CustomActionData(string keyValueList)
        {
            keyValueList = keyValueList ?? string.Empty;
            var pair = new StringBuilder();
            for (var i = 0; i <= keyValueList.Length; i++)
            {
                if (i < keyValueList.Length && keyValueList[i] == ';' && i + 1 < keyValueList.Length && keyValueList[i + 1] == ';')
                {
                    pair.Append(';');
                    i++;
                }
                else if (i == keyValueList.Length || keyValueList[i] == ';')
                {
                    Add(pair.ToString());
                    pair.Clear();
                }
                else
                    pair.Append(keyValueList[i]);
            }
        }

        private void Add(string pair)
        {
            if (pair.Length == 0) return;
            var separator = pair.IndexOf('=');
            if (separator < 0) throw new ArgumentOutOfRangeException(nameof(pair), pair, "The custom action data is not a list of key=value pairs.");
            _Data[pair.Substring(0, separator)] = pair.Substring(separator + 1);
        }

        /// <summary>
        /// A missing key reads as null.
        /// </summary>
        public string this[string key] => _Data.TryGetValue(key, out var value) ? value : null;

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _Data.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
