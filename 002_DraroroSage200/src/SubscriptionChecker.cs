/*
 * Reads comma-separated publisher:topic pairs from the DraroroSubscriptionCollections app setting
 * and checks each pair with Messaging.Subscribed. Found pairs are logged. The first pair not
 * subscribed throws, and a missing or empty setting only logs.
 */
using System;
using System.Configuration;
using System.Linq;

namespace Draroro.Sage200
{
    public static class SubscriptionChecker
    {
        public static void CheckSubscriptions()
        {
            var collection = ConfigurationManager.AppSettings["DraroroSubscriptionCollections"];
            if (string.IsNullOrEmpty(collection))
            {
                Log.Info("No Draroro Subscription collection to confirm");
                return;
            }

            // Empty entries are dropped, so "A:x,,B:y" gives two items.
            foreach (var item in collection.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList())
            {
                // Empty parts are dropped too, so "A:" gives one part and "A:x:y" gives three, and
                // both go to the default case.
                var pair = item.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                switch (pair.Length)
                {
                    case 2:
                        var publisher = pair[0].Trim();
                        var topic = pair[1].Trim();
                        if (Messaging.Subscribed(publisher, topic))
                        {
                            Log.Info($"Found Draroro subscription for {topic} from {publisher}");
                        }
                        else
                            throw new ApplicationException($"The required Draroro subscription for {topic} from {publisher} has not been authorised");
                        break;
                    default:
                        // A malformed entry is logged and skipped, and checking goes on with the
                        // next one.
                        Log.Error($"Unexpected format for subscription check");
                        break;
                }
            }
        }
    }
}
