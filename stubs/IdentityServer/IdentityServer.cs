// Stand-in for the identity server that BridaFenForm talks to, which can't be had here. It serves
// /authn, /verify and /reset for the users in a text file and writes password changes back to it.
// Usage: mono IdentityServer.exe PREFIX USERSFILE, e.g. http://localhost:8085/ users.txt, where each
// line of the users file is: name, second factor required ("true"/"false"), code, password.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;

namespace BridaFen.Stubs
{
    public class IdentityServer
    {
        public class Request
        {
            public string username = "";
            public string stateToken = "";
            public string passCode = "";
            public string newPassword = "";
        }

        private static Dictionary<string, string[]> users;
        private static readonly Dictionary<string, string> userByStateToken = new Dictionary<string, string>();
        private static readonly JavaScriptSerializer serializer = new JavaScriptSerializer();

        public static void Main(string[] args)
        {
            users = File.ReadAllLines(args[1]).Where(line => line.Trim().Length > 0)
                .Select(line => line.Trim().Split(new[] { ' ' }, 4)).ToDictionary(user => user[0]);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("listening on " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                using (StreamReader reader = new StreamReader(context.Request.InputStream))
                using (StreamWriter writer = new StreamWriter(context.Response.OutputStream))
                {
                    object answer = answerRequest(context.Request.Url.AbsolutePath, serializer.Deserialize<Request>(reader.ReadToEnd()) ?? new Request(), args[1]);
                    context.Response.StatusCode = answer as int? ?? 200;
                    Console.WriteLine(context.Request.Url.AbsolutePath + " " + (context.Request.UserAgent ?? "-") + " " + context.Response.StatusCode);
                    writer.Write(answer is int ? "{}" : serializer.Serialize(answer));
                }
            }
        }

        /// <summary>
        /// The JSON object to answer, or an error status code.
        /// </summary>
        private static object answerRequest(string path, Request request, string usersFile)
        {
            string[] user;
            string owner;
            switch (path)
            {
                case "/authn":
                    if (!users.TryGetValue(request.username, out user))
                    {
                        return 404;
                    }
                    if (user[1] != "true")
                    {
                        return new { stateToken = "SUCCESS" };
                    }
                    string stateToken = Guid.NewGuid().ToString("N");
                    userByStateToken[stateToken] = user[0];
                    return new { stateToken };
                case "/verify":
                    if (!userByStateToken.TryGetValue(request.stateToken, out owner) || users[owner][2] != request.passCode)
                    {
                        return 401;
                    }
                    userByStateToken.Remove(request.stateToken);
                    return new { status = "SUCCESS" };
                case "/reset":
                    if (!users.TryGetValue(request.username, out user) || user[2] != request.passCode || request.newPassword.Length == 0)
                    {
                        return 401;
                    }
                    user[3] = request.newPassword;
                    File.WriteAllLines(usersFile, users.Values.Select(line => string.Join(" ", line)));
                    return new { status = "SUCCESS" };
                default:
                    return 404;
            }
        }
    }
}
