using System;
using System.IO;

namespace DoNotSpy78.service
{
    internal class LogService
    {
        #region public methods

        // appends the exception with its time to the error log beside the program
        public static void LogError(Exception ex)
        {
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DoNotSpy78-Error.log"),
                DateTime.Now.ToString("u") + " " + ex + Environment.NewLine);
        }

        #endregion
    }
}
