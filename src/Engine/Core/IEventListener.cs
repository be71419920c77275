/*
 * Declares PostEvent, the one method through which implementers accept an Event.
 */
namespace Belvavio.Engine.Core
{
    public interface IEventListener
    {
        void PostEvent(Event e);
    }
}
