// Stand-in for the DX Manager Shield SOAP client (the generated proxy DxApi and its types), of which
// 002_selmedex/src/DXManagerShield/Reference.cs keeps only the enums and delegates. It is compiled into
// selmedex beside Reference.cs and holds only the members ManagerWindowViewModel and Employee use. The
// service behind it is a local folder (DxApi.Folder): accounts.txt ("user;password" lines) and
// employees.txt ("objectId;first name;last name" lines) are read from it, and an uploaded log is stored
// under logs\<employee objectId>\<file name>. Authenticate with a listed account puts a session cookie for
// Url into the CookieContainer; GetEmployees and ImportSafetyLog need that cookie, else they fail as the
// service would (SoapException).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Web.Services.Protocols;

namespace selmedex.DXManagerShield
{
    public partial class DxApi
    {
        const string SessionCookie = "DxApiSession";

        static readonly HashSet<string> sessions = new HashSet<string>();

        /// <summary>The folder that holds the service's accounts, employees and uploaded logs.</summary>
        public static string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "selmedex", "DxManager");

        public CookieContainer CookieContainer { get; set; }

        public string Url { get; set; }

        public bool Authenticate(string user, string password)
        {
            foreach (string[] account in ReadList("accounts.txt"))
            {
                if (account.Length >= 2 && account[0] == user && account[1] == password)
                {
                    string session = Guid.NewGuid().ToString("N");
                    lock (sessions)
                    {
                        sessions.Add(session);
                    }
                    CookieContainer.Add(new Uri(Url), new Cookie(SessionCookie, session));
                    return true;
                }
            }
            return false;
        }

        public ApiEmployee[] GetEmployees()
        {
            CheckSession();
            List<ApiEmployee> employees = new List<ApiEmployee>();
            foreach (string[] employee in ReadList("employees.txt"))
            {
                if (employee.Length >= 3)
                {
                    employees.Add(new ApiEmployee() { ObjectId = new Guid(employee[0]), FirstName = employee[1], LastName = employee[2] });
                }
            }
            return employees.ToArray();
        }

        public ApiStatusHandler ImportSafetyLog(string fileName, byte[] content, Guid? employeeObjectId)
        {
            CheckSession();
            if (!Array.Exists(GetEmployees(), e => e.ObjectId == employeeObjectId))
            {
                return new ApiStatusHandler() { StatusCode = ApiStatusCode.WrongEmployeeKey, StatusLevel = ApiStatusLevel.Error };
            }
            string folder = Path.Combine(Folder, "logs", employeeObjectId.ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(fileName)), content);
            return new ApiStatusHandler() { StatusCode = ApiStatusCode.SuccessfullySaved, StatusLevel = ApiStatusLevel.Info };
        }

        void CheckSession()
        {
            Cookie cookie = CookieContainer?.GetCookies(new Uri(Url))[SessionCookie];
            lock (sessions)
            {
                if (cookie == null || !sessions.Contains(cookie.Value))
                {
                    throw new SoapException("Not authenticated", SoapException.ClientFaultCode);
                }
            }
        }

        static List<string[]> ReadList(string name)
        {
            List<string[]> entries = new List<string[]>();
            string path = Path.Combine(Folder, name);
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    entries.Add(line.Split(';'));
                }
            }
            return entries;
        }
    }

    public partial class ApiEmployee
    {
        public Guid ObjectId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }
    }

    public partial class ApiStatusHandler
    {
        public ApiStatusCode StatusCode { get; set; }

        public ApiStatusLevel StatusLevel { get; set; }
    }

    public partial class AuthenticateCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal AuthenticateCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
        {
        }
    }

    public partial class ImportSafetyLogCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal ImportSafetyLogCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
        {
        }
    }

    public partial class GetEmployeesCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal GetEmployeesCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
        {
        }
    }

    public partial class LogOutCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal LogOutCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
        {
        }
    }
}
