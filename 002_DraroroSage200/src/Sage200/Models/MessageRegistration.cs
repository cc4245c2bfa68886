/*
 * Contract for types that set up their message subscriptions through one parameterless call.
 */
namespace Draroro.Sage200.Models
{
    #region Using Directives

    using Sage.ObjectStore;
    using Sage.ObjectStore.Messages;

    using Sage.Common.Syndicated;


    #endregion

    public interface IMessageRegistration
    {
        void SubscribeToMessages();
    }
}
