using System;
using System.IO;
using System.Text;

namespace AdvisorUpgrade
{
    /// <summary>
    /// Every failure is caught and reported as -1, so logging never throws into callers.
    /// File.AppendAllText creates the file but not its folder, so a missing log folder makes every
    /// call return -1.
    /// </summary>
    static class LogHelper
    {
        // String used to store log file path
        static string logFilePath = Constants.logFilePath;

        #region *************************  Public release managed interface methods *******************************

        /// <summary>
        /// Log with custom message/string.
        /// </summary>
        /// <param name="methodname">method name to be logged.</param>
        /// <param name="message">custom message to be logged.</param>
        /// <returns>int : 0 : success -1 : failure</returns>
        public static int Log(string methodname, string message)
        {
            try
            {
                File.AppendAllText(logFilePath, FormatBeforeSave(methodname, message));
            }
            catch 
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Log with exception.
        /// </summary>
        /// <param name="ex">Exception to be logged.</param>
        /// <param name="methodname">method name to be logged.</param>
        /// <returns>int : 0 : success -1 : failure</returns>
        public static int Log(Exception ex, string methodname)
        {
            try
            {
                File.AppendAllText(logFilePath, FormatBeforeSave(ex, methodname));
            }
            catch
            {
                return -1;
            }
            return 0;
        }

        #endregion

        #region ******************************** Private helper methods *********************************************

        /// <summary>
        /// Format the log file before writing to disk
        /// </summary>
        /// <param name="methodname">method name to be logged.</param>
        /// <param name="message">custom message to be logged.</param>
        /// <returns>string</returns>
        private static string FormatBeforeSave(string methodname, string message)
        {
            try
            {
                StringBuilder strBuilder = new StringBuilder();

                // Only the date is stamped, with no time of day. Entries from the same day can be
                // ordered only by their position in the file.
                strBuilder.AppendLine("Application Message -" + DateTime.Now.ToLongDateString());
                strBuilder.AppendLine("Method Name : " + methodname + " ");
                strBuilder.AppendLine("Message : " + message);
                strBuilder.AppendLine();

                return strBuilder.ToString();
            }
            catch 
            {
                // An empty result makes the append write nothing, and Log still returns 0.
                return string.Empty;
            }
        }

        /// <summary>
        /// Format the log file before writing to disk
        /// </summary>
        /// <param name="ex">Exception to be logged.</param>
        /// <param name="methodname">method name to be logged.</param>
        /// <returns>string</returns>
        private static string FormatBeforeSave(Exception ex, string methodname)
        {
            try
            {
                StringBuilder strBuilder = new StringBuilder();

                strBuilder.AppendLine("Application Exception -" + DateTime.Now.ToLongDateString());
                strBuilder.AppendLine("Method Name : " + methodname + " ");
                strBuilder.AppendLine("Exception Message : " + ex.Message);
                // AppendLine with a null Source or StackTrace writes an empty line.
                strBuilder.AppendLine(ex.Source);
                strBuilder.AppendLine(ex.StackTrace);
                strBuilder.AppendLine();

                return strBuilder.ToString();
            }
            catch
            {
                // A null exception also ends here, because ex.Message throws.
                return string.Empty;
            }
        }
        #endregion
    }
}
