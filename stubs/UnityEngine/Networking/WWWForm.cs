// Stand-in for UnityEngine.WWWForm (Unity networking): form fields sent as an url-encoded body.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }

        /// <summary>The fields as "name=value&amp;..." with names and values percent-encoded, in UTF-8.</summary>
        public byte[] data
        {
            get
            {
                var body = new StringBuilder();
                foreach (var entry in _fields)
                {
                    if (body.Length > 0)
                    {
                        body.Append('&');
                    }
                    body.Append(Uri.EscapeDataString(entry.Key)).Append('=').Append(Uri.EscapeDataString(entry.Value));
                }
                return Encoding.UTF8.GetBytes(body.ToString());
            }
        }
    }
}
