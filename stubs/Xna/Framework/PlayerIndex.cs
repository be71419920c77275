// Stands in for XNA 3.1's PlayerIndex; the code casts it to and from int, so One..Four = 0..3.
namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex
    {
        One = 0,
        Two = 1,
        Three = 2,
        Four = 3,
    }
}
