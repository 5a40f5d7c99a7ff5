/*
 * Tests NotifyingMessageDispatcher with the test class itself as the event store, so saved events
 * collect in _events, and with one recording notifier per command type. Only CreateOrder has a
 * handler, and it yields one event per command. That lets the tests tell handled from unhandled
 * sends, and check that each command reaches only the notifier of its own type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.CQRS.Base;
using Common.CQRS.CQRS;
using Common.CQRSNancyServiceInfrastructure;
using Common.CQRSNancyServiceInfrastructure.Communication;
using Xunit;

namespace Backend.Tests
{
    public class NotifyingMessageDispatcherTests : IEventStore
    {
        private readonly List<object> _events = new List<object>();
        private readonly Notifier<CreateOrder> _createNotifier = new Notifier<CreateOrder>();
        private readonly Notifier<CancelOrder> _cancelNotifier = new Notifier<CancelOrder>();
        private readonly NotifyingMessageDispatcher _dispatcher;

        public NotifyingMessageDispatcherTests()
        {
            // The notifiers derive from the generic CommandMessageNotifier<TCommand>, so they must
            // convert to the non-generic CommandMessageNotifier to fit this list.
            _dispatcher = new NotifyingMessageDispatcher(this, new List<CommandMessageNotifier> { _createNotifier, _cancelNotifier });
            _dispatcher.AddHandlerFor<CreateOrder>(c => new object[] { "created" });
        }

        public Task SaveEvents(IEnumerable<object> events)
        {
            _events.AddRange(events);
            return Task.CompletedTask;
        }

        [Fact]
        public async Task Both_overloads_run_the_handler_save_its_events_and_tell_the_notifier_of_that_type()
        {
            var first = new CreateOrder();
            var second = new CreateOrder();
            await _dispatcher.SendCommand(first);
            // The Type overload must reach the same handler and notifier as the generic one,
            // giving two events and two notified commands.
            await _dispatcher.SendCommand(second, typeof(CreateOrder));

            Assert.Equal(new object[] { "created", "created" }, _events);
            Assert.Equal(new[] { first, second }, _createNotifier.Sent);
            Assert.Empty(_cancelNotifier.Sent);
        }

        [Fact]
        public async Task A_command_without_a_handler_is_still_told_and_throws_only_when_asked_to()
        {
            var command = new CancelOrder();
            // There is no handler and the test expects no throw, yet the cancel notifier is still
            // told and no event is saved.
            await _dispatcher.SendCommand(command, typeof(CancelOrder));

            Assert.Equal(new[] { command }, _cancelNotifier.Sent);
            Assert.Empty(_events);
            // A plain MessageDispatcher built with throwOnMissingHandler true must throw for the
            // same unhandled command.
            await Assert.ThrowsAsync<InvalidOperationException>(() => new MessageDispatcher(this, true).SendCommand(command));
        }

        public class CreateOrder : DomainCommand
        {
        }

        public class CancelOrder : DomainCommand
        {
        }

        /// <summary>
        /// Records each command it is told of, in order, so the asserts can compare exact
        /// sequences.
        /// </summary>
        public class Notifier<TCommand> : CommandMessageNotifier<TCommand> where TCommand : DomainCommand
        {
            public List<TCommand> Sent { get; } = new List<TCommand>();

            public override Task SendNotification(TCommand c)
            {
                Sent.Add(c);
                return Task.CompletedTask;
            }
        }
    }
}
