// Stand-in for the programmer SDK's logger (DataIO.Logger), which can't be had: writes each line to the console.
using System;

namespace DataIO.Logger
{
    public class DAIOLogger
    {
        public void Info(string message)
        {
            Console.WriteLine(message);
        }

        public void Info(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }
    }

    public static class DAIOLogManager
    {
        private static readonly DAIOLogger _logger = new DAIOLogger();

        public static DAIOLogger GetCurrentClassLogger()
        {
            return _logger;
        }
    }
}
