// Stand-in for GalaSoft.MvvmLight.Messaging.Messenger (MvvmLightLibs, an outside library that no
// package registry here serves): Default, Send(message, token) and Register, which delivers a sent
// message to the recipients registered for its type and token.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalaSoft.MvvmLight.Messaging
{
    public class Messenger
    {
        private readonly List<Tuple<object, object, Type, Delegate>> _registrations = new List<Tuple<object, object, Type, Delegate>>();

        public static Messenger Default { get; } = new Messenger();

        public void Register<TMessage>(object recipient, object token, Action<TMessage> action)
        {
            lock (_registrations)
            {
                _registrations.Add(Tuple.Create(recipient, token, typeof(TMessage), (Delegate)action));
            }
        }

        public void Send<TMessage>(TMessage message, object token)
        {
            List<Tuple<object, object, Type, Delegate>> targets;
            lock (_registrations)
            {
                targets = _registrations.Where(r => Equals(r.Item2, token) && r.Item3.IsAssignableFrom(typeof(TMessage))).ToList();
            }
            foreach (var target in targets)
            {
                target.Item4.DynamicInvoke(message);
            }
        }
    }
}
