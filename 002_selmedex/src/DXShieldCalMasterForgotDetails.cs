using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Selmedex.Models;

namespace Selmedex
{
    public class DXShieldCalMasterForgotDetails
    {
        HttpClient client = new HttpClient();

        HttpResponseMessage responseMessage = null;

        public HttpResponseMessage ResponseMessage
        {
            get => responseMessage;
        }


        /// <summary>
        /// A status code outside 2xx throws. The caller logs the error and ResponseMessage stays
        /// null.
        /// </summary>
        public async Task<HttpResponseMessage> SendForgotDetailsAsync(ForgotDetailsModel model)
        {
            HttpResponseMessage response = await client.PostAsJsonAsync("/Account/ForgotDetailsExternal", model);
            response.EnsureSuccessStatusCode();

            return response;
        }


        /// <summary>
        /// Works like the registration request: poll ResponseMessage, and only one call can be made
        /// per instance because BaseAddress is set here.
        /// </summary>
        public async Task RunAsync(string emailAddress)
        {
            client.BaseAddress = new Uri(CalMasterSettings.BaseAddress); // Calibration Master
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            try
            {
                // Create model for passing to server-side api
                ForgotDetailsModel model = new ForgotDetailsModel()
                {
                    Email = emailAddress
                };


                // Send request to server - Calibration Master api may then send email via the mail server
                responseMessage = await SendForgotDetailsAsync(model);
                // ResponseMessage is polled for the response
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
