// Stand-in for the Calibration Master web API that the DXShieldCalMaster* classes of selmedex call at
// Selmedex.CalMasterSettings.BaseAddress. It listens on 127.0.0.1 on a free port (BaseAddress) and answers
// from its own user store:
//   POST /Account/RegisterExternally  registers the user: 200; 400 when a field the registration model
//        requires is missing, the password is not 6 to 100 characters, or the user name or e-mail is taken;
//   POST /Account/Validate            200 for a registered user name or e-mail address (both callers send it as
//        UserName) with its password, else 401;
//   POST /Account/ForgotDetailsExternal  200 for a registered e-mail (the reset link would go there), else 404;
//   GET  /CalibrationCreditPurchases/GetPurchases?userName=  the user's credit balance as a bare JSON integer,
//        404 for an unknown user.
// A new user's balance is 0 (unpaid); only SetCredits, called by a test, changes it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace CalMasterStandIn
{
    public class CalMasterServer : IDisposable
    {
        class User
        {
            public string Email;
            public string UserName;
            public string Password;
            public int Credits;
        }

        readonly HttpListener listener = new HttpListener();
        readonly List<User> users = new List<User>();

        /// <summary>Starts listening on a free port of 127.0.0.1.</summary>
        public CalMasterServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            BaseAddress = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseAddress);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string BaseAddress { get; }

        /// <summary>Sets the credit balance of a registered user.</summary>
        public void SetCredits(string userName, int credits)
        {
            lock (users)
            {
                users.Find(u => u.UserName == userName).Credits = credits;
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    lock (users)
                    {
                        Answer(context.Request, context.Response);
                    }
                }
                catch (Exception)
                {
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            if (request.HttpMethod == "GET" && path == "/CalibrationCreditPurchases/GetPurchases")
            {
                User user = users.Find(u => u.UserName == request.QueryString["userName"]);
                if (user == null)
                {
                    response.StatusCode = 404;
                    return;
                }
                byte[] body = Encoding.UTF8.GetBytes(user.Credits.ToString());
                response.ContentType = "application/json; charset=utf-8";
                response.OutputStream.Write(body, 0, body.Length);
                return;
            }

            response.StatusCode = 404;
            if (request.HttpMethod != "POST")
            {
                return;
            }

            JObject model = JObject.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
            string email = (string)model["Email"];
            string userName = (string)model["UserName"];
            string password = (string)model["Password"];
            switch (path)
            {
                case "/Account/RegisterExternally":
                    bool complete = true;
                    foreach (string field in new[] { "Email", "FirstName", "LastName", "UserName", "Company", "Password" })
                    {
                        complete &= !string.IsNullOrEmpty((string)model[field]);
                    }
                    if (!complete || password.Length < 6 || password.Length > 100 || !email.Contains("@")
                        || users.Exists(u => u.UserName == userName || u.Email == email))
                    {
                        response.StatusCode = 400;
                        return;
                    }
                    users.Add(new User() { Email = email, UserName = userName, Password = password });
                    response.StatusCode = 200;
                    break;

                case "/Account/Validate":
                    response.StatusCode = users.Exists(u => (u.UserName == userName || u.Email == userName) && u.Password == password) ? 200 : 401;
                    break;

                case "/Account/ForgotDetailsExternal":
                    response.StatusCode = !string.IsNullOrEmpty(email) && users.Exists(u => u.Email == email) ? 200 : 404;
                    break;
            }
        }
    }
}
