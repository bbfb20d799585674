using System;
using System.Threading.Tasks;
using Autodesk.Revit.UI;

namespace elletor.core
{
    /// <summary>
    /// Runs a function in Revit's API context through an external event and completes with its
    /// result, so window code can await model work.
    /// </summary>
    public class RevitTask
    {
        private readonly RunFunctionEvent runFunctionEvent = new RunFunctionEvent();

        public Task<T> Run<T>(Func<UIApplication, T> function)
        {
            var completion = new TaskCompletionSource<T>();
            runFunctionEvent.Raise(app =>
            {
                try
                {
                    completion.SetResult(function(app));
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            });
            return completion.Task;
        }

        private class RunFunctionEvent : ExternalEventWrapper<Action<UIApplication>>
        {
            public override void Execute(UIApplication app, Action<UIApplication> args)
            {
                args(app);
            }
        }
    }
}
