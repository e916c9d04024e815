/*
 * Wraps a native message server library behind the ITalbeMex interface and defines the types its
 * results use: a message record with severity, id and text, an exception hierarchy that splits
 * inner from regular errors, and a Severity scale. TalbeMex starts out with an empty log, both
 * throw flags off and no library handle. StartMessageServer then loads the library, hands it the
 * OnMessage callback and records whether registration succeeded. Messages collect in
 * m_MessageList, and mutex is there to serialize access to it. isInnerException sorts message ids
 * into the inner group, and Dispose unloads the library and marks the server down.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TalbeMex
{
    // RTE message class
    public class QualevoRteMessage
    {
        public Severity severity;
        /// <summary>
        /// Compared against the fixed id set in isInnerException.
        /// </summary>
        public int msgId;
        public string msgText;

        public override string ToString()
        {
            // Severity is left out of the text, so a message with msgId 10020 and text abc prints
            // as "ID: 10020, Message: abc".
            return "ID: " + msgId + ", Message: " + msgText;
        }
    }

    // Custom exception base class
    public class QualevoException : Exception
    {
    }

    // Exception raised for inner RTE errors
    public class QualevoInnerException : QualevoException
    {
    }

    // Exception raised for regular RTE errors
    public class QualevoRegularException : QualevoException
    {
    }

    // Interface to encapsulate RTE implementation on target system
    public interface ITalbeMex
    {
        void Run(string DdPath);
        List<QualevoRteMessage> GetQualevoRteMessages();
        bool GetNumberOfQualevoMessages(ref int numberOfMessages);
        bool GetQualevoMessageByIndex(int index, ref QualevoRteMessage msg);
    }

    // RTE exception severity
    public enum Severity
    {
        /// <summary>
        /// Within each group, fatal has the highest value and note the lowest. Internal levels run
        /// from 4 to 7 and regular ones from 0 to 3, so ERR_INTERNAL_NOTE (4) is numerically above
        /// ERR_FATAL (3). The value -1 marks no error.
        /// </summary>
        ERR_INTERNAL_FATAL   = 7,
        ERR_INTERNAL_ERROR   = 6,
        ERR_INTERNAL_WARNING = 5,
        ERR_INTERNAL_NOTE    = 4,
        ERR_FATAL            = 3,
        ERR_ERROR            = 2,
        ERR_WARNING          = 1,
        ERR_NOTE             = 0,
        ERR_NO_ERROR         = -1
    }

    // Implementation of the RTE API
    public partial class TalbeMex : ITalbeMex, IDisposable
    {
        // Saves the user specified exception configuration
        private bool throwInnerException;
        private bool throwRegularException;

        // true if the message server successfully started
        private bool MessageServerUp;
        // A list of QualevoRteMessages containing RTE API log
        private readonly List<QualevoRteMessage> m_MessageList;
        // Serializes access to the log
        private object mutex;
        // Handle of the loaded message server library
        private IntPtr hMessageServer;

        /// <summary>
        /// The constructor does not start the message server. hMessageServer keeps its default
        /// IntPtr.Zero until StartMessageServer runs, so calling Dispose on a fresh instance frees
        /// nothing.
        /// </summary>
        public TalbeMex() {

            // Initialize to default
            throwInnerException = false;
            throwRegularException = false;
            MessageServerUp = false;
            
            m_MessageList = new List<QualevoRteMessage>();
            mutex = new Object();
        }

        /// <summary>
        /// NativeLibrary.Load throws if the library cannot be found, and GetExport throws if
        /// RegisterMessageCallback is missing. In the second case hMessageServer is already set, so
        /// Dispose still unloads it.
        /// </summary>
        private void StartMessageServer()
        {
            // Loads libMessageServer.so (MessageServer.dll on Windows) from beside this assembly
            hMessageServer = NativeLibrary.Load("MessageServer", typeof(TalbeMex).Assembly, null);
            // Holding the delegate in a member keeps it reachable, so the garbage collector will
            // not reclaim it while native code still calls through the function pointer built from
            // it.
            messageCallback = OnMessage;
            RegisterMessageCallback register = Marshal.GetDelegateForFunctionPointer<RegisterMessageCallback>(
                NativeLibrary.GetExport(hMessageServer, "RegisterMessageCallback"));
            // A nonzero return from the native registration counts as success; zero leaves
            // MessageServerUp false.
            MessageServerUp = register(messageCallback) != 0;
        }
        // Returns reference to RTE API log
        public virtual List<QualevoRteMessage> GetQualevoRteMessages()
        {
            // Hands out the live list rather than a copy, so callers see messages added later, and
            // any change they make alters the log itself.
            return m_MessageList;
        }

        /// <summary>
        /// Returns true only for the listed ids: 10008, 10020, 10022 and a set in the 99000 range.
        /// For example, 99006 gives true, while 99005 is not listed, falls through every branch and
        /// gives false.
        /// </summary>
        private Boolean isInnerException(int msgId)
        {
            Boolean rv = false;
            if (msgId == 10008)
            {
                rv = true;
            }
            else if (msgId == 10020)
            {
                rv = true;
            }
            else if (msgId == 10022)
            {
                rv = true;
            }
            else if (msgId == 99002)
            {
                rv = true;
            }
            else if (msgId == 99003)
            {
                rv = true;
            }
            else if (msgId == 99006)
            {
                rv = true;
            }
            else if (msgId == 99007)
            {
                rv = true;
            }
            else if (msgId == 99010)
            {
                rv = true;
            }
            else if (msgId == 99011)
            {
                rv = true;
            }
            else if (msgId == 99014)
            {
                rv = true;
            }
            else if (msgId == 99015)
            {
                rv = true;
            }
            else if (msgId == 99018)
            {
                rv = true;
            }
            else if (msgId == 99019)
            {
                rv = true;
            }
            else if (msgId == 99024)
            {
                rv = true;
            }
            else if (msgId == 99025)
            {
                rv = true;
            }
            else if (msgId == 99027)
            {
                rv = true;
            }
            else if (msgId == 99028)
            {
                rv = true;
            }
            else if (msgId == 99029)
            {
                rv = true;
            }
            else if (msgId == 99030)
            {
                rv = true;
            }
            else if (msgId == 99033)
            {
                rv = true;
            }
            else if (msgId == 99034)
            {
                rv = true;
            }
            else if (msgId == 99035)
            {
                rv = true;
            }
            else if (msgId == 99036)
            {
                rv = true;
            }
            else if (msgId == 99037)
            {
                rv = true;
            }
            else if (msgId == 99039)
            {
                rv = true;
            }
            else if (msgId == 99040)
            {
                rv = true;
            }
            else if (msgId == 99041)
            {
                rv = true;
            }
            else if (msgId == 99043)
            {
                rv = true;
            }
            else if (msgId == 99044)
            {
                rv = true;
            }
            else if (msgId == 99046)
            {
                rv = true;
            }
            else if (msgId == 99047)
            {
                rv = true;
            }
            else if (msgId == 99048)
            {
                rv = true;
            }
            else if (msgId == 99049)
            {
                rv = true;
            }
            else if (msgId == 99050)
            {
                rv = true;
            }
            else if (msgId == 99051)
            {
                rv = true;
            }
            else if (msgId == 99052)
            {
                rv = true;
            }
            else if (msgId == 99054)
            {
                rv = true;
            }
            else if (msgId == 99060)
            {
                rv = true;
            }
            return rv;
        }

        // Dispose function
        protected virtual void Dispose(bool disposing)
        {
            // Unload the message server library
            if (hMessageServer != IntPtr.Zero)
            {
                // Zeroing the handle after Free means a second Dispose skips this block instead of
                // freeing the library twice.
                NativeLibrary.Free(hMessageServer);
                hMessageServer = IntPtr.Zero;
            }
            // The server is marked down whether or not a library was loaded, and the disposing
            // flag does not change what happens.
            MessageServerUp = false;
        }

        public void Dispose() {
           
            // Call the Dispose function
            Dispose(true);
            
            // Take self off the finalization queue to not call finalize
            GC.SuppressFinalize(this);
        }
    }
}
