// Stand-in for the Async CTP's AsyncCtpLibrary (System.Threading.Tasks.TaskEx), which is not
// published as a package. Each member hands on to the framework's Task of .NET 4.5 and later.
using System.Runtime.CompilerServices;

namespace System.Threading.Tasks
{
    /// <summary>
    /// The Async CTP's task helpers, over Task.
    /// </summary>
    public static class TaskEx
    {
        public static Task Run(Action action)
        {
            return Task.Run(action);
        }

        public static Task<TResult> Run<TResult>(Func<TResult> function)
        {
            return Task.Run(function);
        }

        public static Task Delay(int millisecondsDelay)
        {
            return Task.Delay(millisecondsDelay);
        }

        public static Task Delay(TimeSpan delay)
        {
            return Task.Delay(delay);
        }

        public static YieldAwaitable Yield()
        {
            return Task.Yield();
        }
    }
}
