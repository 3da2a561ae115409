/*
 * Saves and restores layout state as XML. Write emits a "state" element with one child element per
 * named box that implements BoxLayoutPersitible, named by its dictionary key, then a "variables"
 * element filled by MathVariable. Read matches each element under /root/state to a named box by
 * element name, then passes the whole document to MathVariable.
 */
using System.Collections.Generic;
using System.Xml;

namespace RPNCalculator
{
    public class BoxLayoutPersist
    {
        private Dictionary<string, Box> _namedBoxes;

        public BoxLayoutPersist(Dictionary<string, Box> namedBoxes)
        {
            _namedBoxes = namedBoxes;
        }

        public void Write(XmlWriter xml)
        {
            xml.WriteStartElement("state");
            foreach (KeyValuePair<string,Box> b in _namedBoxes)
            {
                if (b.Value is BoxLayoutPersitible)
                    ((BoxLayoutPersitible)b.Value).Write(b.Key, xml);
            }
            xml.WriteEndElement();
            xml.WriteStartElement("variables");
            MathVariable.Write(xml);
            xml.WriteEndElement();
        }

        public void Read(XmlDocument xml)
        {
            XmlNodeList states = xml.SelectNodes("/root/state/*");
            foreach (XmlNode state in states)
            {
                // Elements naming no known box, or a box that cannot persist, are skipped without
                // error.
                if (_namedBoxes.ContainsKey(state.Name))
                    if (_namedBoxes[state.Name] is BoxLayoutPersitible)
                        ((BoxLayoutPersitible)_namedBoxes[state.Name]).Read(state);
            }
            MathVariable.Read(xml);
        }
    }
}
