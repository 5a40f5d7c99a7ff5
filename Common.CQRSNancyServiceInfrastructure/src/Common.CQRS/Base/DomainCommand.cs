/*
 * Empty base class for the commands that MessageDispatcher registers handlers for and routes.
 */
namespace Common.CQRS.Base
{
    public abstract class DomainCommand
    {
    }
}
