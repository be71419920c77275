// Stands in for XNA 3.1's ContainmentType (XNA order and values).
namespace Microsoft.Xna.Framework
{
    public enum ContainmentType
    {
        Disjoint = 0,
        Contains = 1,
        Intersects = 2,
    }
}
