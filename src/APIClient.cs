/*
 * Builds one HTTP request to the search service from the properties set on an instance, sends it,
 * and turns the JSON reply into the requested type. Callers set HttpMethod, Resource, optional
 * Parameter, Query entries and Body, then call Execute. The key comes from the constructor or,
 * when that is null, from the "elvomex" configuration section, which also supplies the base URL. A
 * WebException carrying a response is rethrown as ElvomexException; any other failure is rethrown
 * as is.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using Elvomex.Config;

namespace Elvomex
{
    internal class APIClient
    {
        /// <summary>
        /// Base URL used only when no "elvomex" section exists; with a section, its api url takes
        /// its place.
        /// </summary>
        private const string apiUrl = "https://api.search-service.example/search/v1/";
        private const string partSpace = "main";

        /// <summary>
        /// May be null; Execute then takes the key from the configuration section.
        /// </summary>
        private string apiKey;

        /// <summary>
        /// With no key given, Execute falls back to the "elvomex" configuration section.
        /// </summary>
        internal APIClient() : this(null)
        {
        }

        internal APIClient(string apiKey)
        {
            this.apiKey = apiKey;
            this.Query = new Dictionary<string, string>();
        }

        internal string HttpMethod { get; set; }
        internal string Resource { get; set; }
        internal string Parameter { get; set; }
        internal Dictionary<string, string> Query { get; set; }
        internal object Body { get; set; }

        /// <summary>
        /// Read on every access; the result is null when no "elvomex" section is declared.
        /// </summary>
        private ElvomexConfigurationSection Config
        {
            get
            {
                return System.Configuration.ConfigurationManager.GetSection("elvomex") as ElvomexConfigurationSection;
            }
        }

        internal void Execute()
        {
            this.Execute<object>();
        }

        internal T Execute<T>()
        {
            // Fails only when both sources are missing; with a section present and a null key, the
            // configured key is used.
            if (this.Config == null && String.IsNullOrEmpty(apiKey)) {
                throw new ArgumentNullException("apiKey", "You must provide an API Key or use Elvomex Configuration Section in web/application configuration file");
            }

            // The key sits right after the base, then resource and parameter as path segments,
            // then the query. Example: key k1, Resource "search", Query {term: "a b"} gives base +
            // "k1/search?&term=a+b"; every pair starts with "&", values are URL-encoded and keys
            // are not.
            string url = 
                String.Format("{0}{1}{2}{3}{4}"
                , this.Config == null ? apiUrl : (this.Config.Api.Url.EndsWith("/") ? this.Config.Api.Url : this.Config.Api.Url + "/")
                , apiKey ?? this.Config.Api.Key
                , this.Resource == null ? String.Empty : "/" + this.Resource
                , this.Parameter == null ? String.Empty : "/" + this.Parameter
                , this.Query == null || this.Query.Count == 0 ? String.Empty : "?" + this.Query
                    .Select(kvp => String.Format("&{0}={1}", kvp.Key, HttpUtility.UrlEncode(kvp.Value)))
                    .Aggregate((q1, q2) => q1 + q2));

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            WebResponse response = null;
            ElvomexException exception = null;
            Exception error = null;
            T result = default(T);

            try
            {
                WebRequest request = WebRequest.Create(url);
                request.ContentType = "application/json; charset=utf-8";
                request.Method = this.HttpMethod;

                if (this.Body != null)
                {
                    // ContentLength is the UTF-8 byte count, which matches what StreamWriter
                    // writes, since its default encoding is UTF-8 without a byte-order mark.
                    string json = serializer.Serialize(this.Body);
                    byte[] bytes = Encoding.UTF8.GetBytes(json);
                    request.ContentLength = bytes.Length;
                    StreamWriter requestWriter = new StreamWriter(request.GetRequestStream());
                    requestWriter.Write(json);
                    // Closing the writer closes the request stream, finishing the body before
                    // GetResponse is called.
                    requestWriter.Close();
                }

                string responseString = null;

                response = request.GetResponse();
                Stream responseStream = response.GetResponseStream();
                StreamReader responseReader = new StreamReader(responseStream);
                responseString = responseReader.ReadToEnd();
                responseReader.Close();
                responseStream.Close();
                // For the non-generic Execute, T is object and the parsed value is discarded.
                result = serializer.Deserialize<T>(responseString);
            }
            catch (WebException wex)
            {
                // A response here means the server answered with an error status; with no response
                // the request never completed, so the original exception is kept.
                response = wex.Response;
                if (response == null)
                {
                    error = wex;
                }
                else
                {
                    Stream responseStream = response.GetResponseStream();
                    StreamReader responseReader = new StreamReader(responseStream);
                    string json = responseReader.ReadToEnd();
                    responseReader.Close();
                    responseStream.Close();
                    exception = new ElvomexException(json);
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                // Runs after success and after error responses alike, releasing the connection
                // before any exception is thrown below.
                if (response != null)
                {
                    response.Close();
                }
            }

            if (error != null)
            {
                throw error;
            }

            // A service error reaches the caller as ElvomexException with the raw response body
            // as its message.
            if (exception != null)
            {
                throw exception;
            }

            return result;
        }
    }
}
