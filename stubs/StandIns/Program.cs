// Stand-ins for the programs outside the back end that can't be had here: the physical lane
// (TCP at LanePort), and at HttpPrefix the tag mapper (api/ReqRespTagDetails), the NIC token
// service (nic/token) and the Vahan vehicle-details service (vahan/vehicledetails). They
// answer from vehicles.json, a few vehicles with their tags.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class Program
    {
        private static JObject[] vehicles;
        private static int laneTxnNo;
        private static readonly HashSet<string> tokens = new HashSet<string>();

        public static void Main()
        {
            vehicles = JArray.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vehicles.json"))).Cast<JObject>().ToArray();
            TcpListener lane = new TcpListener(IPAddress.Loopback, int.Parse(ConfigurationManager.AppSettings["LanePort"]));
            lane.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = lane.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => ServeLane(client));
                }
            }) { IsBackground = true }.Start();

            HttpListener http = new HttpListener();
            http.Prefixes.Add(ConfigurationManager.AppSettings["HttpPrefix"]);
            http.Start();
            Console.WriteLine("Lane on 127.0.0.1:" + ConfigurationManager.AppSettings["LanePort"] + ", services on " + ConfigurationManager.AppSettings["HttpPrefix"]);
            while (true)
            {
                HttpListenerContext context = http.GetContext();
                ThreadPool.QueueUserWorkItem(_ => ServeHttp(context));
            }
        }

        /// <summary>The physical lane: reads one transaction (GB2312 JSON), records it and answers "OK,&lt;txn no&gt;".</summary>
        private static void ServeLane(TcpClient client)
        {
            using (client)
            {
                Encoding gb2312 = Encoding.GetEncoding("GB2312");
                NetworkStream stream = client.GetStream();
                MemoryStream received = new MemoryStream();
                byte[] buffer = new byte[4096];
                JObject transaction = null;
                while (transaction == null)
                {
                    int read = stream.Read(buffer, 0, buffer.Length);
                    if (read == 0)
                    {
                        return;
                    }
                    received.Write(buffer, 0, read);
                    try
                    {
                        transaction = JObject.Parse(gb2312.GetString(received.ToArray()));
                    }
                    catch (Newtonsoft.Json.JsonReaderException)
                    {
                        // not all of it has come yet
                    }
                }
                int txnNo = Interlocked.Increment(ref laneTxnNo);
                Console.WriteLine("Lane txn " + txnNo + ": " + transaction.ToString(Newtonsoft.Json.Formatting.None));
                byte[] answer = gb2312.GetBytes("OK," + txnNo);
                stream.Write(answer, 0, answer.Length);
            }
        }

        private static void ServeHttp(HttpListenerContext context)
        {
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            string authorization = context.Request.Headers["Authorization"] ?? "";
            int status = 200;
            JObject answer;
            switch (context.Request.Url.AbsolutePath.ToLowerInvariant())
            {
                case "/api/reqresptagdetails":
                    answer = TagDetails(JObject.Parse(body));
                    break;
                case "/nic/token":
                    answer = Token(authorization, body);
                    status = answer == null ? 401 : 200;
                    break;
                case "/vahan/vehicledetails":
                    answer = VehicleDetails(authorization, JObject.Parse(body));
                    break;
                default:
                    answer = null;
                    status = 404;
                    break;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer == null ? "" : answer.ToString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>The tag mapper: every tag of the VRN, or of the TAGID when the VRN is empty; FAILURE when none.</summary>
        private static JObject TagDetails(JObject request)
        {
            string vrn = (string)request["VRN"];
            string tagId = (string)request["TAGID"];
            JObject[] matches = vehicles.Where(v => string.IsNullOrEmpty(vrn) ? (string)v["TAGID"] == tagId : (string)v["VRN"] == vrn).ToArray();
            if (matches.Length == 0)
            {
                return new JObject { ["Result"] = "FAILURE", ["Message"] = "No tag found" };
            }
            return new JObject
            {
                ["Table2"] = new JArray(matches.Select(v => new JObject
                {
                    ["Detail"] = new JArray(new[] { "TAGID", "VEHICLECLASS", "BANKID", "EXCCODE" }.Select(name => new JObject { ["Name"] = name, ["Value"] = v[name] }))
                }))
            };
        }

        /// <summary>The NIC token service: a new token for the configured Basic credentials, null (401) for others.</summary>
        private static JObject Token(string authorization, string body)
        {
            string credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(ConfigurationManager.AppSettings["NicUser"] + ":" + ConfigurationManager.AppSettings["NicPassword"]));
            if (authorization != "Basic " + credentials || !body.Split('&').Contains("grant_type=client_credentials"))
            {
                return null;
            }
            string token = Guid.NewGuid().ToString("N");
            lock (tokens)
            {
                tokens.Add(token);
            }
            return new JObject { ["access_token"] = token, ["token_type"] = "bearer" };
        }

        /// <summary>The Vahan service: the vehicle's details for a token that the token service issued.</summary>
        private static JObject VehicleDetails(string authorization, JObject request)
        {
            bool known;
            lock (tokens)
            {
                known = authorization.StartsWith("Bearer ") && tokens.Contains(authorization.Substring(7));
            }
            if (!known)
            {
                return new JObject { ["status"] = "FAILURE", ["message"] = "Invalid or expired token" };
            }
            JObject vehicle = vehicles.FirstOrDefault(v => (string)v["VRN"] == (string)request["vrn"]);
            if (vehicle == null)
            {
                return new JObject { ["status"] = "FAILURE", ["message"] = "Vehicle not found" };
            }
            return new JObject
            {
                ["status"] = "SUCCESS",
                ["vrn"] = vehicle["VRN"],
                ["owner_name"] = vehicle["OWNER"],
                ["maker_model"] = vehicle["MAKER_MODEL"],
                ["chassis_no"] = vehicle["CHASSISNO"],
                ["vehicle_class"] = vehicle["VEHICLECLASS"]
            };
        }
    }
}
