/*
 * Defines a parameterless, void callback signature for a unit of work.
 */
namespace Belvavio.Engine.Core
{
    public delegate void ThreadTaskDelegate();
}
