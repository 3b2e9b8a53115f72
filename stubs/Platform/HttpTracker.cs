// Stand-in for a phone's network activity indicator: counts HTTP requests in flight as pending work on the main loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;

namespace HeadlessForms
{
    /// <summary>
    /// Listens to HttpClient's diagnostic events so the main loop does not count as settled while a request is in flight.
    /// </summary>
    class HttpTracker : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        readonly MainLoop _loop;
        readonly ConcurrentDictionary<object, bool> _inFlight = new ConcurrentDictionary<object, bool>();

        public HttpTracker(MainLoop loop)
        {
            _loop = loop;
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut"));
        }

        public void OnNext(KeyValuePair<string, object> value)
        {
            var request = value.Value?.GetType().GetProperty("Request")?.GetValue(value.Value);
            if (request == null)
                return;
            if (value.Key == "System.Net.Http.HttpRequestOut.Start")
            {
                if (_inFlight.TryAdd(request, true))
                    _loop.OperationStarted();
            }
            else if (value.Key == "System.Net.Http.HttpRequestOut.Stop")
            {
                // Completed on the loop, after the response's own continuations have had a chance to be posted.
                if (_inFlight.TryRemove(request, out _))
                    _loop.Post(_ => _loop.OperationCompleted(), null);
            }
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }
}
