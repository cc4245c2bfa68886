// Stands in for Sage 200's message service (Sage.Common.Messaging): an add-on subscribes a handler to a message source
// of Sage's business logic; raising the source calls its handlers in order of subscription. StockLedgerMessageSource
// holds the stock ledger's sources (Sage.Accounting.Stock).
using System;
using System.Collections.Generic;

namespace Sage.Common.Messaging
{
    public delegate Response MessageHandler(object sender, MessageArgs e);

    public interface IMessageSource
    {
        void Add(MessageHandler handler);
    }

    /// <summary>The point of a process at which a message is raised.</summary>
    public enum ProcessPoint { Before, After }

    /// <summary>A message source of Sage's business logic, named by the type of what it carries and its name.</summary>
    public class ClassMessageSource : IMessageSource
    {
        private readonly List<MessageHandler> _handlers = new List<MessageHandler>();

        public ClassMessageSource() { }

        public ClassMessageSource(Type type, string name, ProcessPoint processPoint)
        {
            Type = type;
            Name = name;
            ProcessPoint = processPoint;
        }

        public Type Type { get; }
        public string Name { get; }
        public ProcessPoint ProcessPoint { get; }

        public void Add(MessageHandler handler) => _handlers.Add(handler);

        /// <summary>Raises the message: each handler's response, in order of subscription.</summary>
        public List<Response> Raise(object sender, MessageArgs e)
        {
            var responses = new List<Response>();
            foreach (MessageHandler handler in _handlers.ToArray())
                responses.Add(handler(sender, e));
            return responses;
        }
    }

    /// <summary>Publishes a message to the subscribers of its source; they cannot cancel what is under way.</summary>
    public class NotifySubscribersNonCancellable
    {
        public static NotifySubscribersNonCancellable CreateNew() => new NotifySubscribersNonCancellable();

        public List<Response> Publish(ClassMessageSource source, object sender, MessageArgs args) => source.Raise(sender, args ?? MessageArgs.Empty);
    }

    public class MessageService
    {
        private static readonly MessageService _instance = new MessageService();

        public static MessageService GetInstance() => _instance;

        public void Subscribe(IMessageSource source, MessageHandler handler) => source.Add(handler);
    }

    public class MessageArgs : EventArgs
    {
        public new static readonly MessageArgs Empty = new MessageArgs();
    }

    public class ResponseArgs : EventArgs
    {
        public new static readonly ResponseArgs Empty = new ResponseArgs();
    }

    public class Response
    {
        public Response(ResponseArgs args)
        {
            Args = args;
        }

        public ResponseArgs Args { get; }
    }
}

namespace Sage.Accounting.Stock
{
    public static class StockLedgerMessageSource
    {
        /// <summary>Raised when a traceable bin item is deleted; the sender is the item.</summary>
        public static readonly Sage.Common.Messaging.ClassMessageSource TraceableBinItemDeletedSource = new Sage.Common.Messaging.ClassMessageSource();
    }
}
