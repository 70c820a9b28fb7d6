// Stand-in for Caliburn.Micro 1.x: the members this product calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Caliburn.Micro
{
    public interface IHandle
    {
    }

    public interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);
        void Unsubscribe(object subscriber);
        void Publish(object message);
    }

    /// <summary>
    /// Hands each published message to every subscriber with an IHandle&lt;T&gt; whose T the message is assignable to,
    /// on the UI thread. Subscribers are held weakly: one that is collected drops out.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly List<Subscription> fSubscriptions = new List<Subscription>();

        public void Subscribe(object subscriber)
        {
            if (subscriber == null)
                throw new ArgumentNullException("subscriber");
            lock (fSubscriptions)
            {
                if (!fSubscriptions.Any(s => s.Target == subscriber))
                    fSubscriptions.Add(new Subscription(subscriber));
            }
        }

        public void Unsubscribe(object subscriber)
        {
            lock (fSubscriptions)
                fSubscriptions.RemoveAll(s => s.Target == subscriber);
        }

        public void Publish(object message)
        {
            if (message == null)
                throw new ArgumentNullException("message");
            Subscription[] subscriptions;
            lock (fSubscriptions)
                subscriptions = fSubscriptions.ToArray();
            Execute.OnUIThread(() =>
            {
                foreach (Subscription subscription in subscriptions)
                {
                    if (!subscription.Handle(message))
                    {
                        lock (fSubscriptions)
                            fSubscriptions.Remove(subscription);
                    }
                }
            });
        }

        private class Subscription
        {
            private readonly WeakReference fReference;
            private readonly Dictionary<Type, MethodInfo> fHandlers = new Dictionary<Type, MethodInfo>();

            public Subscription(object subscriber)
            {
                fReference = new WeakReference(subscriber);
                foreach (Type face in subscriber.GetType().GetInterfaces())
                {
                    if (face.IsGenericType && face.GetGenericTypeDefinition() == typeof(IHandle<>))
                        fHandlers[face.GetGenericArguments()[0]] = face.GetMethod("Handle");
                }
            }

            public object Target
            {
                get { return fReference.Target; }
            }

            /// <returns>false once the subscriber is gone</returns>
            public bool Handle(object message)
            {
                object target = fReference.Target;
                if (target == null)
                    return false;
                Type messageType = message.GetType();
                foreach (KeyValuePair<Type, MethodInfo> handler in fHandlers)
                {
                    if (!handler.Key.IsAssignableFrom(messageType))
                        continue;
                    try
                    {
                        handler.Value.Invoke(target, new[] { message });
                    }
                    catch (TargetInvocationException e)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
                return true;
            }
        }
    }
}
