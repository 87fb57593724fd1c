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

    public interface IMvxMessenger
    {
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    /// <summary>Subscriptions are held until their token is disposed or unsubscribed.</summary>
    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Guid, (Type Type, Action<MvxMessage> Deliver)> _subscriptions = new Dictionary<Guid, (Type, Action<MvxMessage>)>();

        /// <summary>
        /// Nothing in this hub adds to _subscriptions, so Publish reaches no handler, unlike
        /// MvvmCross, whose hub delivers to handlers added through Subscribe.
        /// </summary>
        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            List<Action<MvxMessage>> targets;
            lock (_subscriptions)
                targets = _subscriptions.Values.Where(s => s.Type.IsInstanceOfType(message)).Select(s => s.Deliver).ToList();
            foreach (var deliver in targets)
                deliver(message);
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
