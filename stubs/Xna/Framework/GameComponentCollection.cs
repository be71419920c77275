// Stands in for XNA 3.1's GameComponentCollection: the plain list behind Game.Components.
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework
{
    public sealed class GameComponentCollection : Collection<IGameComponent>
    {
    }
}
