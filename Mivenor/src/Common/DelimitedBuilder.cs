using System.Collections.Generic;
using System.Text;

namespace Mivenor.Common
{
    /// <summary>
    /// Joins text items, placing the delimiter between them.
    /// </summary>
    public class DelimitedBuilder
    {
        readonly StringBuilder _builder = new StringBuilder();
        readonly string _delimiter;
        bool _delimitNext;

        public DelimitedBuilder(string delimiter)
        {
            _delimiter = delimiter;
        }

        public void Append(string value)
        {
            Append(value, "", "", true);
        }

        /// <summary>
        /// Appends prefix, value and suffix as one item; when delimit is false, no delimiter separates it from the
        /// next item.
        /// </summary>
        public void Append(string value, string prefix, string suffix, bool delimit)
        {
            if (_delimitNext) _builder.Append(_delimiter);
            _builder.Append(prefix).Append(value).Append(suffix);
            _delimitNext = delimit;
        }

        public void AppendFormat(string format, params object[] args)
        {
            Append(string.Format(format, args));
        }

        public void AppendFormat(string format, bool delimit, params object[] args)
        {
            Append(string.Format(format, args), "", "", delimit);
        }

        public override string ToString()
        {
            return _builder.ToString();
        }

        public static string Construct(IEnumerable<string> items, string delimiter)
        {
            return string.Join(delimiter, items);
        }
    }
}
