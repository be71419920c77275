using System;
using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Collision
{
    /// <summary>
    /// Overlap tests. The Vector3 overloads work in the X/Z plane and ignore Y.
    /// </summary>
    public static class Test2D
    {
        /// <summary>
        /// Tests for overlap between two 2D circles.
        /// </summary>
        public static bool CircleCircle(Vector2 center1, float radius1, Vector2 center2, float radius2)
        {
            // Squared values avoid a square root. For example, centers 5 apart with radii 2 and 3
            // give 25 > 25, which is false, so touching circles count as overlapping.
            float sqDistance = (center2 - center1).LengthSquared();
            float radiusSum = (radius1 + radius2) * (radius1 + radius2);

            if (sqDistance > radiusSum) return false;
            else return true;
        }

        /// <summary>
        /// Test whether a 2D point is located on or inside a circle.
        /// </summary>
        /// <param name="point">Point to test.</param>
        /// <param name="center">Circle's center location.</param>
        /// <param name="radius">Radius of the circle.</param>
        public static bool PointInCircle(Vector2 point, Vector2 center, float radius)
        {
            float sqDistance = (center - point).LengthSquared();


            // Points exactly on the circle count as inside.
            if (sqDistance > radius * radius) return false;
            else return true;
        }

        /// <summary>
        /// Test whether a 3D point is located on or inside 2D ellipse.
        /// Ignores y channel.
        /// </summary>
        /// <param name="point">Point to test.</param>
        /// <param name="center">Ellipse's center location.</param>
        /// <param name="radius1">Radius of the first coord of the ellipse.</param>
        /// <param name="radius2">Radius of the second coord of the ellipse.</param>
        public static bool PointInEllipse(Vector3 point, Vector3 center, float radius1, float radius2)
        {
            // Tests x²/a² + z²/b² <= 1 relative to the center. With radii 4 and 2, the offset (2,
            // 1) gives 4/16 + 1/4 = 0.5, which is inside. Radii must be nonzero, because a zero
            // radius divides by zero.
            float r1SQ = radius1 * radius1;
            float r2SQ = radius2 * radius2;

            float x = point.X - center.X;
            float z = point.Z - center.Z;
            x *= x;
            z *= z;

            return (x / r1SQ + z / r2SQ <= 1);
        }

        /// <summary>
        /// Test whether a 3D point is located on or inside 2D ellipse.
        /// Ignores y channel.
        /// Untested with Quaternion rotated ellipses
        /// </summary>
        /// <param name="point">Point to test.</param>
        /// <param name="ellipse">Ellipse</param>
        public static bool PointInEllipse(Vector3 point, Ellipse ellipse)
        {
            // Moves the point into the ellipse's local frame. Translation comes first, then the
            // rotation is undone; doing them in the other order would rotate about the world
            // origin.
            Quaternion invRot = Quaternion.Inverse(ellipse.Rotation);
            point -= ellipse.Center;
            point = Vector3.Transform(point, invRot);

            float r1SQ = ellipse.RadiusX * ellipse.RadiusX;
            float r2SQ = ellipse.RadiusZ * ellipse.RadiusZ;

            float x = point.X;
            float z = point.Z;
            x *= x;
            z *= z;

            return (x / r1SQ + z / r2SQ <= 1);
        }
        /// <summary>
        /// Returns RayAvg when the pushed point lies outside the ellipse, and Vector3.Zero
        /// otherwise.
        /// </summary>
        public static Vector3 CircleEllipse(Vector3 circleCenter, float circleRadius, Ellipse ellipse)
        {
            Vector3 RayFPa = new Vector3(circleCenter.X - ellipse.FocusPoint1.X, circleCenter.Y - ellipse.FocusPoint1.Y, circleCenter.Z - ellipse.FocusPoint1.Z);
            Vector3 RayFPb = new Vector3(circleCenter.X - ellipse.FocusPoint2.X, circleCenter.Y - ellipse.FocusPoint2.Y, circleCenter.Z - ellipse.FocusPoint2.Z);

            Vector3 RayAvg = new Vector3((RayFPa.X + RayFPb.X) * 0.5f, (RayFPa.Y + RayFPb.Y) * 0.5f, (RayFPa.Z + RayFPb.Z) * 0.5f);

            RayAvg.Normalize();

            //Apply the radius to circleCenter to obtain the point projection of the circle
            Vector3 intersect = new Vector3(circleCenter.X + RayAvg.X * circleRadius - ellipse.Center.X, circleCenter.Y + RayAvg.Y * circleRadius - ellipse.Center.Y, circleCenter.Z + RayAvg.Z * circleRadius - ellipse.Center.Z);
            // Only X and Z are tested, scaled by the ellipse's inverse squared radii. A value
            // greater than 1 means outside.
            float testPoint = (intersect.X * intersect.X * ellipse.InvSqRadiusX) + (intersect.Z * intersect.Z * ellipse.InvSqRadiusZ);

            if (testPoint > 1)
            {
                return RayAvg;
            }

            return Vector3.Zero;
        }

        /// <summary>
        /// Gets the normal of a circle pushing against an ellipse face. Returns true if collision detected
        /// </summary>
        /// <param name="circleCenter">Position of the circle in ellipse's rotation space</param>
        /// <param name="circleRadius">Cirlcle's radius</param>
        /// <param name="ellipse">2D ellipse</param>
        /// <param name="result">The surface normal</param>
        public static bool CircleEllipse(ref Vector3 circleCenter, float circleRadius, Ellipse ellipse, out Vector3 result)
        {
            result = Vector3.Zero;

            Vector3 RayFPa = new Vector3(circleCenter.X - ellipse.FocusPoint1.X, circleCenter.Y - ellipse.FocusPoint1.Y, circleCenter.Z - ellipse.FocusPoint1.Z);
            Vector3 RayFPb = new Vector3(circleCenter.X - ellipse.FocusPoint2.X, circleCenter.Y - ellipse.FocusPoint2.Y, circleCenter.Z - ellipse.FocusPoint2.Z);

            result.X = (RayFPa.X + RayFPb.X) * 0.5f;
            result.Y = (RayFPa.Y + RayFPb.Y) * 0.5f;
            result.Z = (RayFPa.Z + RayFPb.Z) * 0.5f;
            // When the combined vector is shorter than 0.1, UnitZ is used instead of normalizing a
            // near-zero vector.
            if (result.LengthSquared() > 0.01f)
            {
                result.Normalize();
            }
            else
            {
                result = Vector3.UnitZ;
            }

            //Apply the radius to circleCenter to obtain the point projection of the circle
            Vector3 intersect = new Vector3(circleCenter.X + result.X * circleRadius - ellipse.Center.X, circleCenter.Y + result.Y * circleRadius - ellipse.Center.Y, circleCenter.Z + result.Z * circleRadius - ellipse.Center.Z);
            float testPoint = (intersect.X * intersect.X * ellipse.InvSqRadiusX) + (intersect.Z * intersect.Z * ellipse.InvSqRadiusZ);

            // True only when the pushed point lies outside the ellipse. The result holds the
            // direction in both cases.
            return (testPoint > 1);
        }

        /// <summary>
        /// Gets the normal of a circle pulling into an ellipse face, ignoring height (Y)
        /// </summary>
        /// <param name="circleCenter">Position of the circle in ellipse's rotation space</param>
        /// <param name="circleRadius">Cirlcle's radius</param>
        /// <param name="ellipse">2D ellipse</param>
        /// <param name="result">The surface normal</param>
        public static void CircleEllipseNormal(ref Vector3 circleCenter, float circleRadius, Ellipse ellipse, out Vector3 result)
        {
            result = Vector3.Zero;

            Vector3 RayFPa = new Vector3(circleCenter.X - ellipse.FocusPoint1.X, circleCenter.Y - ellipse.FocusPoint1.Y, circleCenter.Z - ellipse.FocusPoint1.Z);
            Vector3 RayFPb = new Vector3(circleCenter.X - ellipse.FocusPoint2.X, circleCenter.Y - ellipse.FocusPoint2.Y, circleCenter.Z - ellipse.FocusPoint2.Z);

            result.X = (RayFPa.X + RayFPb.X) * 0.5f;
            result.Y = (RayFPa.Y + RayFPb.Y) * 0.5f;
            result.Z = (RayFPa.Z + RayFPb.Z) * 0.5f;
            result.Normalize();

            //Apply the radius to circleCenter to obtain the point projection of the circle
            Vector3 intersect = new Vector3(circleCenter.X + result.X * circleRadius - ellipse.Center.X, circleCenter.Y + result.Y * circleRadius - ellipse.Center.Y, circleCenter.Z + result.Z * circleRadius - ellipse.Center.Z);
            float testPoint = (intersect.X * intersect.X * ellipse.InvSqRadiusX) + (intersect.Z * intersect.Z * ellipse.InvSqRadiusZ);

            // The direction is flipped when the pushed point is on or inside the ellipse.
            if (testPoint <= 1) result = -result;
        }

        /// <summary>
        /// Test to determine two intersection points where a ray intersects an ellipse ignoring the Y axis.
        /// If there aren't any intersections, returns null.
        /// <br/>In the special case of tangency, the array holds only one point.
        /// </summary>
        /// <param name="linePos">First point of line.</param>
        /// <param name="lineDir">Direction of line.</param>
        /// <param name="ellipse">Ellipse to test.</param>
        /// <returns>An array of up to two Vector3 points, representing intersections, transformed by the ellipse's rotation. If there are no intersections, null.</returns>
        public static Vector3[] LineEllipseIntersect(Vector3 linePos, Vector3 lineDir, Ellipse ellipse)
        {
            // Works in the X/Z plane with center (h, k) and radii a and b, using the line z = m x
            // + t. Ellipse.Rotation is applied to the results only.
            float a = ellipse.RadiusX;
            float b = ellipse.RadiusZ;
            float h = ellipse.Center.X;
            float k = ellipse.Center.Z;

            // A near-vertical line gets a tiny X so the slope m stays finite.
            if (Math.Abs(lineDir.X) < 0.0001)
            {
                //Prevent 0 div
                lineDir.X = 0.0001f;
            }

            float m = lineDir.Z / lineDir.X;
            float t = linePos.Z - m * linePos.X;

            // Putting u = (x - h) / a into the ellipse equation gives (1 + m2²)u² + 2·m2·k2·u +
            // k2² - 1 = 0, whose quarter discriminant is m2² - k2² + 1. For example, a = b = 2 at
            // the origin with the line z = 1 gives m2 = 0, k2 = 0.5 and discriminant 0.75, so x =
            // ±1.732.
            float m2 = m * a / b;
            float k2 = (m * h + t - k) / b;

            float discriminant = m2 * m2 - k2 * k2 + 1;
            if (discriminant < 0)
            {
                //Missed
                return null;
            }

            Vector3[] intersection = null;

            discriminant = (float)Math.Sqrt(discriminant);
            // Tangency needs the float to be exactly zero, so near-tangent lines usually return
            // two almost equal points.
            if (discriminant == 0)
            {
                //Tangent
                intersection = new Vector3[1];

                intersection[0].X = (-a * m2 * k2) / (1 + m2 * m2) + h;
                intersection[0].Z = m * intersection[0].X + t;
                // Y is set to the center's height before the rotation is applied.
                intersection[0].Y = ellipse.Center.Y;
                intersection[0] = Vector3.Transform(intersection[0], ellipse.Rotation);
            }
            else
            {
                intersection = new Vector3[2];
                intersection[0].X = (a * (-(m2 * k2) - discriminant)) / (1 + m2 * m2) + h;
                intersection[0].Z = m * intersection[0].X + t;
                intersection[0].Y = ellipse.Center.Y;

                intersection[1].X = (a * (-(m2 * k2) + discriminant)) / (1 + m2 * m2) + h;
                intersection[1].Z = m * intersection[1].X + t;
                intersection[1].Y = ellipse.Center.Y;

                intersection[0] = Vector3.Transform(intersection[0], ellipse.Rotation);
                intersection[1] = Vector3.Transform(intersection[1], ellipse.Rotation);
            }
            return intersection;


        }

        /// <summary>
        /// Test to determine two intersection points where a ray intersects an ellipse ignoring the Y axis.
        /// If there aren't any intersections, collisionPos is left unchanged.
        /// <br/>In the special case of tangency, only the first element is written.
        /// </summary>
        /// <param name="collisionPos">Vector3 array of length 2 to output results to.</param>
        /// <param name="linePos">First point of line.</param>
        /// <param name="lineDir">Direction of line.</param>
        /// <param name="ellipse">Ellipse to test.</param>
        public static void LineEllipseIntersect(Vector3[] collisionPos, Vector3 linePos, Vector3 lineDir, Ellipse ellipse)
        {

            // Same math as the array-returning overload, but the results go into collisionPos.
            // That array must hold two elements for a crossing, and these points are not rotated.
            float a = ellipse.RadiusX;
            float b = ellipse.RadiusZ;
            float h = ellipse.Center.X;
            float k = ellipse.Center.Z;

            if (Math.Abs(lineDir.X) < 0.0001)
            {
                //Prevent 0 div
                lineDir.X = 0.0001f;
            }

            float m = lineDir.Z / lineDir.X;
            float t = linePos.Z - m * linePos.X;

            float m2 = m * a / b;
            float k2 = (m * h + t - k) / b;

            float discriminant = m2 * m2 - k2 * k2 + 1;
            // Returns without any signal, so a caller can tell a miss only by filling collisionPos
            // beforehand.
            if (discriminant < 0)
            {
                //Missed
                return;
            }
            discriminant = (float)Math.Sqrt(discriminant);
            if (discriminant == 0)
            {
                //Tangent
                collisionPos[0].X = (-a * m2 * k2) / (1 + m2 * m2) + h;
                collisionPos[0].Z = m * collisionPos[0].X + t;
                collisionPos[0].Y = ellipse.Center.Y;
            }
            else
            {
                collisionPos[0].X = (a * (-(m2 * k2) - discriminant)) / (1 + m2 * m2) + h;
                collisionPos[0].Z = m * collisionPos[0].X + t;
                collisionPos[0].Y = ellipse.Center.Y;

                collisionPos[1].X = (a * (-(m2 * k2) + discriminant)) / (1 + m2 * m2) + h;
                collisionPos[1].Z = m * collisionPos[1].X + t;
                collisionPos[1].Y = ellipse.Center.Y;
            }
        }

        /// <summary>
        /// Tests for overlap between a ray and an ellipse.
        /// </summary>
        /// <param name="lineDir">Direction of the Ray</param>
        /// <param name="linePos">Position of the Ray</param>
        /// <param name="ellipsePos">Position of the Ellipse</param>
        /// <param name="eRadiusX">Radius of the 2D Ellipse's X-Axis</param>
        /// <param name="eRadiusY">Radius of the 2D Ellipse's Y-Axis</param>
        /// <returns>Whether the ray overlaps the ellipse</returns>
        public static bool LineEllipseIntersect(Vector2 lineDir, Vector2 linePos, Vector2 ellipsePos, float eRadiusX, float eRadiusY)
        {
            //Make sure the ellipse is not behind the ray's direction
            Vector2 aim = lineDir;
            Vector2 dif = ellipsePos - linePos;
            float dot = Vector2.Dot(aim, dif);
            if (dot < 0) return false;

            float a = eRadiusX;
            float b = eRadiusY;
            float h = ellipsePos.X;
            float k = ellipsePos.Y;

            float m = 0;
            // A near-vertical line gets a tiny X, as in the other overloads, so m stays finite.
            if (Math.Abs(lineDir.X) < 0.0001f) lineDir.X = 0.0001f;
            m = lineDir.Y / lineDir.X;
            float t = linePos.Y - m * linePos.X;

            float m2 = m * a / b;
            float k2 = (m * h + t - k) / b;

            float discriminant = m2 * m2 - k2 * k2 + 1;
            if (discriminant < 0)
            {
                //Missed
                return false;
            }

            // Only the sign of the discriminant is checked, and no points are computed.
            return true;
        }
    }
}
