/*
 * Defines a callback signature that takes an integer task id and returns nothing.
 */
namespace Belvavio.Engine.Core
{
    public delegate void TaskFinishedDelegate(int taskId);
}
