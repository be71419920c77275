// CollisionPair: pooled record of one hit found by CollisionManager.
using Belvavio.Engine.Graphics;

namespace Belvavio.Engine.Collision
{
    /// <summary>
    /// One hit found by CollisionManager.Update: the two entities and their groups. Pairs come
    /// from the manager's pool and are overwritten by the next Update.
    /// </summary>
    public class CollisionPair
    {
        public Entity FirstObject;
        public Entity SecondObject;
        public int FirstGroup;
        public int SecondGroup;
    }
}
