/*
 * Holds an ID and a display string; the DataContract attributes make only these two properties
 * part of its serialized form.
 */
using System.Runtime.Serialization;

namespace Mivenor.Data
{
    [DataContract]
    public class LookupPair
    {
        /// <summary>
        /// Fields start empty, so a default pair returns empty strings rather than null, though
        /// setters and the constructor still accept null.
        /// </summary>
        private string _id = "";
        private string _display = "";

        [DataMember]
        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public string Display
        {
            get { return _display; }
            set { _display = value; }
        }

        public LookupPair()
        {
        }

        public LookupPair(string id, string display)
        {
            _id = id;
            _display = display;
        }
    }
}
