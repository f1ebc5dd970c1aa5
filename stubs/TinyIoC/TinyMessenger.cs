// Stand-in for the TinyMessenger hub: typed publish/subscribe with delivery proxies and a subscriber error handler.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TinyMessenger
{
	public interface ITinyMessage
	{
		object Sender { get; }
	}

	public abstract class TinyMessageBase : ITinyMessage
	{
		protected TinyMessageBase(object sender)
		{
			Sender = sender;
		}

		public object Sender { get; private set; }
	}

	/// <summary>One subscription; Deliver runs its action, reporting a throwing action to the error handler.</summary>
	public interface ITinyMessageSubscription
	{
		void Deliver(ITinyMessage message);
	}

	/// <summary>Decides how (e.g. on which thread) a subscription receives a message.</summary>
	public interface ITinyMessageProxy
	{
		void Deliver(ITinyMessage message, ITinyMessageSubscription subscription);
	}

	public interface ISubscriberErrorHandler
	{
		void Handle(ITinyMessage message, Exception exception);
	}

	public interface ITinyMessengerHub
	{
		TinyMessageSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : class, ITinyMessage;
		TinyMessageSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, ITinyMessageProxy proxy) where TMessage : class, ITinyMessage;
		void Unsubscribe<TMessage>(TinyMessageSubscriptionToken subscriptionToken) where TMessage : class, ITinyMessage;
		void Publish<TMessage>(TMessage message) where TMessage : class, ITinyMessage;
		void PublishAsync<TMessage>(TMessage message) where TMessage : class, ITinyMessage;
		void PublishAsync<TMessage>(TMessage message, AsyncCallback callback) where TMessage : class, ITinyMessage;
	}

	/// <summary>Identifies a subscription; disposing it unsubscribes.</summary>
	public sealed class TinyMessageSubscriptionToken : IDisposable
	{
		readonly TinyMessengerHub hub;

		internal TinyMessageSubscriptionToken(TinyMessengerHub hub)
		{
			this.hub = hub;
		}

		public void Dispose()
		{
			hub.Remove(this);
		}
	}

	public sealed class TinyMessengerHub : ITinyMessengerHub
	{
		readonly ISubscriberErrorHandler errorHandler;
		readonly List<Subscription> subscriptions = new List<Subscription>();

		/// <summary>Without an error handler an exception thrown by a subscriber reaches the publisher.</summary>
		public TinyMessengerHub()
		{
		}

		public TinyMessengerHub(ISubscriberErrorHandler errorHandler)
		{
			this.errorHandler = errorHandler;
		}

		public TinyMessageSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : class, ITinyMessage
		{
			return Subscribe(deliveryAction, null);
		}

		public TinyMessageSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, ITinyMessageProxy proxy) where TMessage : class, ITinyMessage
		{
			var token = new TinyMessageSubscriptionToken(this);
			lock (subscriptions)
				subscriptions.Add(new Subscription(this, token, proxy, typeof(TMessage), m => deliveryAction((TMessage)m)));
			return token;
		}

		public void Unsubscribe<TMessage>(TinyMessageSubscriptionToken subscriptionToken) where TMessage : class, ITinyMessage
		{
			Remove(subscriptionToken);
		}

		internal void Remove(TinyMessageSubscriptionToken token)
		{
			lock (subscriptions)
				subscriptions.RemoveAll(s => s.Token == token);
		}

		/// <summary>Delivers to every subscription whose message type the message is, or derives from.</summary>
		public void Publish<TMessage>(TMessage message) where TMessage : class, ITinyMessage
		{
			Subscription[] snapshot;
			lock (subscriptions)
				snapshot = subscriptions.FindAll(s => s.MessageType.IsInstanceOfType(message)).ToArray();

			foreach (var subscription in snapshot)
			{
				if (subscription.Proxy == null)
					subscription.Deliver(message);
				else
					subscription.Proxy.Deliver(message, subscription);
			}
		}

		public void PublishAsync<TMessage>(TMessage message) where TMessage : class, ITinyMessage
		{
			PublishAsync(message, null);
		}

		public void PublishAsync<TMessage>(TMessage message, AsyncCallback callback) where TMessage : class, ITinyMessage
		{
			var task = Task.Run(() => Publish(message));
			if (callback != null)
				task.ContinueWith(t => callback(t));
		}

		sealed class Subscription : ITinyMessageSubscription
		{
			readonly TinyMessengerHub hub;
			readonly Action<ITinyMessage> action;
			internal readonly TinyMessageSubscriptionToken Token;
			internal readonly ITinyMessageProxy Proxy;
			internal readonly Type MessageType;

			internal Subscription(TinyMessengerHub hub, TinyMessageSubscriptionToken token, ITinyMessageProxy proxy, Type messageType, Action<ITinyMessage> action)
			{
				this.hub = hub;
				this.action = action;
				Token = token;
				Proxy = proxy;
				MessageType = messageType;
			}

			public void Deliver(ITinyMessage message)
			{
				// With no handler the exception leaves Publish and the remaining subscriptions are
				// skipped. The library's default hub instead gives it to a handler that does
				// nothing, so delivery goes on.
				try
				{
					action(message);
				}
				catch (Exception exception) when (hub.errorHandler != null)
				{
					hub.errorHandler.Handle(message, exception);
				}
			}
		}
	}
}
