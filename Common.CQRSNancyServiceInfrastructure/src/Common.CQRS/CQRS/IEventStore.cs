/*
 * Receives the events that a MessageDispatcher handler returns for a command.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common.CQRS.CQRS
{
    public interface IEventStore
    {
        Task SaveEvents(IEnumerable<object> events);
    }
}
