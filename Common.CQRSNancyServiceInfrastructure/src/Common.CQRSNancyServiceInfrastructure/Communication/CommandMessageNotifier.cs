/*
 * Base types for notifiers sent after a command is dispatched; the non-generic base exposes the
 * handled command type so mixed notifiers share one collection and match at runtime.
 */
using Common.CQRS.Base;
using System;
using System.Threading.Tasks;

namespace Common.CQRSNancyServiceInfrastructure.Communication
{
    public abstract class CommandMessageNotifier
    {
        public abstract Type CommandType { get; }
    }

    public abstract class CommandMessageNotifier<TCommand> : CommandMessageNotifier where TCommand : DomainCommand
    {
        public abstract Task SendNotification(TCommand c);
        public override Type CommandType => typeof(TCommand);
    }
}
