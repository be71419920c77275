/*
 * Declares a single Dispatch method that takes an Event and returns nothing.
 */
namespace Belvavio.Engine.Core
{
    public interface IDispatch
    {
        void Dispatch(Event e);
    }
}
