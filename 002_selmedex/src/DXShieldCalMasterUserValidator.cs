/*
 * Checks a username and password against a remote account service by posting them as JSON.
 * RunAsync sets up the shared client, builds the model and calls ValidateUserAsync. Only a
 * successful reply is kept in responseMessage, which ResponseMessage exposes. Any failure is
 * written to the console and leaves the stored response as it was.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Selmedex.Models;

namespace Selmedex
{
    public class DXShieldCalMasterUserValidator
    {
        HttpClient client = new HttpClient();
        /// <summary>
        /// Stays null until a call succeeds, because a failed call is caught before this is
        /// assigned.
        /// </summary>
        HttpResponseMessage responseMessage = null;

        public HttpResponseMessage ResponseMessage => responseMessage;

        public async Task<HttpResponseMessage> ValidateUserAsync(UserValidationModel model)
        {
            // HTTP POST
            HttpResponseMessage response = await client.PostAsJsonAsync(
                "/Account/Validate", model);
            // Throws on any non-success status, so callers only ever get back a successful
            // response.
            response.EnsureSuccessStatusCode();

            return response;
        }

        public async Task RunAsync(string username, string password)
        {
            // Must be set before the post so that the relative "/Account/Validate" path resolves
            // against it.
            client.BaseAddress = new Uri(CalMasterSettings.BaseAddress);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            try
            {
                UserValidationModel model = new UserValidationModel();
                model.UserName = username;
                model.Password = password;

                responseMessage = await ValidateUserAsync(model);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
