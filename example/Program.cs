/*
 * Runs one DD file with both error kinds set to raise, prints the name of any QualevoException
 * that Run raises, then prints every logged message with its severity, even after a raise.
 */
using System;

namespace TalbeMex.Example
{
    // Runs the DD file named by the argument and prints the RTE log
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (TalbeMex rte = new TalbeMex())
            {
                rte.SetExceptionConfiguration(true, true);
                try
                {
                    rte.Run(args[0]);
                }
                catch (QualevoException e)
                {
                    Console.WriteLine(e.GetType().Name);
                }
                int count = 0;
                QualevoRteMessage msg = null;
                // If the message server is not up, this returns false and count stays 0, so
                // nothing is printed.
                rte.GetNumberOfQualevoMessages(ref count);
                for (int i = 0; i < count && rte.GetQualevoMessageByIndex(i, ref msg); i++)
                {
                    Console.WriteLine(msg.severity + " " + msg);
                }
            }
        }
    }
}
