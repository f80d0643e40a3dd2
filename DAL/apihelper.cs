/*
 * Wraps four HTTP POST calls: getting a client-credentials token, looking up a tag by VRN, posting
 * a VRN with a bearer token, and validating a tag ID. Each method creates and disposes its own
 * HttpClient, so no client is shared between calls. The two tag methods call the same endpoint and
 * parse the same Table2 response shape; they differ only in which request field is filled and
 * which EXCCODE values are accepted. Failures are logged through ClsMaintainLog.WriteErrorLogAPI
 * and become return values such as null, "SKIP" or "NOT FOUND" instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DAL
{
    public class apihelper
    {
        ClsMaintainLog logObj = new ClsMaintainLog();
        /// <summary>
        /// Sends grant_type=client_credentials and scope=napix as a form body with HTTP Basic auth:
        /// username and password are joined by a colon, taken as ASCII bytes and Base64-encoded.
        /// Returns the access_token field, or null on a non-success status, a missing field, or any
        /// exception; only the exception case is logged.
        /// </summary>
        public async Task<string> GetNIC_Token(string apiUrl, string username, string password,string apiId)
        {
            string access_token = null;

            try
            {
                using (var httpClient = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {

                           { "grant_type", "client_credentials" },
                           { "scope", "napix" }

                    };
                    var encoding = Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password));

                    httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", encoding);
                    var response = await httpClient.PostAsync(apiUrl, new FormUrlEncodedContent(values));

                    if (response.IsSuccessStatusCode)
                    { 

                        var responseContent = await response.Content.ReadAsStringAsync();
                        var jsonResponse = Newtonsoft.Json.Linq.JObject.Parse(responseContent);

                        if (jsonResponse.TryGetValue("access_token", out var Access_token))
                        {
                            access_token = Access_token.ToString();
                        }
                    }

                }
                return access_token;

            }

            catch (Exception ex)
            {
                ClsMaintainLog.WriteErrorLogAPI(nameof(GetNIC_Token), "IN EXCEPTION", "EXCEPTION:" + ex.ToString());
                return access_token;
            }
        }

        /// <summary>
        /// Posts the VRN with empty CHASSISNO and TAGID and returns "tagId_vehicleClass_bankId"
        /// from the first Table2 entry whose EXCCODE is "00". Returns "NOT FOUND" for a blank body
        /// or one containing FAILURE, and "SKIP" for a non-success status, no matching entry, or
        /// any exception.
        /// </summary>
        public async Task<string> GetTAGID_ByRegNo_ChasiNo(string getTagIdURL, string vrnNo)
        {
            try
            {
                string apiURL = "api/ReqRespTagDetails";

                var request = new
                {
                    VRN = vrnNo,
                    CHASSISNO = "",
                    TAGID = ""

                };

                using (var client = new HttpClient())
                {
                    var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

                    // This is plain concatenation, so getTagIdURL must end with "/"; without it,
                    // "api/ReqRespTagDetails" runs straight into the last path segment.
                    HttpResponseMessage response = await client.PostAsync(getTagIdURL + apiURL, content);

                    if (!response.IsSuccessStatusCode)
                    {
                        // IsSuccessStatusCode is always false at this point, so the log reads
                        // "Response status: False" and the actual status code is not recorded.
                        ClsMaintainLog.WriteErrorLogAPI(nameof(GetTAGID_ByRegNo_ChasiNo), "Response status: " + response.IsSuccessStatusCode, "REQUEST FAILED");
                        return "SKIP";
                    }

     
                        string responseData = await response.Content.ReadAsStringAsync();
                        if (string.IsNullOrWhiteSpace(responseData))
                        {
                            return "NOT FOUND";
                        }
                        // This is a substring test on the raw text, so FAILURE anywhere in the
                        // body, even inside a field value, is treated as not found.
                        if (responseData.Contains("FAILURE"))
                        {
                        return "NOT FOUND";
                        }

                    var resultData = JsonConvert.DeserializeObject<Dictionary<string, object>>(responseData);
                    // Table2 is turned back into JSON text and parsed as a list. A missing key
                    // throws KeyNotFoundException and a null value throws on ToString; both end in
                    // the catch as "SKIP".
                    var table2Data = JsonConvert.DeserializeObject<List<Table2Data>>(resultData["Table2"].ToString());

                    foreach (var entry in table2Data)
                    {
                        bool excCodeFound = false;
                        foreach (var detail in entry.Detail)
                        {
                            if (detail.Name == "EXCCODE" && detail.Value=="00")
                            {
                                excCodeFound = true;
                                break;
                            }
                        }

                        if (excCodeFound)
                        {
                            string tagId = "";
                            string vehicleClass = "";
                            string bankId = "";
                            // Later items with the same name overwrite earlier ones, and a field
                            // that never appears stays empty; with no BANKID the result is
                            // "T1_VC_".
                            foreach (var detail in entry.Detail)
                            {
                                if (detail.Name == "TAGID")
                                {
                                    tagId = detail.Value;
                                }
                                else if (detail.Name == "VEHICLECLASS")
                                {
                                    vehicleClass = detail.Value;
                                    // Check if the VEHICLECLASS data is more than 2 characters
                                    if (!string.IsNullOrEmpty(vehicleClass) && vehicleClass.Length > 2)
                                    {
                                        // Keeps everything after the first two characters, so
                                        // "ABCD" becomes "CD"; values of two characters or fewer
                                        // are kept whole.
                                        vehicleClass = vehicleClass.Substring(2);
                                    }
                                }
                                else if (detail.Name == "BANKID")
                                {
                                    bankId = detail.Value;
                                }
                            }
                            return tagId + "_" + vehicleClass+"_"+bankId;
                        }
                    }

                    return "SKIP";

                }

            }

            catch (Exception ex)
            {
                ClsMaintainLog.WriteErrorLogAPI(nameof(GetTAGID_ByRegNo_ChasiNo), "IN EXCEPTION", "EXCEPTION: " + ex?.ToString());
                return "SKIP";
            }
        }


        /// <summary>
        /// Posts vrn and clntID as JSON with a Bearer token and returns the response body whatever
        /// the status code, so an error body reaches the caller like data. Null is returned only
        /// when an exception is caught and logged.
        /// </summary>
        public async Task<string> GetVehDetails(string apiUrl, string accessToken, string vrn, string clntID)
        {

            try
            {
                var requestBody = new
                {
                    vrn = vrn,
                    clntID = clntID
                };


                using (var httpClient = new HttpClient())
                {

                    httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);

                    string jsonRequestBody = Newtonsoft.Json.JsonConvert.SerializeObject(requestBody);

                    var response = await httpClient.PostAsync(apiUrl, new System.Net.Http.StringContent(jsonRequestBody, Encoding.UTF8, "application/json"));

                    var responseData = await response.Content.ReadAsStringAsync();
                    return responseData;


                }

            }

            catch (Exception ex)
            {
                ClsMaintainLog.WriteErrorLogAPI(nameof(GetVehDetails), "IN EXCEPTION", "EXCEPTION:" + ex.ToString());
                return null;
            }
        }


        /// <summary>
        /// Uses the same request and parsing as the VRN lookup, but filters by TAGID and accepts
        /// EXCCODE "00" or "07". Returns the TAGID value of the first accepted entry that has one;
        /// an accepted entry without a TAGID item is passed over and the next entry is tried.
        /// </summary>
        public async Task<string> ValidateTagId(string getTagIdURL, string tagId)
        {
            try
            {
                string apiURL = "api/ReqRespTagDetails";

                var request = new
                {
                    VRN = "",
                    CHASSISNO = "",
                    TAGID = tagId

                };

                using (var httpClient = new HttpClient())
                {
                    var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await httpClient.PostAsync(getTagIdURL + apiURL, content);

                    if (!response.IsSuccessStatusCode)
                    {
                        ClsMaintainLog.WriteErrorLogAPI(nameof(ValidateTagId), "Response status: " + response.IsSuccessStatusCode, "REQUEST FAILED");
                        return "SKIP";
                    }

                    string responseData = await response.Content.ReadAsStringAsync();
                    if (string.IsNullOrWhiteSpace(responseData))
                    {
                        return "NOT FOUND";
                    }
                    // This is the same whole-body substring test as in the VRN lookup.
                    if (responseData.Contains("FAILURE"))
                    {
                        return "NOT FOUND";
                    }

                    var resultData = JsonConvert.DeserializeObject<Dictionary<string, object>>(responseData);
                    var table2Data = JsonConvert.DeserializeObject<List<Table2Data>>(resultData["Table2"].ToString());

                    foreach (var entry in table2Data)
                    {
                        bool excCodeFound = false;
                        foreach (var detail in entry.Detail)
                        {
                            if (detail.Name == "EXCCODE")
                            {
                                if (detail.Value == "00" || detail.Value == "07")
                                {
                                    excCodeFound = true;
                                    break;
                                }
                            }
                        }

                        if (excCodeFound)
                        {
                            foreach (var detail in entry.Detail)
                            {
                                if (detail.Name == "TAGID")
                                {
                                    return detail.Value;
                                }
                            }
                        }
                    }

                    // Reached when no entry has both an accepted code and a TAGID, which includes
                    // an empty Table2 list. Callers cannot tell this apart from a failed request,
                    // which also returns "SKIP".
                    return "SKIP";

                }

            }

            catch (Exception ex)
            {
                ClsMaintainLog.WriteErrorLogAPI(nameof(ValidateTagId), "IN EXCEPTION", "EXCEPTION: " + ex?.ToString());
                return "SKIP";
            }
        }


    }
}
