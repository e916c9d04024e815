using System;
using System.Runtime.InteropServices;

namespace TalbeMex
{
    // The part of the RTE API that runs the message server library
    public partial class TalbeMex
    {
        // Called by the message server for each message that it reports
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void MessageCallback(int severity, int msgId, [MarshalAs(UnmanagedType.LPUTF8Str)] string msgText);

        // Hands the callback to the message server; nonzero when the server started
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int RegisterMessageCallback(MessageCallback callback);

        // Runs the RTE on a DD file, reporting its messages through the callback
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void RunDd([MarshalAs(UnmanagedType.LPUTF8Str)] string ddPath);

        // Kept in a field so that the delegate the message server holds is not collected
        private MessageCallback messageCallback;

        ~TalbeMex()
        {
            Dispose(false);
        }

        // Saves the user specified exception configuration
        public void SetExceptionConfiguration(bool throwInnerException, bool throwRegularException)
        {
            this.throwInnerException = throwInnerException;
            this.throwRegularException = throwRegularException;
        }

        // Adds a message reported by the message server to the log
        private void OnMessage(int severity, int msgId, string msgText)
        {
            lock (mutex)
            {
                m_MessageList.Add(new QualevoRteMessage { severity = (Severity)severity, msgId = msgId, msgText = msgText });
            }
        }

        public void Run(string DdPath)
        {
            if (!MessageServerUp)
            {
                StartMessageServer();
            }
            int first;
            lock (mutex)
            {
                first = m_MessageList.Count;
            }
            Marshal.GetDelegateForFunctionPointer<RunDd>(NativeLibrary.GetExport(hMessageServer, "RunDd"))(DdPath);

            // The first error of this run whose kind the user configured is raised; the log keeps it
            lock (mutex)
            {
                for (int i = first; i < m_MessageList.Count; i++)
                {
                    QualevoRteMessage msg = m_MessageList[i];
                    // ERR_INTERNAL_X is ERR_X plus 4
                    Severity severity = msg.severity > Severity.ERR_FATAL ? msg.severity - 4 : msg.severity;
                    if (severity < Severity.ERR_ERROR)
                    {
                        continue;
                    }
                    if (isInnerException(msg.msgId))
                    {
                        if (throwInnerException)
                        {
                            throw new QualevoInnerException();
                        }
                    }
                    else if (throwRegularException)
                    {
                        throw new QualevoRegularException();
                    }
                }
            }
        }

        public bool GetNumberOfQualevoMessages(ref int numberOfMessages)
        {
            if (!MessageServerUp)
            {
                return false;
            }
            lock (mutex)
            {
                numberOfMessages = m_MessageList.Count;
            }
            return true;
        }

        public bool GetQualevoMessageByIndex(int index, ref QualevoRteMessage msg)
        {
            lock (mutex)
            {
                if (index < 0 || index >= m_MessageList.Count)
                {
                    return false;
                }
                msg = m_MessageList[index];
            }
            return true;
        }
    }
}
