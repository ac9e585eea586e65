// Stand-in for aviationweather.gov's METAR data server (the address WeatherSystem downloads live weather from).
// A small HTTP server on 127.0.0.1 that answers a request for ?stationString=ICAO with the data server's XML
// response holding the METAR entries of that station, taken from an XML file in the same format given to it.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

public sealed class MetarServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly string metarFile;

    public int Port { get; }

    /// <summary>Address to give WeatherSystem.MetarDataAddress; {icao} is replaced by the station asked for.</summary>
    public string Address => $"http://127.0.0.1:{Port}/metar?dataSource=metars&requestType=retrieve&format=xml&stationString={{icao}}";

    private MetarServer(string metarFile, int port)
    {
        this.metarFile = metarFile;
        Port = port == 0 ? FreePort() : port;
        listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        listener.Start();
        Task.Run(Serve);
    }

    /// <summary>Starts serving the METAR entries of the given file (a data server response: response/data/METAR).</summary>
    public static MetarServer Start(string metarFile, int port = 0) => new MetarServer(metarFile, port);

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }

            string icao = context.Request.QueryString["stationString"] ?? "";
            byte[] body = Encoding.UTF8.GetBytes(Response(icao));
            context.Response.ContentType = "text/xml";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    /// <summary>The response for one station: the file's METAR entries whose station_id is the ICAO asked for.</summary>
    public string Response(string icao)
    {
        var metars = XDocument.Load(metarFile).Descendants("METAR")
            .Where(m => string.Equals((string)m.Element("station_id"), icao, StringComparison.OrdinalIgnoreCase))
            .ToList();
        var response = new XElement("response",
            new XElement("request_index", 0),
            new XElement("data", new XAttribute("num_results", metars.Count), metars));
        return response.ToString();
    }

    public void Dispose()
    {
        listener.Stop();
        listener.Close();
    }
}
