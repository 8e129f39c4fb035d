using System.Xml;

namespace TormeRa
{
    // One element of a server message document
    class GmmServerMessageElement
    {
        protected XmlElement element;

        public GmmServerMessageElement(XmlElement argElement)
        {
            element = argElement;
        }
    }
}
