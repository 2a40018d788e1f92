/*
 * Switches on debug logging and writes to a per-session log file in a _debuginfo folder under the
 * user's application-data folder. DebugOn creates the file and sets a shared flag, which the two
 * write methods check, and DebugOff clears it. Writes are dropped until DebugOn succeeds. An
 * IOException from DebugOn shows a message box and leaves logging off.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace ObsaLia.Class
{

	class DebugWriter : TextWriterTraceListener
	{
        private static MyTraceListener myListener = null;
        private static bool bOn = false;
        private static string DebugInfoFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\_debuginfo";
        public static bool IsDebugMode()
        {
            return bOn;
        }
        public static void DebugOn()
        {
            try
            {
                Directory.CreateDirectory(DebugInfoFolder);
                // Names the file to the second, so each session gets a new file; a second DebugOn
                // within that second empties the same file.
                string currentDT = DateTime.Now.ToString("yyMMddHHmmss");
                myListener = new MyTraceListener(
                    DebugInfoFolder + @"\ObsaLia_debug_" + currentDT + ".log");
               
                bOn = true;
            }
            catch (IOException e)
            {
                MessageBox.Show(e.Message);
            }
        }
		public static void WriteLog(String message)
		{
            if ( !bOn ) return;

			try 
			{
				Trace.WriteLine(message);
				// Errors from either write are swallowed, so logging cannot stop the caller.
				myListener.WriteLine(message);
			}
			catch(Exception)
			{
			}
		}
        public static void WriteLogWithByteArray(byte[] byte_array, String logtitle)
        {
            if ( !bOn ) return;

            String logText = "";
            for (int i = 0; i < byte_array.Length; i++)
            {
                // Each byte becomes two uppercase hex digits, e.g. {0x0A, 0xFF} gives "0AFF".
                logText = logText + String.Format("{0:X2}", (byte_array[i] & 0xFF));
            }
            myListener.WriteLine(logtitle + ":" + logText);
        }
		public DebugWriter() 
		{
		}
		
		public static void DebugOff()
		{
            bOn = false;
			// Close on this listener does nothing, so only the cleared flag stops further writes.
			if ( myListener!=null )
			{
				myListener.Close();
			}
		}
	}
}
