/*
 * Sends a stream as a hand-built multipart/form-data POST and returns the server's response body
 * as a string. The body is written in a fixed order: one part per name/value pair, then the file
 * part header, the stream's bytes and the closing boundary. The response is requested only after
 * the request stream has been closed.
 */
using System;
using System.Net;
using System.Text;
using IO = System.IO;

namespace PriraRen.Server.Transfer.Export
{
    public class HttpUploader
    {
        public static string HttpUploadStream(string url, IO.Stream stream, 
            string targetName, // filename to be saved on web server
            string paramName, string contentType, 
            System.Collections.Specialized.NameValueCollection nvc,
            string cookie = null, bool closeStream = false)
        {
            // The boundary is derived from the clock's tick count written in hex, and it must not
            // occur inside the uploaded data.
            var boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            // Every part starts with CRLF, two dashes and the boundary; the leading CRLF also ends
            // the previous part.
            var boundaryBytes = System.Text.Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");

            var wr = (HttpWebRequest)WebRequest.Create(url);

            // add cookie if supplied (expected format key=value)
            if (!string.IsNullOrEmpty(cookie))
            {
                // Only the form key=value is accepted. "sid=abc" gives the name sid and the value
                // abc, while "a=b=c" or "abc" returns null before anything is sent.
                var comps = cookie.Split('=');

                if (comps.Length != 2)
                    return null;

                wr.CookieContainer = new CookieContainer();
                // The cookie domain is the URL's host (without a port) so it is sent to that host.
                wr.CookieContainer.Add(new Cookie(comps[0], comps[1]) { Domain = new Uri(url).Host });
            }
            
            wr.ContentType = "multipart/form-data; boundary=" + boundary;
            wr.Method = "POST";
            wr.KeepAlive = true;

            using var rs = wr.GetRequestStream();

            const string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
            foreach (string key in nvc.Keys)
            {
                rs.Write(boundaryBytes, 0, boundaryBytes.Length);
                var formItem = string.Format(formdataTemplate, key, nvc[key]);
                var formItemBytes = System.Text.Encoding.UTF8.GetBytes(formItem);
                rs.Write(formItemBytes, 0, formItemBytes.Length);
            }

            rs.Write(boundaryBytes, 0, boundaryBytes.Length);

            const string headerTemplate =
                "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
            var header = string.Format(headerTemplate, paramName, targetName, contentType);
            var headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
            rs.Write(headerbytes, 0, headerbytes.Length);

            var buffer = new byte[4096];
            var bytesRead = 0;
            // Rewinds first, so a stream its writer left at its end, as the zip streams are, is
            // still sent in full. The stream must therefore be seekable.
            stream.Seek(0, IO.SeekOrigin.Begin);
            while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) != 0)
            {
                rs.Write(buffer, 0, bytesRead);
            }

            if (closeStream)
                stream.Close();
            
            // The final boundary carries two trailing dashes to mark the end of the body.
            var trailer = System.Text.Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            rs.Write(trailer, 0, trailer.Length);
            rs.Close();

            string res = null;
            WebResponse wresp = null;
            try
            {
                // An HTTP error status makes GetResponse throw a WebException out of this method,
                // so a null return comes only from the cookie check. The finally block closes any
                // response that was obtained.
                wresp = wr.GetResponse();
                var stream2 = wresp.GetResponseStream();
                var reader2 = new IO.StreamReader(stream2);
                
                res = reader2.ReadToEnd();
            }
            finally
            {
                wresp?.Close();
            }

            return res;
        }
    }
}
