/*
 * Declares one parameterless Recieve method with no return value for implementers to provide.
 */
namespace Belvavio.Engine.Core
{
    public interface IRecieve
    {
        void Recieve();
    }
}
