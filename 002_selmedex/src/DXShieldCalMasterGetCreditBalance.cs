/*
 * Asks the calibration server for a user's credit balance over HTTP. RunAsync sets the base
 * address and a JSON Accept header. GetBalanceAsync then sends a GET with the user name in the
 * query string and reads the body as an int. RunAsync returns no result; callers read
 * ResponseMessage and NumberOfCredits afterwards.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Selmedex.Models;

namespace Selmedex
{
    public class DXShieldCalMasterGetCreditBalance
    {
        HttpClient client = new HttpClient();
        HttpResponseMessage responseMessage = null;

        public HttpResponseMessage ResponseMessage
        {
            get => responseMessage;
        }

        int numberOfCredits = 0;
        public int NumberOfCredits
        {
            get => numberOfCredits;
        }

        public async Task<HttpResponseMessage> GetBalanceAsync(CalibrationCreditPurchaseModel model)
        {
            HttpResponseMessage response = await client.GetAsync("/CalibrationCreditPurchases/GetPurchases?userName=" + model.UserName);
            response.EnsureSuccessStatusCode();

            // This line is reached only after a success status, so NumberOfCredits keeps its
            // previous value (0 at first) when the request fails.
            numberOfCredits = await response.Content.ReadAsAsync<int>();

            return response;
        }

        public async Task RunAsync(string username)
        {
            client.BaseAddress = new Uri(CalMasterSettings.BaseAddress); // Calibration Master
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            try
            {
                // Create model for passing to server-side api
                CalibrationCreditPurchaseModel model = new CalibrationCreditPurchaseModel()
                {
                    UserName = username
                };


                // Send request to server
                responseMessage = await GetBalanceAsync(model);
                // ResponseMessage is polled for the response
            }
            catch (Exception e)
            {
                // Failures are only logged, and ResponseMessage keeps its earlier value, which is
                // null on a first call.
                Console.WriteLine(e.Message);
            }
        }
    }
}
