/*
 * Holds one log message with its kind, the local time it was made and the managed thread that made
 * it, and is marked serializable so its private fields travel with it. The constructors chain, so
 * each richer one first runs the simpler one and then overwrites the fields it knows.
 */
using System;

using System.Windows.Forms;
using System.Threading;

namespace TormeRa
{
    [Serializable()]
    class GmmLogEntry
    {
        /// <summary>
        /// Readonly, so only the constructors can set it; it stays Misc unless the two-argument
        /// constructor is used.
        /// </summary>
        public readonly EntryType TypeOfEntry;

        private DateTime timeStamp;
        private int threadId;
        private string text;

        #region Constructors
            public GmmLogEntry()
            {
                TypeOfEntry = EntryType.Misc;
                timeStamp = DateTime.MinValue;
                threadId = 0;
                text = "";
            }
            /// <summary>
            /// Runs the blank constructor first, then records the current local time and the
            /// calling thread's managed id.
            /// </summary>
            public GmmLogEntry(string msgText) : this()
            {
                TypeOfEntry = EntryType.Misc;
                timeStamp = DateTime.Now;
                threadId = Thread.CurrentThread.ManagedThreadId;
                text = msgText;
            }
            public GmmLogEntry(EntryType inType, string msgText) : this(msgText)
            {
                TypeOfEntry = inType;
            }
        #endregion

        #region Public Properties
            public enum EntryType { Misc, Application, Error };
            public DateTime TimeStamp
            {
                set
                {
                    timeStamp = value;
                }
                get
                {
                    return timeStamp;
                }
            }
            public int ThreadId
            {
                get
                {
                    return threadId;
                }
            }
            public string Text
            {
                set
                {
                    text = value;
                }
                get
                {
                    return text;
                }
            }
        #endregion
    }
}
