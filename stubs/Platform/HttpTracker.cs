// Stand-in for a phone's network activity indicator: counts HTTP requests in flight as pending work on the main loop.
using System.Diagnostics.Tracing;

namespace HeadlessForms
{
    /// <summary>
    /// Listens to HttpClient's own events so the main loop does not count as settled while a request is in flight.
    /// A request ends when HttpClient has read the whole response, not when its headers have come.
    /// </summary>
    class HttpTracker : EventListener
    {
        readonly MainLoop _loop;

        public HttpTracker(MainLoop loop)
        {
            _loop = loop;
        }

        protected override void OnEventSourceCreated(EventSource source)
        {
            if (source.Name == "System.Net.Http")
                EnableEvents(source, EventLevel.Informational);
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            var loop = _loop;
            if (loop == null)
                return;
            if (e.EventName == "RequestStart")
                loop.OperationStarted();
            // Completed on the loop, after the response's own continuations have had a chance to be posted.
            else if (e.EventName == "RequestStop")
                loop.Post(_ => loop.OperationCompleted(), null);
        }
    }
}
