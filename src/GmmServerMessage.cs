/**************************************************
 * GmmServerMessage.cs
 * 
 * Contains classes for creating and parsing messages to be sent to the TormeRa server.
 **************************************************/

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace TormeRa
{
    /// <summary>
    /// A plain list of GmmServerMessageElement wrappers that findElements fills; it adds nothing to
    /// List itself.
    /// </summary>
    class GmmServerMessageElementList : List<GmmServerMessageElement>
    {
        public GmmServerMessageElementList(){            
        }
    }

    /// <summary>
    /// Builds and reads one namespaced XML message under rootElement. Writing uses a stack of open
    /// elements so nested content can be added in order, and lookups return direct children of the
    /// root wrapped as GmmServerMessageElement.
    /// </summary>
    class GmmServerMessageDoc
    {
        protected XmlDocument messageDoc;
        protected XmlElement rootElement;
        /// <summary>
        /// Holds elements opened by createElement and not yet ended. The last entry is where
        /// addElement attaches new children, and an empty stack means children go straight under
        /// rootElement.
        /// </summary>
        protected List<XmlElement> elementStack;

        /// <summary>
        /// Every element created here gets this namespace and docPrefix, so its Name is the prefix
        /// plus ":" plus the given name.
        /// </summary>
        public string docNamespaceURI = "http://www.mailvendor.example/gmm/cliff/stn";

        public string docPrefix = "stn";
        
        /// <summary>
        /// Find all elements of a given name
        /// </summary>
        /// <param name="argName"></param>
        /// <returns></returns>
        public GmmServerMessageElementList findElements(string argName)
        {
            // Without a root this returns an empty list, never null.
            GmmServerMessageElementList outList = new GmmServerMessageElementList();
            if (rootElement != null)
            {
                XmlNodeList nodeList = rootElement.ChildNodes;
                for (int i = 0; i < nodeList.Count; i++)
                {
                    XmlNode node = nodeList[i];
                    // Only direct children of the root are scanned, not deeper descendants. Name
                    // is the case-sensitive qualified name, so an element created as "order"
                    // matches "stn:order" but not "order".
                    if (node.NodeType == XmlNodeType.Element && node.Name.Equals(argName))
                    {
                        outList.Add(new GmmServerMessageElement((XmlElement)node));
                    }
                }
            }
            return outList;
        }

        /// <summary>
        /// Find the first element of a given name
        /// </summary>
        /// <param name="argName"></param>
        /// <returns></returns>
        public GmmServerMessageElement findElement(string argName)
        {
            // Unlike findElements, this returns null rather than an empty result, both when there
            // is no root and when no child matches.
            if (rootElement == null)
                return null;

            XmlElement element = getChildElement(rootElement, argName);
            if (element == null)
                return null;
            else
                return new GmmServerMessageElement(element);
            
        }

        public void createElement(string argName)
        {
            // The new element is only pushed here and joins the tree when endElement pops it. It
            // therefore lands after any siblings already appended to its parent in the meantime.
            XmlElement element = messageDoc.CreateElement(docPrefix, argName, docNamespaceURI);
            elementStack.Add(element);
        }

        public void addElement(string argName, long argValue)
        {
            addElement(argName, "" + argValue);
        }

        public void addElement(string argName, int argValue)
        {
            addElement(argName, "" + argValue);
        }

        public void addElement(string argName, DateTime argValue)
        {
            // The text follows the current culture's long date and long time patterns, so the same
            // instant can be written differently on different machines.
            addElement(argName, argValue.ToLongDateString() + " " + argValue.ToLongTimeString());
        }

        public void addElement(string argName, Boolean argValue)
        {
            // Writes lowercase "true" or "false" instead of the capitalized form from
            // Boolean.ToString.
            string valStr = "false";
            if (argValue)
                valStr = "true";
            addElement(argName, valStr);
        }

        public void addElement(string argName, string argText)
        {
            // Null text adds nothing at all, not even an empty element.
            if (argText != null)
            {
                XmlElement element = messageDoc.CreateElement(docPrefix, argName, docNamespaceURI);

                element.InnerText = argText;

                if (elementStack.Count == 0)
                    rootElement.AppendChild(element);
                else
                    elementStack[elementStack.Count - 1].AppendChild(element);

            }
        }

        /// <summary>
        /// Must follow a matching createElement; with an empty stack the index -1 throws. For
        /// example, createElement("a"), addElement("b","x"), endElement() appends
        /// &lt;stn:a&gt;&lt;stn:b&gt;x&lt;/stn:b&gt;&lt;/stn:a&gt; under the root.
        /// </summary>
        public void endElement()
        {
            XmlElement element = elementStack[elementStack.Count - 1];
            elementStack.Remove(element);
            if (elementStack.Count == 0)
                rootElement.AppendChild(element);
            else
                elementStack[elementStack.Count - 1].AppendChild(element);
        }

        /// <summary>
        /// Save the message to a file.
        /// </summary>
        /// <param name="argPath"></param>
        public void saveToFile(string argPath)
        {

            messageDoc.Save(argPath);
        }

        /// <summary>
        /// Return the XML as an XML document
        /// </summary>
        /// <returns></returns>
        public XmlDocument getDocument()
        {
            return messageDoc;
        }

        /// <summary>
        /// Find a child with a specific name
        /// </summary>
        /// <param name="argParent"></param>
        /// <param name="argName"></param>
        /// <returns></returns>
        protected XmlElement getChildElement(XmlNode argParent, string argName)
        {
            XmlElement outElement = null;
            // Returns the first matching direct child in document order, or null if none matches,
            // using the same name rule as findElements.
            XmlNodeList nodeList = argParent.ChildNodes;
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode node = nodeList[i];
                if (node.NodeType == XmlNodeType.Element && node.Name.Equals(argName))
                {
                    outElement = (XmlElement)node;
                    break;
                }
            
            }
            return outElement;
        }

        private XmlElement getCurrentElement()
        {
            if (elementStack.Count == 0)
                return rootElement;
            else
                return elementStack[elementStack.Count - 1];
        }

    }

    public class GmmAccount
    {
        public string accountEmail;

    }
}
