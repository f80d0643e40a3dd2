/*
 * Appends plain-text log entries to per-day files in a fixed folder on drive D, one file for API
 * request/response pairs and one for errors. Both static writers share one lock, create the folder
 * when it is missing, and write a separator followed by labelled lines. Any exception is
 * swallowed, so logging never throws back into the caller.
 */
using System;
using System.Data.OleDb;
using System.IO;

namespace DAL
{
    public class ClsMaintainLog
    {
        /// <summary>
        /// Static and shared by both writers, so an entry from either method is finished before
        /// another starts; each entry is five separate appends that could otherwise interleave
        /// between threads.
        /// </summary>
        private static readonly object LockObject = new object();

        public ClsMaintainLog() { }

        public static void WriteApiLog(string ApiName, string request, string response)
        {
            lock (LockObject)
            {

                try
                {
                    // The day-month-year prefix sits directly before the suffix, so each calendar
                    // day gets a new file and every call on that day appends to it.
                    string timestampPart = DateTime.Now.ToString("dd-MM-yyyy");
                    string folderPath = @"D:\Mobile_Api_Error_Log";
                    string filePath = folderPath + "\\" + timestampPart + "API_ReqRes_LOG.txt";
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }                 
                    File.AppendAllText(filePath, "\n==================================================================================================================================================\r\n");                
                        // The clock is read again here, so close to midnight this timestamp can
                        // fall on a different day than the file name.
                        File.AppendAllText(filePath, " Date-Time   : " + DateTime.Now.ToString() + "\r\n");
                        File.AppendAllText(filePath, " API : " + ApiName + "\r\n");
                        File.AppendAllText(filePath, " Request : " + request + "\r\n");
                        File.AppendAllText(filePath, " Response : " + response + "\r\n");
                        return;
                    
                }

                catch (Exception ex)
                {
                    // Failures such as a missing drive or a locked file are dropped; lines already
                    // appended stay in the file and the caller sees a normal return.
                    return;
                }
            }
        }

        /// <summary>
        /// Same entry layout as the API log, written to the day's Error_LOG file; the apihelper
        /// methods pass their own method name as functionName.
        /// </summary>
        public static void WriteErrorLogAPI(string functionName, string status, string error)
        {
            lock (LockObject)
            {

                try
                {
                    string timestampPart = DateTime.Now.ToString("dd-MM-yyyy");
                    string folderPath = @"D:\Mobile_Api_Error_Log";
                    string filePath = folderPath + "\\" + timestampPart + "Error_LOG.txt";
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }
                    File.AppendAllText(filePath, "\n==================================================================================================================================================\r\n");
             
                            File.AppendAllText(filePath, " Date-Time   : " + DateTime.Now.ToString() + "\r\n");
                            File.AppendAllText(filePath, " Error Point : " + functionName + "\r\n");
                            File.AppendAllText(filePath, " STATUS : " + status + "\r\n");
                            File.AppendAllText(filePath, " Error  : " + error + "\r\n");
                        
                    return;
                   
                }

                catch (Exception ex)
                {
                    return;
                }
            }
        }

        
    }
}
