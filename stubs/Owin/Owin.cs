// Stand-in for Owin, Microsoft.Owin and Microsoft.Owin.Hosting (Katana), which no registry here
// serves: the members Startup, ServiceHost, ApiOAuthProvider and AuktoriseraAttribute call. A host
// on System.Net.HttpListener that runs each request through the parts the Startup registers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin;

namespace Owin
{
    public interface IAppBuilder
    {
        /// <summary>Registers a part; each part gets the context and the rest of the pipeline.</summary>
        IAppBuilder Use(Func<OwinContext, Func<Task>, Task> middleware);
    }
}

namespace Microsoft.Owin
{
    public struct PathString
    {
        public PathString(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public struct QueryString
    {
        public QueryString(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    /// <summary>Headers or form fields: a name (any case) and its values.</summary>
    public class HeaderDictionary : Dictionary<string, string[]>
    {
        public HeaderDictionary() : base(StringComparer.OrdinalIgnoreCase) { }

        /// <summary>The values joined by ", ", or null.</summary>
        public string Get(string key) => TryGetValue(key, out var values) ? string.Join(", ", values) : null;
    }

    public interface IOwinContext
    {
        OwinRequest Request { get; }
        OwinResponse Response { get; }
        T Get<T>(string key);
        IOwinContext Set<T>(string key, T value);
    }

    public class OwinContext : IOwinContext
    {
        private readonly Dictionary<string, object> _environment = new Dictionary<string, object>();

        public OwinContext(OwinRequest request)
        {
            Request = request;
        }

        public OwinRequest Request { get; }
        public OwinResponse Response { get; } = new OwinResponse();

        public T Get<T>(string key) => _environment.TryGetValue(key, out var value) ? (T)value : default(T);

        public IOwinContext Set<T>(string key, T value)
        {
            _environment[key] = value;
            return this;
        }
    }

    public class OwinRequest
    {
        private HeaderDictionary _form;

        public string Method { get; set; }
        public Uri Uri { get; set; }
        /// <summary>
        /// Katana gives a PathString relative to the path base; here it is the whole absolute path
        /// as a plain string.
        /// </summary>
        public string Path => Uri.AbsolutePath;
        public QueryString QueryString => new QueryString(Uri.Query.TrimStart('?'));
        public HeaderDictionary Headers { get; } = new HeaderDictionary();
        public string RemoteIpAddress { get; set; }
        public Stream Body { get; set; }

        /// <summary>The url-encoded form of the body, read once.</summary>
        public async Task<HeaderDictionary> ReadFormAsync()
        {
            if (_form == null)
            {
                _form = new HeaderDictionary();
                var text = await new StreamReader(Body).ReadToEndAsync();
                var fields = HttpUtility.ParseQueryString(text);
                foreach (string key in fields.AllKeys.Where(k => k != null))
                    _form[key] = fields.GetValues(key);
            }
            return _form;
        }
    }

    public class OwinResponse
    {
        /// <summary>
        /// A part that writes a body without setting a status answers 404 here, whereas Katana's
        /// response status defaults to 200.
        /// </summary>
        public int StatusCode { get; set; } = 404;
        public string ReasonPhrase { get; set; }
        public HeaderDictionary Headers { get; } = new HeaderDictionary();
        /// <summary>
        /// The body is buffered and copied to the listener only after the whole pipeline returns,
        /// with Content-Length taken from it. In Katana, body writes go to the host's stream.
        /// </summary>
        public MemoryStream Body { get; } = new MemoryStream();
    }
}

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        /// <summary>
        /// Creates TStartup, calls its Configuration(IAppBuilder) and listens on url until disposed.
        /// </summary>
        public static IDisposable Start<TStartup>(string url)
        {
            var app = new AppBuilder();
            var startup = Activator.CreateInstance<TStartup>();
            typeof(TStartup).GetMethod("Configuration", new[] { typeof(global::Owin.IAppBuilder) }).Invoke(startup, new object[] { app });
            return new ListenerHost(url, app);
        }

        private class AppBuilder : global::Owin.IAppBuilder
        {
            private readonly List<Func<OwinContext, Func<Task>, Task>> _parts = new List<Func<OwinContext, Func<Task>, Task>>();

            public global::Owin.IAppBuilder Use(Func<OwinContext, Func<Task>, Task> middleware)
            {
                _parts.Add(middleware);
                return this;
            }

            public Task Invoke(OwinContext context, int index = 0)
            {
                if (index == _parts.Count)
                    return Task.FromResult(0);
                return _parts[index](context, () => Invoke(context, index + 1));
            }
        }

        private class ListenerHost : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly AppBuilder _app;

            public ListenerHost(string url, AppBuilder app)
            {
                _app = app;
                _listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
                _listener.Start();
                Task.Run(Listen);
            }

            private async Task Listen()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext http;
                    try
                    {
                        http = await _listener.GetContextAsync();
                    }
                    catch (Exception) when (!_listener.IsListening)
                    {
                        return;
                    }
                    var _ = Task.Run(() => Handle(http));
                }
            }

            private async Task Handle(HttpListenerContext http)
            {
                var request = new OwinRequest
                {
                    Method = http.Request.HttpMethod,
                    Uri = http.Request.Url,
                    RemoteIpAddress = http.Request.RemoteEndPoint.Address.ToString(),
                    Body = http.Request.InputStream
                };
                foreach (string key in http.Request.Headers.AllKeys)
                    request.Headers[key] = http.Request.Headers.GetValues(key);
                var context = new OwinContext(request);
                var response = http.Response;
                try
                {
                    await _app.Invoke(context);
                    response.StatusCode = context.Response.StatusCode;
                    if (context.Response.ReasonPhrase != null)
                        response.StatusDescription = context.Response.ReasonPhrase;
                    foreach (var header in context.Response.Headers)
                    {
                        if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                            response.ContentType = header.Value[0];
                        else if (!new[] { "Content-Length", "Transfer-Encoding", "Keep-Alive" }.Contains(header.Key, StringComparer.OrdinalIgnoreCase))
                            response.Headers.Add(header.Key, string.Join(", ", header.Value));
                    }
                    response.ContentLength64 = context.Response.Body.Length;
                    context.Response.Body.WriteTo(response.OutputStream);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    response.StatusCode = 500;
                }
                response.Close();
            }

            public void Dispose()
            {
                _listener.Stop();
                _listener.Close();
            }
        }
    }
}
