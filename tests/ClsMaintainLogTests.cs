/*
 * Writes one request/response entry and one error entry, then looks for both in that day's log
 * files under a fixed D: folder.
 */
using System;
using System.IO;
using DAL;
using Xunit;

namespace Tests
{
    public class ClsMaintainLogTests
    {
        [Fact]
        public void WritesDailyRequestResponseAndErrorLogs()
        {
            // The new GUID makes the text unique to this run, so Contains finds this entry even
            // though the daily files keep earlier ones.
            string marker = Guid.NewGuid().ToString("N");
            // Each log file name begins with the day as dd-MM-yyyy, such as
            // 14-12-2026API_ReqRes_LOG.txt.
            string day = DateTime.Now.ToString("dd-MM-yyyy");

            ClsMaintainLog.WriteApiLog("TagTxn", "request " + marker, "response " + marker);
            ClsMaintainLog.WriteErrorLogAPI("CheckUserLogin", "status " + marker, "error " + marker);

            string apiLog = File.ReadAllText(@"D:\Mobile_Api_Error_Log\" + day + "API_ReqRes_LOG.txt");
            Assert.Contains(" API : TagTxn\r\n Request : request " + marker + "\r\n Response : response " + marker, apiLog);
            string errorLog = File.ReadAllText(@"D:\Mobile_Api_Error_Log\" + day + "Error_LOG.txt");
            Assert.Contains(" Error Point : CheckUserLogin\r\n STATUS : status " + marker + "\r\n Error  : error " + marker, errorLog);
        }
    }
}
