/*
 * Appends timestamped entries to one log file, opening the file for each write and closing it at
 * once, so no handle stays open between calls. The constructor creates or empties the file.
 */
using System;
using System.IO;
using System.Diagnostics;


namespace ObsaLia.Class
{
    class MyTraceListener:TextWriterTraceListener
    {
        TextWriter sw;
        String logPath;

        public MyTraceListener(String s)
        {
            logPath = s;

            sw = new StreamWriter(logPath);
            sw.Close();

            sw = null;
        }

        public override void Write(string s)
        {
            if ( null == sw )
            {
                sw = new StreamWriter(logPath, true);
            }

            // Write entries end with a comma and use the default time format rather than
            // WriteLine's.
            sw.Write("[" + DateTime.Now + "] " + s + ",");
            sw.Close();
            sw = null;
        }

        public override void WriteLine(string s)
        {
            if ( null == sw )
            {
                sw = new StreamWriter(logPath, true);
            }

            sw.WriteLine("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ffff") + "] " + s);
            sw.Close();
            sw = null;
        }

		public override void Close() 
        {
		
		}
		~MyTraceListener() 
        {
			Close();
		}
    }
}
