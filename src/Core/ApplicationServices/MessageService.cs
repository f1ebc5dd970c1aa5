/*
 * Wraps a TinyMessenger hub and keeps one subscription token for each subscriber object and
 * message type, so a subscriber can drop all of its subscriptions at once. Subscribe adds at most
 * one subscription per subscriber and type. Unsubscribe disposes every token of that subscriber
 * and forgets it. Publish and PublishAsync hand messages straight to the hub; when debug logging
 * is on, they first list the names of subscribers registered for the message's exact type. One
 * lock object guards the subscriptions map in Subscribe, Unsubscribe and the subscriber listing.
 */
namespace JalvaLix.Core.ApplicationServices
{
	using Logging;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using TinyMessenger;
	using Utility;

	public class MessageService : IMessageService
	{
		public MessageService(ITinyMessengerHub messengerHub)
		{
			this.messengerHub       = messengerHub;
			this.subscriptionsPadlock = new object();
			this.subscriptions        = new Dictionary<object, Dictionary<Type, TinyMessageSubscriptionToken>>();
		}

		public void Subscribe<T>(object subscriber, Action<T> deliveryAction, ITinyMessageProxy messageProxy = null)
			where T : TinyMessageBase
		{
			// Logs are written under the subscriber's type, not under this service's type.
			var subscriberName = subscriber.GetType();
			var log = LogManager.GetLogger(subscriberName);

			log.Debug("Subscribing to {0} messages.", typeof(T).Name);

			// TECH: for now messages are delivered on the thread that they're broadcast on
			lock (this.subscriptionsPadlock)
			{
				if (!this.subscriptions.ContainsKey(subscriber))
				{
					this.subscriptions.Add(subscriber, new Dictionary<Type, TinyMessageSubscriptionToken>());
				}

				var subscriptionsForSubscriber = this.subscriptions[subscriber];

				// A second subscribe for the same message type is ignored with a warning, so the
				// first delivery action and proxy stay in effect.
				if (subscriptionsForSubscriber.ContainsKey(typeof(T)))
				{
					log.Warn("{0} already has a subscription for {1} messages.", subscriber.GetType().Name, typeof(T).Name);
					return;
				}

				subscriptionsForSubscriber[typeof(T)] = messageProxy == null
														? this.messengerHub.Subscribe(deliveryAction)
														: this.messengerHub.Subscribe(deliveryAction, messageProxy);

				this.subscriptions[subscriber] = subscriptionsForSubscriber;
			}
		}

		public void Unsubscribe(object subscriber)
		{
			var log = LogManager.GetLogger(subscriber.GetType());

			lock (this.subscriptionsPadlock)
			{
				if (!this.subscriptions.ContainsKey(subscriber))
				{
// ReSharper disable once RedundantJumpStatement
					return; // subscriber (Activity/Fragment/Adapter/etc.) is not subscribed
				}

				var subscriptionsForSubscriber = this.subscriptions[subscriber];
				// Null tokens are skipped; each other token is disposed before the subscriber's
				// entry is removed.
				foreach (var subscriptionForSubscriber in subscriptionsForSubscriber)
				{
					if (subscriptionForSubscriber.Value != null)
					{
						log.Debug("Unsubscribing from {0} messages.", subscriptionForSubscriber.Key.Name);
						subscriptionForSubscriber.Value.Dispose();
					}
				}

				this.subscriptions.Remove(subscriber);
			}
		}

		public bool IsSubscribed<T>(object subscriber)
		{
			// True only for a subscription to exactly T; a subscription to a base type of T does
			// not count.
			return this.subscriptions.ContainsKey(subscriber) && this.subscriptions[subscriber].ContainsKey(typeof(T));
		}

		public void Publish<TMessage>(TMessage message) where TMessage : class, ITinyMessage
		{
			// The sender must not be null, because its type picks the logger.
			var log = LogManager.GetLogger(message.Sender.GetType());
			if (log.IsEnabled(LogLevel.Debug))
			{
				// Building the name list takes the lock and walks every subscriber, so it is done
				// only when debug output is enabled.
				var subscribers = this.GetSubscribers(message);
				log.Debug("Publishing {0} to be handled by {1}.", message, subscribers);
			}
			this.messengerHub.Publish(message);
		}

		public void PublishAsync<TMessage>(TMessage message, AsyncCallback callback = null) where TMessage : class, ITinyMessage
		{
			var log = LogManager.GetLogger(message.Sender.GetType());
			if (log.IsEnabled(LogLevel.Debug))
			{
				var subscribers = this.GetSubscribers(message);
				log.Debug("Publishing {0} async to be handled by {1}.", message, subscribers);
			}

			if (callback == null)
			{
				this.messengerHub.PublishAsync(message);
			}
			else
			{
				this.messengerHub.PublishAsync(message, callback);
			}
		}

		readonly Dictionary<object, Dictionary<Type, TinyMessageSubscriptionToken>> subscriptions;
		readonly object subscriptionsPadlock;
		readonly ITinyMessengerHub messengerHub;

		string GetSubscribers<TMessage>(TMessage message)
		{
			var subscribersWithThisMessage = new List<string>();

			// get names of all subscribers with matching type subscriptions
			lock (this.subscriptionsPadlock)
			{
				foreach (var kvp in this.subscriptions)
				{
					// The message's runtime type is compared exactly, so a subscriber registered
					// for TinyMessageBase is not listed when a CurrentAccountSetMessage is
					// published.
					if (kvp.Value.Keys.Contains(message.GetType()))
					{
						subscribersWithThisMessage.Add(kvp.Key.GetType().Name);
					}
				}
			}

			var subscribersWithThisMessages = subscribersWithThisMessage.AsCommaSeparatedList();
			return subscribersWithThisMessages;
		}
	}
}
