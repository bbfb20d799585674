using Autodesk.Revit.UI;

namespace elletor.core
{
    /// <summary>
    /// Base of the add-in's external events: Raise keeps the arguments and asks Revit to run
    /// Execute with them in the API context.
    /// </summary>
    public abstract class ExternalEventWrapper<T> : IExternalEventHandler
    {
        private readonly ExternalEvent externalEvent;
        private T args;

        protected ExternalEventWrapper()
        {
            externalEvent = ExternalEvent.Create(this);
        }

        public void Raise(T args)
        {
            this.args = args;
            externalEvent.Raise();
        }

        public void Execute(UIApplication app)
        {
            Execute(app, args);
        }

        public abstract void Execute(UIApplication app, T args);

        public string GetName()
        {
            return GetType().Name;
        }
    }
}
