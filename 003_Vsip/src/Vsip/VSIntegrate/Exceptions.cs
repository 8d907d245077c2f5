using System;
using System.Diagnostics;
using System.IO;

namespace Vsip.VSIntegrate
{
	
	/// <summary>
	/// Writes error details to ErrorLog.txt under the user's application data folder.
	/// </summary>
	internal static class Exceptions
	{		
		#region " Exception Handling Code "
		
		
		/// <summary>
		/// Exceptions.Warning
		/// </summary>
		/// <param name="e"></param>
		/// <remarks>
		/// Provides standard app logging for a warning event
		/// (ASSERTION FAILURE)
		/// </remarks>
		internal static void Warning(Exception e)
		{
			WriteErrorDetailsToLog(e.ToString());
		}
		
		/// <summary>
		/// Exception.Error
		/// </summary>
		/// <param name="e"></param>
		/// <remarks>
		/// Provides standard app logging for an error event
		/// (RETAIL ERROR HANDLER)
		/// </remarks>
		internal static void Error(Exception e)
		{
			WriteErrorDetailsToLog(e.ToString());
		}
		
		///<summary>
		/// Assert is used for debugging to report a failure state.
		///</summary>
		///<param name="ExpectedValue"></param>
		internal static void Assert(bool ExpectedValue)
		{
            if (!ExpectedValue)
            {
                // The captured stack includes this method, so the failing caller is one frame
                // down.
                WriteErrorDetailsToLog("Assert failure: " + Environment.StackTrace.ToString());
            }
		}
		
		
		private static string WriteErrorDetailsToLog(string ErrorDetails)
		{
		    try
		    {
                // The folder path ends in "/" and the file name starts with "/", so the path holds
                // a doubled separator, which Windows accepts.
                string FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/Soltavex Systems/VSIntegrate/";
		        Directory.CreateDirectory(FolderPath);
				
		        string FilePath = FolderPath + "/ErrorLog.txt";
				
		        // StreamWriter opened this way overwrites the file, so the log only ever holds the
		        // latest entry.
		        StreamWriter Sw = new StreamWriter(FilePath);
		        Sw.Write(ErrorDetails);
		        Sw.Close();

                return FilePath;
		    }
		    catch (Exception)
		    {
		        // Any logging failure is swallowed and reported as an empty path, so logging never
		        // throws to callers.
		        return "";
		    }
		 }
		
		#endregion
	}
}
