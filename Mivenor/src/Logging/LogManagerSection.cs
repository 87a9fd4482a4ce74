using System;
using System.Configuration;
using System.Xml;
using System.Xml.Linq;

namespace Mivenor.Logging
{
    /// <summary>
    /// The "LogManager" configuration section:
    /// &lt;LogManager application="name"&gt;&lt;logAdapters&gt;&lt;add type="adapter type"&gt;adapter settings&lt;/add&gt;&lt;/logAdapters&gt;&lt;/LogManager&gt;
    /// </summary>
    public class LogManagerSection : ConfigurationSection
    {
        [ConfigurationProperty("application")]
        public string Application
        {
            get { return (string) this["application"]; }
        }

        [ConfigurationProperty("logAdapters")]
        public LogAdapterElementCollection LogAdapters
        {
            get { return (LogAdapterElementCollection) this["logAdapters"]; }
        }
    }

    public class LogAdapterElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new LogAdapterElement();
        }

        /// <summary>
        /// Each element's own settings XML, compared by reference, is its key, so one adapter type can be
        /// registered with several configurations.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((LogAdapterElement) element).ConfigurationXml;
        }
    }

    /// <summary>
    /// An adapter's type, with its own child elements kept as XML for the adapter to read.
    /// </summary>
    public class LogAdapterElement : ConfigurationElement
    {
        readonly XElement _configurationXml = new XElement("configuration");

        [ConfigurationProperty("type", IsRequired = true)]
        [System.ComponentModel.TypeConverter(typeof(TypeNameConverter))]
        public Type AdapterType
        {
            get { return (Type) this["type"]; }
        }

        public XElement ConfigurationXml
        {
            get { return _configurationXml; }
        }

        protected override bool OnDeserializeUnrecognizedElement(string elementName, XmlReader reader)
        {
            _configurationXml.Add(XNode.ReadFrom(reader));
            return true;
        }
    }
}
