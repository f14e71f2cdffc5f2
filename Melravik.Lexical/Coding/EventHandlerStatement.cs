/*
 * Carries the parts of an event subscription statement: the object raising the event, its
 * reflected EventInfo, the handler expression and an EventHandlerOperation value. All four are set
 * once by the constructor and cannot change afterwards.
 */
namespace Melravik.Lexical.Coding
{
    using Melravik.Lexical.Expressions;
    using System.Reflection;

    public class EventHandlerStatement : Statement
    {
        #region Properties

        public EventHandlerOperation Operation { get; private set; }

        public Expression Instance { get; private set; }

        public EventInfo Event { get; private set; }

        public Expression Handler { get; private set; }

        #endregion

        #region Methods

        public EventHandlerStatement(Expression instance, EventInfo @event, Expression handler, EventHandlerOperation operation)
        {
            this.Instance = instance;
            this.Event = @event;
            this.Handler = handler;
            this.Operation = operation;
        }

        /// <summary>
        /// Accepts any combination of parts, null included, without checks.
        /// </summary>
        protected override void ValidateCore(CodingContext context)
        {
            return;
        }

        #endregion
    }
}
