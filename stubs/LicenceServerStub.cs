// Stand-in for the vendor's licence server, which can't be had here. It never issues a licence:
// every request is answered with nothing after "&&&", so Variables.SendRequest returns an empty
// licence.
using System;
using System.IO;
using System.Net;

namespace stubs
{
    public class LicenceServerStub
    {
        HttpListener _listener = new HttpListener();
        Action<string> _log;

        public LicenceServerStub(string prefix, Action<string> log)
        {
            _listener.Prefixes.Add(prefix);
            _log = log;
        }

        public void Run()
        {
            _listener.Start();
            while (true)
            {
                HttpListenerContext context = _listener.GetContext();
                using (StreamReader reader = new StreamReader(context.Request.InputStream))
                {
                    _log("licence request " + reader.ReadToEnd() + " refused");
                }
                context.Response.StatusDescription = "REFUSED&&&";
                context.Response.Close();
            }
        }
    }
}
