using System;
using System.Text;
using System.IO;
using System.Net;

namespace Selmetra.Thermography.SmartView.WebUpdate
{
    public class Http
    {
        /// <summary>
        /// Percent-encodes a form value. Digits and the 'A'..'z' range pass through, which also
        /// includes [ \ ] ^ _ and `. Every other character becomes %XX, so a space gives "%20".
        /// </summary>
        public static string ConvertToParmStr(string ClearText)
        {
            string parmStr = "";
            foreach (char c in ClearText)
            {
                // valid character, just convert to a string
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'z'))
                {
                    parmStr += c.ToString();
                }
                // all other character convert to hex value and put a % sign in front
                else
                {
                    try
                    {
                        // Convert.ToByte throws for characters above 255, and the empty catch
                        // drops them from the result.
                        parmStr += "%" + Convert.ToByte(c).ToString("X2");
                    }
                    catch { }
                }
            }
            return (parmStr);
        }

        public static string BuildParms(string[] ParmNames, string[] ParmValues)
        {
            string parms = "";
            // Pairs stop at the shorter array, so surplus names or values are ignored. Names are
            // not encoded.
            for (int i = 0; i < Math.Min(ParmNames.Length, ParmValues.Length); i++)
            {
                if (parms != "")
                    parms += "&";
                parms += ParmNames[i] + "=" + ConvertToParmStr(ParmValues[i]);
            }
            return (parms);
        }

        public static HttpStatusCode Post(string Uri, string Parameters, ref string Response)
        {
            // Cleared first so the caller sees an empty string if the request throws.
            Response = "";

            // Create a request using a URL that can receive a post. 
            WebRequest request = WebRequest.Create(Uri);
            // Set the Method property of the request to POST.
            request.ContentType = "application/x-www-form-urlencoded";
            request.Method = "POST";
            // Create POST data and convert it to a byte array.
            byte[] byteArray = Encoding.ASCII.GetBytes(Parameters);

            Stream dataStream = null;
            try
            {
                // Get the request stream.
                request.ContentLength = byteArray.Length;
                // ContentLength has to be set before the request stream is opened.
                dataStream = request.GetRequestStream();
                // Write the data to the request stream.
                dataStream.Write(byteArray, 0, byteArray.Length);
            }
            finally
            {
                if (dataStream != null)
                    dataStream.Close();
            }

            // Get the response.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            if (response == null)
                return (HttpStatusCode.Conflict);

            // Display the status.
            StreamReader reader = new StreamReader(response.GetResponseStream());
            Response = reader.ReadToEnd().Trim();

            // Read before the response is closed below.
            HttpStatusCode status = response.StatusCode;

            // Clean up the streams.
            response.Close();
            reader.Close();

            return (status);
        }

        public static HttpStatusCode Post(string Uri, string[] ParmNames, string[] ParmValues, ref string Response)
        {
            return (Post(Uri, BuildParms(ParmNames, ParmValues), ref Response));
        }
    }



}
