// Stand-in for Caliburn.Micro 1.x: the members this product calls.
using System;

namespace Caliburn.Micro
{
    /// <summary>Service location; the bootstrapper sets GetInstance to its container.</summary>
    public static class IoC
    {
        public static Func<Type, string, object> GetInstance = (type, key) =>
        {
            throw new InvalidOperationException("IoC is not initialized.");
        };

        public static T Get<T>()
        {
            return (T)GetInstance(typeof(T), null);
        }
    }

    public interface ILog
    {
        void Info(string format, params object[] args);
        void Warn(string format, params object[] args);
        void Error(Exception exception);
    }
}
