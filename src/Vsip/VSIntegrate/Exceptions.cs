/*
 * Writes exception text or assertion stack traces to a log file under the user's application-data
 * folder. Error also cancels the loader before logging, while Warning only logs. Logging failures
 * are absorbed, so none of these methods throw from the logging step.
 */
using System;
using System.IO;


namespace Vsip.VSIntegrate
{
    static class Exceptions
    {	
        internal static void Warning(this Exception e)
        {
            WriteErrorDetailsToLog(e.ToString());
        }

        internal static void Error(this Exception e)
        {
            VSIntegrate.theLoader.Cancel();
            WriteErrorDetailsToLog(e.ToString());
        }

        internal static void Assert(bool ExpectedValue)
        {
            if (!ExpectedValue)
            {
                WriteErrorDetailsToLog("Assert failure: " + Environment.StackTrace);
            }
        }

        /// <summary>
        /// Creates the folder if needed and writes the details to ErrorLog.txt. The StreamWriter
        /// constructor overwrites the file, so it holds only the latest entry. Returns the file
        /// path, or "" if any step fails.
        /// </summary>
        private static string WriteErrorDetailsToLog(string ErrorDetails)
        {
            try
            {
                string ErrorPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/Soltavex Systems/VSNetLink/";
                Directory.CreateDirectory(ErrorPath);
                string ErrorLogFile = ErrorPath + "/ErrorLog.txt";

                StreamWriter sw = new StreamWriter(ErrorLogFile);
                sw.Write(ErrorDetails);
                sw.Close();
    
                return ErrorLogFile;
            }
            catch (Exception)
            {
                return "";
            }
                        
        }
    }
}
