/*
 * After the base dispatcher sends a command, each stored notifier registered for that command's
 * type is awaited in turn.
 */
using Common.CQRS.Base;
using Common.CQRS.CQRS;
using Common.CQRSNancyServiceInfrastructure.Communication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Common.CQRSNancyServiceInfrastructure
{
    public class NotifyingMessageDispatcher : MessageDispatcher
    {
        readonly ICollection<CommandMessageNotifier> _notifierCollection;

        public NotifyingMessageDispatcher(IEventStore es, ICollection<CommandMessageNotifier> notifierCollection) :
            base(es, false)
        {
            this._notifierCollection = notifierCollection;
        }

        public override async Task SendCommand<TCommand>(TCommand c)
        {
            // Notifiers run only after the base send completes; if it throws, none are notified.
            await base.SendCommand(c);

            if (_notifierCollection != null && _notifierCollection.Any())
            {
                foreach (var notifier in _notifierCollection)
                {
                    // This needs an exact generic match, so a notifier for a base or derived
                    // command type is skipped.
                    if (notifier is CommandMessageNotifier<TCommand> realNotifier)
                    {
                        await realNotifier.SendNotification(c);
                    }
                }
            }
        }

        public override async Task SendCommand(DomainCommand c, Type type)
        {
            await base.SendCommand(c, type);
            if (c != null)
            {
                // This matches on the passed type rather than c's runtime type; a null collection
                // gives null instead of throwing.
                var notifiers = _notifierCollection
                    ?.Where(t => t.CommandType == type)
                    ?.ToList();

                if (notifiers != null && notifiers.Any())
                {
                    foreach (var notifier in notifiers)
                    {
                        // dynamic binds SendNotification to the notifier's generic type at
                        // runtime, passing c as that command type.
                        await ((dynamic)notifier).SendNotification((dynamic)c);
                    }
                }
            }
        }
    }
}
