/*
 * Checks that Test2D.PointInEllipse measures a point in the ellipse's rotated frame: after a
 * quarter turn about Y, a point 3.5 off the centre along Z is inside, and one 3.5 off along X is
 * outside.
 */
using Belvavio.Engine.Collision;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    public class CollisionTests
    {
        [Fact]
        public void PointInRotatedEllipseUsesTheEllipsesOwnFrame()
        {
            Ellipse arena = new Ellipse(4f, 2f, new Vector3(10f, 0f, 0f));
            arena.Rotation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.PiOver2);

            // Turned a quarter, the long radius lies along Z.
            Assert.True(Test2D.PointInEllipse(new Vector3(10f, 0f, 3.5f), arena));
            Assert.False(Test2D.PointInEllipse(new Vector3(13.5f, 0f, 0f), arena));
        }
    }
}
