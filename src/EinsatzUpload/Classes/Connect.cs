/*
 * Uploads one operation to a remote service as an authenticated JSON POST and turns every outcome
 * into a true or false result instead of an exception. The base address comes from an environment
 * variable with a fixed fallback.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using EinsatzUpload.Model;
using Newtonsoft.Json;

namespace EinsatzUpload
{
    public static class Connect
    {
        public static readonly string ConnectServiceUrl = Environment.GetEnvironmentVariable("CONNECT_SERVICE_URL") ?? "https://connectapi.vendor.example";

        static Connect()
        {
            // Runs once before the class is first used, so the TLS 1.2 setting is in place before
            // any upload.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
        }

        public static async Task<bool> ConnectUpload(string AccessToken, OperationModel model, OperationModel.UpdateStrategy updateStrategy)
        {
            try
            {

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(ConnectServiceUrl);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    // The enum is formatted by name, so ByNumber gives ?UpdateStrategy=ByNumber.
                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, $"interfaces/public/operation?UpdateStrategy={updateStrategy}");
                    httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("bearer", AccessToken);

                    string requestJson = JsonConvert.SerializeObject(model);

                    httpRequestMessage.Content = new StringContent(requestJson, Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.SendAsync(httpRequestMessage);
                    // A non-success status throws here and the catch below turns it into false;
                    // the body read next is discarded.
                    response.EnsureSuccessStatusCode();
                    await response.Content.ReadAsStringAsync();

                    return true;
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc);
                return false;
            }
        }
    }
}
