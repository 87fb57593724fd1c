// Stand-in for MvvmCross 3 (Cirrious.MvvmCross.Plugins.Messenger): publish messages to subscribers by message type.
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Plugins;

namespace Cirrious.MvvmCross.Plugins.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender ?? throw new ArgumentNullException(nameof(sender));
        }

        public object Sender { get; private set; }
    }

    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action _unsubscribe;

        public MvxSubscriptionToken(Guid id, Action unsubscribe)
        {
            Id = id;
            _unsubscribe = unsubscribe;
        }

        public Guid Id { get; private set; }

        public void Dispose() => _unsubscribe();
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken token) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    /// <summary>Subscriptions are held until their token is disposed or unsubscribed.</summary>
    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Guid, (Type Type, Action<MvxMessage> Deliver)> _subscriptions = new Dictionary<Guid, (Type, Action<MvxMessage>)>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
            => Add(typeof(TMessage), message => deliveryAction((TMessage)message));

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
            => Add(typeof(TMessage), message =>
            {
                if (Mvx.TryResolve<IMvxMainThreadDispatcher>(out var dispatcher))
                    dispatcher.RequestMainThreadAction(() => deliveryAction((TMessage)message));
                else
                    deliveryAction((TMessage)message);
            });

        public void Unsubscribe<TMessage>(MvxSubscriptionToken token) where TMessage : MvxMessage
        {
            lock (_subscriptions)
                _subscriptions.Remove(token.Id);
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            List<Action<MvxMessage>> targets;
            lock (_subscriptions)
                targets = _subscriptions.Values.Where(s => s.Type.IsInstanceOfType(message)).Select(s => s.Deliver).ToList();
            foreach (var deliver in targets)
                deliver(message);
        }

        private MvxSubscriptionToken Add(Type type, Action<MvxMessage> deliver)
        {
            var id = Guid.NewGuid();
            lock (_subscriptions)
                _subscriptions[id] = (type, deliver);
            return new MvxSubscriptionToken(id, () => { lock (_subscriptions) _subscriptions.Remove(id); });
        }
    }

    public class PluginLoader : MvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        protected override void Load()
        {
            Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
        }
    }
}
