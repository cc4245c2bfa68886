using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Sage.Common.Data;
using Draroro.Sage200.Models;

namespace Draroro.Sage200
{
    /// <summary>
    /// The publish/subscribe hub between Draroro add-ons loaded in one Sage session: an add-on subscribes a method to
    /// a message type (or to clicks on an analysis code), another invokes the message and each subscriber answers.
    /// </summary>
    public static class Messaging
    {
        private static readonly List<MessageSubscription> subscriptions = new List<MessageSubscription>();
        private static readonly List<AnalysisCodeClickSubscription> analysisCodeSubscriptions = new List<AnalysisCodeClickSubscription>();
        private static readonly List<string> publishers = new List<string>();

        /// <summary>
        /// Raised when a subscriber fails on a message it was given
        /// </summary>
        public static event EventHandler<MessageFailedEventArgs> MessageFailed;

        /// <summary>
        /// Subscribe Method (taking the message) to messages of Type; higher priorities are called first
        /// </summary>
        public static void Subscribe(Type Type, Delegate Method, int Priority = 0)
        {
            subscriptions.Add(new MessageSubscription(Type, Method, Priority));
        }

        public static void Subscribe(AnalysisCodeClickSubscription Subscription)
        {
            analysisCodeSubscriptions.Add(Subscription);
        }

        /// <summary>
        /// Records an add-on as a publisher of messages in this session
        /// </summary>
        public static void RegisterPublisher(string Publisher)
        {
            if (!publishers.Contains(Publisher))
                publishers.Add(Publisher);
        }

        /// <summary>
        /// Whether anything is subscribed to messages of Type
        /// </summary>
        public static bool AnySubscriptions(Type Type)
        {
            return subscriptions.Any(s => s.Type.IsAssignableFrom(Type));
        }

        /// <summary>
        /// Whether the add-on Publisher is registered and something is subscribed to its message type named Topic
        /// </summary>
        public static bool Subscribed(string Publisher, string Topic)
        {
            return publishers.Contains(Publisher) && subscriptions.Any(s => s.Type.Name == Topic);
        }

        /// <summary>
        /// Hands the message to each subscriber of its type, highest priority first
        /// </summary>
        public static void Invoke(object Message)
        {
            foreach (MessageSubscription subscription in subscriptions.Where(s => s.Type.IsInstanceOfType(Message)).OrderByDescending(s => s.Priority).ToList())
            {
                try
                {
                    subscription.Method.DynamicInvoke(Message);
                }
                catch (Exception e)
                {
                    Exception cause = e.InnerException ?? e;
                    Log.Error("Messaging: " + subscription.Type.Name + " subscriber failed - " + cause.Message);
                    MessageFailed?.Invoke(Message, new MessageFailedEventArgs((Message as Models.MessageTypes.Message)?.EventArgs, cause));
                }
            }
        }

        public static bool AnalysisCodeSubscriptionExists(DbKey AnalysisMappingDbKey)
        {
            return analysisCodeSubscriptions.Any(s => s.AnalysisMappingDbKey == AnalysisMappingDbKey);
        }

        /// <summary>
        /// Whether a click subscription on the analysis code applies to the business object, and the back colour it asks for
        /// </summary>
        public static bool AnalysisCodeSubscriptionApplies(object BusinessObject, DbKey AnalysisMappingDbKey, out Color? BackColor)
        {
            BackColor = null;
            foreach (AnalysisCodeClickSubscription subscription in analysisCodeSubscriptions.Where(s => s.AnalysisMappingDbKey == AnalysisMappingDbKey))
            {
                if (subscription.AppliesTo == null || subscription.AppliesTo(BusinessObject))
                {
                    BackColor = subscription.BackColorFor?.Invoke(BusinessObject);
                    return true;
                }
            }
            return false;
        }

        public static void InvokeAnalysisCodeSubscription(object BusinessObject, DbKey AnalysisMappingDbKey)
        {
            foreach (AnalysisCodeClickSubscription subscription in analysisCodeSubscriptions.Where(s => s.AnalysisMappingDbKey == AnalysisMappingDbKey).ToList())
            {
                if (subscription.AppliesTo == null || subscription.AppliesTo(BusinessObject))
                    subscription.Method.DynamicInvoke(BusinessObject);
            }
        }
    }
}
