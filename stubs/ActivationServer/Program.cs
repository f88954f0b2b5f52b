// Stand-in for the vendor's activation server, which cannot be had. It is a licence server, so
// this stand-in always refuses: every request is answered with 0, whatever email it names.
// Usage: dotnet run --project stubs/ActivationServer [port]   (5080 by default, on localhost)
using System;
using System.Net;
using System.Text;

int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
HttpListener listener = new HttpListener();
listener.Prefixes.Add("http://localhost:" + port + "/");
listener.Start();
Console.WriteLine("Activation server stand-in listening on http://localhost:" + port + "/ (always answers 0)");
while (true)
{
    HttpListenerContext context = listener.GetContext();
    byte[] answer = Encoding.ASCII.GetBytes("0");
    context.Response.ContentLength64 = answer.Length;
    context.Response.OutputStream.Write(answer, 0, answer.Length);
    context.Response.Close();
}
