// Stand-in for Caliburn.Micro 1.x: the members this product calls.
using System.Windows.Threading;

namespace Caliburn.Micro
{
    /// <summary>Runs actions on the UI thread once a dispatcher is set; before that, inline.</summary>
    public static class Execute
    {
        private static System.Action<System.Action> fExecutor = action => action();

        public static void InitializeWithDispatcher()
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            fExecutor = action =>
            {
                if (dispatcher.CheckAccess())
                    action();
                else
                    dispatcher.Invoke(action);
            };
        }

        public static void OnUIThread(this System.Action action)
        {
            fExecutor(action);
        }
    }
}
