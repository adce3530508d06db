// RegistrationHub: a stand-in for the product's online registration hub (www.evribex.jp, TCP port 53021),
// used by the tests and runs of BrataBexAdmin (SendDnsRequest). Not part of the product.
// It always refuses: it makes no key and no signature.
// Usage: mono RegistrationHub.exe [port]   (default 53021; listens on 127.0.0.1 only)
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

class RegistrationHub
{
    const string Refusal = "TEXT\tREFUSED\nMATCH\tRegistration refused: this hub stand-in accepts no registration.\nEND\t";

    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 53021;
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + port);
        Console.Out.Flush();
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            Thread t = new Thread(() => Serve(client));
            t.IsBackground = true;
            t.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        try
        {
            using (client)
            {
                NetworkStream s = client.GetStream();
                Console.WriteLine("request: " + ReadRequest(client, s));
                Console.Out.Flush();
                byte[] answer = Encoding.ASCII.GetBytes(Refusal);
                s.Write(answer, 0, answer.Length);
                s.Flush();
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e.Message);
        }
    }

    // The client sends one line (without a newline) and then waits for the answer: read until a
    // newline, the end of the stream, or a pause of half a second after the first bytes.
    static string ReadRequest(TcpClient client, NetworkStream s)
    {
        MemoryStream request = new MemoryStream();
        byte[] buf = new byte[4096];
        int wait = 10000000; // microseconds, for the first bytes
        while (client.Client.Poll(wait, SelectMode.SelectRead))
        {
            int n = s.Read(buf, 0, buf.Length);
            if (n <= 0) break;
            request.Write(buf, 0, n);
            if (Array.IndexOf(buf, (byte)'\n', 0, n) >= 0) break;
            wait = 500000;
        }
        return Encoding.ASCII.GetString(request.ToArray()).TrimEnd('\r', '\n');
    }
}
