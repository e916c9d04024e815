/*
 * Drives TalbeMex through DD files written to temporary files, where each line gives a severity
 * number, message id and text, and the tests expect one logged message per line, in order. They
 * check the log accessors, how later runs add to the log, the state after Dispose, and which error
 * kind Run raises under each exception configuration.
 */
using System;
using System.IO;
using Xunit;

// The message server is one a process
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalbeMex.Tests
{
    public class TalbeMexTests
    {
        // Writes a DD file of the given lines and returns its path
        private static string Dd(params string[] lines)
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void RunLogsEachDdLineInOrder()
        {
            using TalbeMex rte = new TalbeMex();
            int count = -1;
            // No Run has started the message server yet, so the call returns false and count keeps
            // its -1.
            Assert.False(rte.GetNumberOfQualevoMessages(ref count));

            rte.Run(Dd("0 101 first note", "1 102 a warning", "5 103 internal warning"));

            Assert.True(rte.GetNumberOfQualevoMessages(ref count));
            Assert.Equal(3, count);
            QualevoRteMessage msg = null;
            Assert.True(rte.GetQualevoMessageByIndex(1, ref msg));
            Assert.Equal(Severity.ERR_WARNING, msg.severity);
            Assert.Equal("ID: 102, Message: a warning", msg.ToString());
            Assert.True(rte.GetQualevoMessageByIndex(2, ref msg));
            Assert.Equal(Severity.ERR_INTERNAL_WARNING, msg.severity);
            Assert.Equal(103, msg.msgId);
            Assert.Equal("ID: 101, Message: first note", rte.GetQualevoRteMessages()[0].ToString());
            // An index past either end returns false and leaves msg untouched, so it still holds
            // the message read at index 2.
            Assert.False(rte.GetQualevoMessageByIndex(3, ref msg));
            Assert.False(rte.GetQualevoMessageByIndex(-1, ref msg));
            Assert.Equal(103, msg.msgId);
        }

        [Fact]
        public void MissingDdFileGivesFatalMessage()
        {
            using TalbeMex rte = new TalbeMex();
            // No exception configuration is set here, and the test expects Run to return normally
            // and log the missing path as a fatal message.
            rte.Run("/nonexistent/missing.dd");

            QualevoRteMessage msg = null;
            Assert.True(rte.GetQualevoMessageByIndex(0, ref msg));
            Assert.Equal(Severity.ERR_FATAL, msg.severity);
            Assert.Contains("/nonexistent/missing.dd", msg.msgText);
        }

        [Fact]
        public void SecondRunAddsToLogAndDisposeStopsTheServer()
        {
            TalbeMex rte = new TalbeMex();
            string dd = Dd("0 1 note");
            rte.Run(dd);
            // Both runs share one server and log, so the second run appends one more message
            // instead of replacing the first.
            rte.Run(dd);
            int count = 0;
            Assert.True(rte.GetNumberOfQualevoMessages(ref count));
            Assert.Equal(2, count);

            rte.Dispose();
            // After Dispose the message server is no longer up, so the count accessor reports
            // false.
            Assert.False(rte.GetNumberOfQualevoMessages(ref count));
        }

        // Runs a DD file with the given configuration and returns what Run raised, if anything
        private static Exception RunConfigured(bool inner, bool regular, params string[] lines)
        {
            using TalbeMex rte = new TalbeMex();
            rte.SetExceptionConfiguration(inner, regular);
            Exception raised = Record.Exception(() => rte.Run(Dd(lines)));
            // Run raises only after the native run returns, so every DD line is logged whether or
            // not an exception was raised.
            Assert.Equal(lines.Length, rte.GetQualevoRteMessages().Count);
            return raised;
        }

        [Fact]
        public void RunRaisesTheConfiguredKindOfError()
        {
            Assert.IsType<QualevoInnerException>(RunConfigured(true, false, "2 10008 inner error"));
            Assert.Null(RunConfigured(false, true, "2 10008 inner error"));
            Assert.IsType<QualevoRegularException>(RunConfigured(false, true, "0 5 note", "3 500 regular fatal"));
            Assert.IsType<QualevoRegularException>(RunConfigured(false, true, "6 500 internal error"));
            // Run lowers internal severities by 4 before comparing with ERR_ERROR, so 4 and 5 act
            // like 0 and 1 and raise nothing, while the 6 above acts like 2 and raises.
            Assert.Null(RunConfigured(true, true, "0 10008 note", "1 500 warning", "4 10008 internal note", "5 500 internal warning"));
        }

        [Fact]
        public void SecondRunDoesNotRaiseForTheFirstRunsErrors()
        {
            using TalbeMex rte = new TalbeMex();
            rte.SetExceptionConfiguration(true, true);
            Assert.Throws<QualevoInnerException>(() => rte.Run(Dd("2 10008 inner error")));
            // Run checks only messages logged after it started, so the first run's inner error
            // already in the log is not raised again.
            rte.Run(Dd("0 1 note"));
            int count = 0;
            Assert.True(rte.GetNumberOfQualevoMessages(ref count));
            Assert.Equal(2, count);
        }
    }
}
