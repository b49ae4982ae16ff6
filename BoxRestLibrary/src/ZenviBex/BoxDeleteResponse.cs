/*
 * Reads an XML reply and reports success only when the root's first status element has a last
 * child node whose value is s_delete_node; malformed XML throws from LoadXml.
 */
using System.Xml;

namespace ZenviBex
{
    public class BoxDeleteResponse
    {
        public bool ParseResponse(string resp)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(resp);
            XmlElement e = doc.DocumentElement["status"];
            if (e != null && e.LastChild.Value.Equals("s_delete_node"))
                return true;
            return false;
        } //end ParseResponse
    } //end class BoxDeleteResponse
} //end namespace ZenviBex
