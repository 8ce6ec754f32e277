using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;

namespace DomainModel.Core.Common.Utility
{
    /// <summary>
    /// this is a XmlTextReader backed class that implements the
    /// for the Observer pattern - it is used when you want to monitor the
    /// stream as it is coming in
    /// </summary>
    public class ObservableXmlTextReader : XmlTextReader
    {
        #region Data Members

        /// <summary>
        /// keep a log of where you are at in this XmlDocument
        /// </summary>
        private Stack<string> m_nestedNames = new Stack<string>();

        /// <summary>
        /// the last element read was empty: its name leaves the path at the next Read
        /// </summary>
        private bool m_popEmptyElement;

        /// <summary>
        /// keep a Dictionary of all of the items that need to be
        /// called by node name
        /// </summary>
        private Dictionary<string, List<XmlObserverHandler>> m_partialObservers =
            new Dictionary<string, List<XmlObserverHandler>>();

        /// <summary>
        /// keep a list of all of the items that need to be called when you encounter any
        /// element
        /// </summary>
        private List<XmlObserverHandler> m_fullObservers = new List<XmlObserverHandler>();

        #endregion

        #region Constructor

        public ObservableXmlTextReader(Stream stream) : base(stream)
        {
            // With no resolver, external DTDs and entities referenced by the stream are not
            // fetched.
            XmlResolver = null;
        }

        #endregion


        #region Public Members

        /// <summary>
        /// attach the observer for all nodes 
        /// </summary>
        /// <param name="observer">the method to be called when an element is encountered</param>
        public void Attach(
            XmlObserverHandler observer)
        {
            m_fullObservers.Add(observer);
        }

        /// <summary>
        /// attach an observer to a specific node
        /// </summary>
        /// <param name="node">the node to look for</param>
        /// <param name="observer">the activity to run when encountering the node</param>
        public void Attach(
            string node,
            XmlObserverHandler observer)
        {
            List<XmlObserverHandler> handlerList = null;
            //if we've got the node in our lookup already, then use that instead
            if (m_partialObservers.ContainsKey(node))
            {
                handlerList = m_partialObservers[node];
            }
            else
            {
                handlerList = new List<XmlObserverHandler>();
                m_partialObservers.Add(node, handlerList);
            }

            handlerList.Add(observer);
        }

        /// <summary>
        /// detach an observer
        /// </summary>
        /// <param name="observer">the observer being detached</param>
        public void Detach(
            XmlObserverHandler observer)
        {
            if (m_fullObservers.Contains(observer))
            {
                m_fullObservers.Remove(observer);
            }
        }

        /// <summary>
        /// detach a node specific observer
        /// </summary>
        /// <param name="node">the node being watched</param>
        /// <param name="observer">the observer being</param>
        public void Detach(
            string node,
            XmlObserverHandler observer)
        {
            List<XmlObserverHandler> handlerList = null;
            // An empty list is left behind after its last observer is removed; this is harmless,
            // because Read just iterates over nothing.
            if (m_partialObservers.ContainsKey(node))
            {
                handlerList = m_partialObservers[node];
                handlerList.Remove(observer);
            }
        }

        /// <summary>
        /// walk to the next element
        /// </summary>
        /// <returns></returns>
        public override bool Read()
        {
            // Observers run inside Read, once per start element, after the reader is positioned on
            // that element. An observer that advances the reader changes what the caller sees
            // next.
            if (m_popEmptyElement)
            {
                m_nestedNames.Pop();
                m_popEmptyElement = false;
            }
            bool result = base.Read();

            if (result)
            {
                if (this.NodeType == XmlNodeType.Element)
                {
                    bool isEmptyElement = this.IsEmptyElement;
                    m_nestedNames.Push(this.Name);
                    //run the 'full' observations
                    if (m_fullObservers.Count > 0)
                    {
                        foreach (XmlObserverHandler observer in m_fullObservers)
                        {
                            // General observers always run before the ones registered for this
                            // element name. Attaching or detaching from inside an observer changes
                            // the list being enumerated and throws.
                            observer(this);
                        }
                    }

                    //see if there are node specific observations
                    if (m_partialObservers.ContainsKey(this.Name))
                    {
                        List<XmlObserverHandler> observers = m_partialObservers[this.Name];
                        foreach (XmlObserverHandler observer in observers)
                        {
                            observer(this);
                        }
                    }
                    m_popEmptyElement = isEmptyElement;
                }
                else if (this.NodeType == XmlNodeType.EndElement)
                {
                    m_nestedNames.Pop();
                }
            }

            return result;
        }

        /// <summary>
        /// return the full path name for this element specified (built from the stack of names being used)
        /// </summary>
        public string FullPathName
        {
            get
            {
                StringBuilder path = new StringBuilder();
                string[] strings = m_nestedNames.ToArray();
                // ToArray on a stack returns the top element first, so walking backwards gives a
                // root-first path joined with backslashes. Read keeps the names of the open
                // elements, and of an empty element until the next Read.
                for (int i = m_nestedNames.Count - 1; i >= 0; i--)
                {
                    path.AppendFormat("{0}", strings[i]);
                    if (i > 0)
                        path.Append("\\");
                }
                return path.ToString();
            }
        }

        /// <summary>
        /// simple enough - run the entire stream
        /// </summary>
        public void ReadToEnd()
        {
            while (Read());
        }

        #endregion

    }
}
