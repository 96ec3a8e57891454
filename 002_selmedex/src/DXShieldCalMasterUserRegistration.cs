using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Selmedex.Models;

namespace Selmedex
{
    public class DXShieldCalMasterUserRegistration
    {
        HttpClient client = new HttpClient();

        HttpResponseMessage responseMessage = null;

        public HttpResponseMessage ResponseMessage
        {
            get => responseMessage;
        }


        /// <summary>
        /// Sends request to server to validate email address which after a successful validation
        /// will prompt the server to generate a one-off registration link and sends it via email to
        /// the end user for completion of registration.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<HttpResponseMessage> RegisterUserAsync(EndUserRegistrationModel model)
        {
            // A status code outside 2xx throws HttpRequestException. RunAsync catches it and
            // leaves ResponseMessage null.
            HttpResponseMessage response = await client.PostAsJsonAsync("/Account/RegisterExternally", model);
            response.EnsureSuccessStatusCode();

            return response;
        }

        /// <summary>
        /// ResponseMessage stays null until the request succeeds, and also stays null on any
        /// failure. BaseAddress can be set only before the first request, so a second call on the
        /// same instance throws; that error is caught and logged.
        /// </summary>
        public async Task RunAsync(string email,
                                   string firstName,
                                   string lastName,
                                   string userName,
                                   string company,
                                   string addressLine1,
                                   string addressLine2,
                                   string addressLine3,
                                   string country,
                                   string password)
        {
            client.BaseAddress = new Uri(CalMasterSettings.BaseAddress); // Calibration Master
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            try
            {
                // Create model for passing to server-side api
                EndUserRegistrationModel model = new EndUserRegistrationModel()
                {
                    Email = email,
                    FirstName = firstName,
                    LastName = lastName,
                    UserName = userName,
                    Company = company,
                    AddressLine1 = addressLine1,
                    AddressLine2 = addressLine2,
                    AddressLine3 = addressLine3,
                    Country = country,
                    Password = password
                };


                // Send request to server - Calibration Master api may then send email via the mail server
                responseMessage = await RegisterUserAsync(model);
                // ResponseMessage is polled for the response
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
