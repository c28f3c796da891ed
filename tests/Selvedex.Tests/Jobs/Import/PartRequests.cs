using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace Selvedex.Tests.Jobs.Import
{
    /// <summary>
    /// Watches the app's zip-part requests (HttpClient's diagnostic events, raised before a request
    /// goes out) and keeps the id and part index of each. A chosen attempt is sent to part -1,
    /// which the server does not have, so that attempt fails as a lost part would.
    /// </summary>
    internal sealed class PartRequests : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>, IDisposable
    {
        private readonly string _route;
        private readonly Func<Guid, int, int, bool> _fail;
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        private readonly List<(Guid Id, int Part)> _requests = new List<(Guid Id, int Part)>();

        /// <param name="route">The route's last segment, e.g. DownloadZipPackagePart.</param>
        /// <param name="fail">Given the id, the part index and the attempt at that part (from 1), whether this attempt fails.</param>
        public PartRequests(string route, Func<Guid, int, int, bool> fail = null)
        {
            _route = "/" + route;
            _fail = fail;
            _subscriptions.Add(DiagnosticListener.AllListeners.Subscribe(this));
        }

        public List<(Guid Id, int Part)> Requests
        {
            get
            {
                lock (_requests)
                    return _requests.ToList();
            }
        }

        public List<int> PartsOf(Guid id) => Requests.Where(r => r.Id == id).Select(r => r.Part).ToList();

        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                lock (_subscriptions)
                    _subscriptions.Add(listener.Subscribe(this));
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key != "System.Net.Http.Request")
                return;
            var request = (HttpRequestMessage)e.Value.GetType().GetProperty("Request").GetValue(e.Value);
            if (!request.RequestUri.AbsolutePath.EndsWith(_route))
                return;
            var id = Guid.Parse(Regex.Match(request.RequestUri.Query, "[0-9a-f]{8}-[0-9a-f-]{27}").Value);
            var part = int.Parse(Regex.Match(request.RequestUri.Query, @"partIndex=(\d+)").Groups[1].Value);
            int attempt;
            lock (_requests)
            {
                _requests.Add((id, part));
                attempt = _requests.Count(r => r == (id, part));
            }
            if (_fail?.Invoke(id, part, attempt) == true)
                request.RequestUri = new Uri(Regex.Replace(request.RequestUri.AbsoluteUri, @"partIndex=\d+", "partIndex=-1"));
        }

        void IObserver<DiagnosticListener>.OnCompleted() { }

        void IObserver<DiagnosticListener>.OnError(Exception error) { }

        void IObserver<KeyValuePair<string, object>>.OnCompleted() { }

        void IObserver<KeyValuePair<string, object>>.OnError(Exception error) { }

        public void Dispose()
        {
            lock (_subscriptions)
                _subscriptions.ForEach(s => s.Dispose());
        }
    }
}
