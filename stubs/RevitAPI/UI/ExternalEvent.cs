// Stand-in for Revit's API (ExternalEvent, IExternalEventHandler): Raise runs the handler at once,
// synchronously, with UIApplication.Current. As in Revit, an exception thrown by the handler does
// not reach the code that raised the event: it is written to standard error and kept.
using System;

namespace Autodesk.Revit.UI
{
    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public enum ExternalEventRequest { Accepted = 0, Pending = 1, Denied = 2, TimedOut = 3 }

    public class ExternalEvent : IDisposable
    {
        private IExternalEventHandler handler;

        private ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) =>
            new ExternalEvent(handler ?? throw new ArgumentNullException(nameof(handler)));

        public bool IsPending => false;

        public ExternalEventRequest Raise()
        {
            if (handler == null) return ExternalEventRequest.Denied;
            var app = UIApplication.Current ?? throw new InvalidOperationException("Revit stand-in: no UIApplication to run the external event with; construct one first.");
            try { handler.Execute(app); }
            catch (Exception e)
            {
                LastHandlerException = e;
                Console.Error.WriteLine($"[ExternalEvent] {handler.GetName()}: {e}");
            }
            return ExternalEventRequest.Accepted;
        }

        public void Dispose() { handler = null; }

        /// <summary>The last exception an external event handler threw (a stand-in member; tests may reset it).</summary>
        public static Exception LastHandlerException { get; set; }
    }
}
