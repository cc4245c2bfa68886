/*
 * Declares a handler delegate taking a sender and CancellableMessageEventArgs.
 */
namespace Draroro.Sage200.Models
{
    using Sage.ObjectStore;
    using Sage.ObjectStore.Messages;

    public delegate void CancellableMessageEventHandler(object sender, CancellableMessageEventArgs e);
}
