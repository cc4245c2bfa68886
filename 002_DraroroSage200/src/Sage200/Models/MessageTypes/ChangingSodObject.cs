/*
 * Declares a handler delegate taking a sender and MessageFailedEventArgs, event-pattern style.
 */
namespace Draroro.Sage200.Models
{
    using Sage.ObjectStore;
    using Sage.ObjectStore.Messages;

    using Draroro.Sage200.Models.MessageTypes;

    public delegate void MessageFailedEventHandler(object sender, MessageFailedEventArgs e);
}
