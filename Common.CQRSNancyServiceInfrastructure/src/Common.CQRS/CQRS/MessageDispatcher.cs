/*
 * Routes each command to the single handler registered for an exact Type and hands the events that
 * handler returns to the event store. Registering a second handler for a type replaces the first.
 * A subclass never reaches its base class's handler, because the lookup matches the exact Type. A
 * command with no handler either throws or is dropped without a save, as chosen in the
 * constructor.
 */
using Common.CQRS.Base;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common.CQRS.CQRS
{
    public class MessageDispatcher
    {
        private readonly IEventStore _eventStore;
        private readonly bool _throwOnMissingHandler;
        private readonly Dictionary<Type, Func<DomainCommand, IEnumerable<object>>> _handlers = new Dictionary<Type, Func<DomainCommand, IEnumerable<object>>>();

        public MessageDispatcher(IEventStore eventStore, bool throwOnMissingHandler)
        {
            _eventStore = eventStore;
            _throwOnMissingHandler = throwOnMissingHandler;
        }

        public void AddHandlerFor<TCommand>(Func<TCommand, IEnumerable<object>> handler) where TCommand : DomainCommand
        {
            _handlers[typeof(TCommand)] = c => handler((TCommand)c);
        }

        public virtual Task SendCommand<TCommand>(TCommand c) where TCommand : DomainCommand
        {
            // The key is the compile-time type argument, not c.GetType(), so a CreateOrder passed
            // as a DomainCommand variable looks up DomainCommand.
            return Dispatch(c, typeof(TCommand));
        }

        public virtual Task SendCommand(DomainCommand c, Type type)
        {
            return Dispatch(c, type);
        }

        private async Task Dispatch(DomainCommand c, Type type)
        {
            if (!_handlers.TryGetValue(type, out var handler))
            {
                if (_throwOnMissingHandler)
                {
                    throw new InvalidOperationException($"No handler registered for {type.Name}");
                }
                return;
            }
            await _eventStore.SaveEvents(handler(c));
        }
    }
}
