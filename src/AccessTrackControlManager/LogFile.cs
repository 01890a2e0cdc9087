/*
 * Appends a line of text to the log file named by PathWriteLog.
 */
using System.IO;

using System.Windows.Forms;


namespace AccessTrackControlManager
{
    public class LogFile
    {
        #region Public Members
        public static string PathWriteLog;

        public static void AddToFile(string contents)
        {

            // If PathWriteLog is null or empty, nothing is written and no error is raised.
            if (PathWriteLog != "" && PathWriteLog != null)
            {
                // open path (file)
                using (FileStream _fs = new FileStream(PathWriteLog, FileMode.OpenOrCreate, FileAccess.Write))

                // Create object to write in to file
                using (StreamWriter _sw = new StreamWriter(_fs))
                {
                    // Send to end
                    _sw.BaseStream.Seek(0, SeekOrigin.End);

                    // Write in to file
                    _sw.WriteLine(contents);
                    _sw.Flush();
                    _sw.Close();
                }
            } 
            
        }
        #endregion Public Members
    }
}
