using System;

using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Physics {
    /// <summary>
    /// Static helpers for angles, vector normalisation and random aim deviation, tuned for speed
    /// over exactness.
    /// </summary>
    internal class SpecialMath {
        #region Radian Factor
        /// <summary>
        /// Multiply degrees by this to get radians, e.g. 90 * RADIAN_FACTOR is about 1.5708.
        /// </summary>
        public const float RADIAN_FACTOR = (float)Math.PI / 180;

        #endregion Radian Factor

        #region Angle Constants
        public const float RAD_20DEG = RADIAN_FACTOR * 20;
        public const float RAD_30DEG = RADIAN_FACTOR * 30;
        public const float RAD_70DEG = RADIAN_FACTOR * 70;
        public const float RAD_45DEG = RADIAN_FACTOR * 45;
        public const float RAD_60DEG = RADIAN_FACTOR * 60;
        public const float RAD_90DEG = RADIAN_FACTOR * 90;
        public const float RAD_150DEG = RADIAN_FACTOR * 150;
        public const float RAD_270DEG = RADIAN_FACTOR * 270;

        #endregion Angle Constants

        #region Fast Square Root

        /// <summary>
        /// One shared instance is reused by every call, so SqrtApprox is not safe to call from
        /// several threads at once.
        /// </summary>
        static SquareRootApproximator sqrtApproximator = new SquareRootApproximator();

        /// <summary>
        /// Fast approximate square root using bit manipulation of the float representation.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>

        public static float SqrtApprox(float value) {
            // Writing the float overwrites the int in the same four bytes, which
            // ApproximateSquareRoot then works on.
            sqrtApproximator.x = value;
            return sqrtApproximator.ApproximateSquareRoot();
        }

        #region SquareRootApproximator
        /// <summary>
        /// Explicit layout with both fields at offset 0 lets the float's bits be read and changed
        /// as an int without unsafe code.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
        private struct SquareRootApproximator {
            [System.Runtime.InteropServices.FieldOffset(0)]
            public float x;

            [System.Runtime.InteropServices.FieldOffset(0)]
            public int n;

            public float ApproximateSquareRoot() {
                // Subtracting 1 << 23 lowers the exponent field by one, halving the shift then
                // roughly halves the exponent, and adding 1 << 29 restores the bias; the result is
                // a rough root, e.g. 4 gives exactly 2 and 2 gives 1.5.
                n -= 1 << 23;
                // Arithmetic shift, so a negative input gives a meaningless result rather than
                // NaN.
                n >>= 1;
                n += 1 << 29;
                return x;
            }
        }
        #endregion SquareRootApproximator

        #endregion Fast Square Root

        #region Normalize Vector
        public static void NormalizeVector(ref Vector4 vector) {
            float len = vector.X * vector.X + vector.Y * vector.Y + vector.Z * vector.Z + vector.W * vector.W;
            // Lengths whose square lies within 0.99 to 1.01 count as already unit and are left
            // untouched, which skips the work for the common case.
            if (len > 1.01f || len < 0.99f) {
                // A zero vector gives an approximate root of about zero, so the factor becomes
                // huge or infinite and the components are not usable afterwards.
                len = 1f / SqrtApprox(len);
                vector.X = vector.X * len;
                vector.Y = vector.Y * len;
                vector.Z = vector.Z * len;
                vector.W = vector.W * len;
            }
        }
        public static void NormalizeVector(ref Vector3 vector) {
            float len = vector.X * vector.X + vector.Y * vector.Y + vector.Z * vector.Z;
            if (len > 1.01f || len < 0.99f) {
                len = 1f / SqrtApprox(len);
                vector.X = vector.X * len;
                vector.Y = vector.Y * len;
                vector.Z = vector.Z * len;
            }
        }
        public static void NormalizeVector(ref Vector2 vector) {
            float len = vector.X * vector.X + vector.Y * vector.Y;
            if (len > 1.01f || len < 0.99f) {
                len = 1f / SqrtApprox(len);
                vector.X = vector.X * len;
                vector.Y = vector.Y * len;
            }
        }
        #endregion Normalize Vector

        #region Another Angular Method

        public static float AngularDifference(Vector2 nodeOne, Vector2 nodeTwo) {
            float nodeOneAngle = (float)System.Math.Atan2((double)nodeOne.Y, (double)nodeOne.X);
            float nodeTwoAngle = (float)System.Math.Atan2((double)nodeTwo.Y, (double)nodeTwo.X);
            return AngularDifference(nodeOneAngle, nodeTwoAngle);
        }

        public static float AngularDifference(Vector3 nodeOne, Vector3 nodeTwo) {
            // Uses the X/Z plane, ignoring Y, so this is the heading around the vertical axis.
            float nodeOneAngle = (float)System.Math.Atan2((double)nodeOne.Z, (double)nodeOne.X);
            float nodeTwoAngle = (float)System.Math.Atan2((double)nodeTwo.Z, (double)nodeTwo.X);
            return AngularDifference(nodeOneAngle, nodeTwoAngle);
        }

        /// <summary>
        /// Result is in the range 0 up to but not including two pi, measured from nodeOne to
        /// nodeTwo.
        /// </summary>
        public static float AngularDifference2PI(Vector3 nodeOne, Vector3 nodeTwo) {
            float nodeOneAngle = (float)System.Math.Atan2((double)nodeOne.Z, (double)nodeOne.X);
            float nodeTwoAngle = (float)System.Math.Atan2((double)nodeTwo.Z, (double)nodeTwo.X);
            // C# % keeps the sign of the dividend, so a negative difference is shifted into range
            // below.
            float difference = (nodeTwoAngle - nodeOneAngle) % MathHelper.TwoPi;
            if (difference < 0) {
                difference += MathHelper.TwoPi;
            }
            return difference;
        }

        #endregion Another Angular Method

        #region Another Another Angular Method
        /// <summary>
        /// Sine is negated so a positive angle turns towards negative Y, matching Angle(Vector3),
        /// which uses -Z.
        /// </summary>
        public static Vector2 CreateUnitVectorFromAngle(float angle) {
            float x = (float)System.Math.Cos((double)angle);
            float y = (float)-System.Math.Sin((double)angle);
            return new Vector2(x, y);
        }

        /// <summary>
        /// Y is forced to 0 so the result always lies flat in the X/Z plane.
        /// </summary>
        public static void CreateUnitVectorFromAngle(float angle, ref Vector3 result) {
            result.X = (float)System.Math.Cos((double)angle);
            result.Y = 0;
            result.Z = (float)-System.Math.Sin((double)angle);
        }

        #endregion Another Another Angular Method

        #region A Third Angular Method

        /// <summary>
        /// Signed heading difference in the X/Z plane, wrapped into about -pi to pi.
        /// </summary>
        public static float PositiveOrNegativeAngularDifference(Vector3 nodeOne, Vector3 nodeTwo) {
            float nodeOneAngle = (float)System.Math.Atan2((double)nodeOne.Z, (double)nodeOne.X);
            float nodeTwoAngle = (float)System.Math.Atan2((double)nodeTwo.Z, (double)nodeTwo.X);
            // Atan2 values lie in -pi to pi, so a raw difference can reach two pi and is wrapped
            // back by one turn; e.g. -3 to 3 gives 6 - 2pi, about -0.28.
            if (nodeTwoAngle - nodeOneAngle > MathHelper.Pi) {
                return nodeTwoAngle - nodeOneAngle - MathHelper.TwoPi;
            } else if (nodeOneAngle - nodeTwoAngle > MathHelper.Pi) {
                return nodeTwoAngle - (nodeOneAngle - MathHelper.TwoPi);
            } else {
                return nodeTwoAngle - nodeOneAngle;
            }
        }

        public static float PositiveOrNegativeAngularDifference(Vector2 nodeOne, Vector2 nodeTwo) {
            // The 2D Y becomes Z so the Vector3 overload's X/Z plane lines up with 2D X/Y.
            return PositiveOrNegativeAngularDifference(new Vector3(nodeOne.X, 0, nodeOne.Y), new Vector3(nodeTwo.X, 0, nodeTwo.Y));
        }

        #endregion A Third Angular Method

        #region Angular Method up straight to a BRICK WALL -.-

        /// <summary>
        /// Calculates the angle of the vector in radian (0 to two pi).
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <returns>Radian angle from (0 to two pi).</returns>
        public static float Angle(Vector3 vector) {
            // Z is negated so the angle grows in the same turning direction as
            // CreateUnitVectorFromAngle produces.
            float angle = (float)System.Math.Atan2((double)-vector.Z, (double)vector.X);
            if (angle < 0) {
                return MathHelper.TwoPi + angle;    //only if angle is negative, Add 360(two pi) degrees
            } else {
                return angle;
            }
        }
        public static float Angle(Vector2 vector) {
            float angle = (float)System.Math.Atan2((double)vector.Y, (double)vector.X);
            if (angle < 0) {
                return MathHelper.TwoPi + angle;    //only if angle is negative, Add 360(two pi) degrees
            } else {
                return angle;
            }
        }
        /// <summary>
        /// Returns the unsigned smallest angle between two headings, 0 to pi, e.g. 0.1 and 6.2 give
        /// about 0.183.
        /// </summary>
        public static float AngularDifference(float angleOne, float angleTwo) {
            float difference = (angleTwo - angleOne) % MathHelper.TwoPi;
            if (difference > MathHelper.Pi) {
                return MathHelper.TwoPi - difference;
            } else if (difference < -MathHelper.Pi) {
                return MathHelper.TwoPi + difference;
            } else if (difference > 0) {
                return difference;
            } else {
                return -difference;
            }
        }

        #endregion Angular Method up straight to a BRICK WALL -.-

        #region Shortest Angle
        public static float ShortestAngel(Vector3 v1, Vector3 v2) {
            // A zero-length input divides by zero and yields NaN; cos is clamped because rounding
            // can push it just past 1, out of Acos range.
            float cos = Vector3.Dot(v1, v2) / (v1.Length() * v2.Length());
            cos = MathHelper.Clamp(cos, -1.0f, 1.0f);
            return (float)Math.Acos((double)cos);
        }

        #endregion Shortest Angle

        #region Rotation by the gpwiki
        /// <summary>
        /// Gets the angle that a up vector would have to be rotate
        /// by in order to face towards the given direction
        /// * Optimized for when you don't care about the
        /// * tilt angle (sideways angle)
        /// * (If you do care about the tilt angle, you should
        /// * just create a rotation matrix using Matrix.CreateWorld.)
        /// </summary>
        /// <param name="FromVector">Should be a forwards facing vector</param>
        /// <param name="DestVector">The direction the FromVector should face</param>
        /// <param name="DestVectorsRight">Should be the right
        /// * pointing vector of the DestVector.
        /// * For example, use Matrix.Right, if DestVector
        /// * is a direction based on that matrix.
        /// * DestVectorsRight is for determining
        /// * whether the destvector is to the player's
        /// * right or left.</param>
        /// <returns>The angle that the FromVector should be
        /// * rotated around the axis CrossProduct(FromVector,DestVector)</returns>
        public static float GetSignedAngleBetween2DVectors(
            Vector3 FromVector,
            Vector3 DestVector,
            Vector3 DestVectorsRight) {
            //Normalzie our input vectors:
            FromVector.Normalize();
            // Parameters are passed by value, so normalising here does not change the caller's
            // vectors.
            DestVector.Normalize();
            DestVectorsRight.Normalize();

            //Get the dot product, and calculate the angle between the
            //* two vectors:
            float Dot = Vector3.Dot(FromVector, DestVector);
            //Get the dot product with the right pointing vector of DestVector
            //* We'll use this to determine whether to return positive or negative
            //* angles
            float DotWithDestRight = Vector3.Dot(FromVector, DestVectorsRight);
            //The dot product returns a cosine between -1 and 1
            //* so we can use Math.Acos to get the angle in radians:
            Dot = MathHelper.Clamp(Dot, -1.0f, 1.0f);
            // The clamp above keeps rounding error from pushing the value out of Acos range, which
            // would give NaN.
            float ReturnAngle = (float)System.Math.Acos(Dot);

            //The above line (Math.Acos) will always return a positive angle
            //* We need it either positive or negative, so we can face the
            //* right direction
            //* For example, the object we are rotating should turn to the left,
            //* or to the right... so we need possible negative angles:
            if (DotWithDestRight < 0) ReturnAngle *= -1;

            return ReturnAngle;
        }
        /// <summary>
        /// Shortest-arc rotation from source to dest; both are expected to be unit length, since d
        /// is used directly as the cosine.
        /// </summary>
        public static Quaternion GetRotationTo(Vector3 source, Vector3 dest) {
            float d = Vector3.Dot(source, dest);

            // Vectors already equal need no rotation.
            if (Math.Abs(d - 1.0f) < 0.000001f) {
                return Quaternion.Identity;
            }
            // For opposite vectors the cross product is zero, so any axis at right angles to
            // source is built instead and a half-turn is returned.
            if (Math.Abs(d + 1.0f) < 0.000001f) {
                // Generate an axis
                dest.X = 0;
                dest.Y = -source.Z;
                dest.Z = source.Y;
                float len = ((dest.Y * dest.Y) + (dest.Z * dest.Z));
                // If source lies along X the first perpendicular is zero, so a second one from X
                // and Z is used.
                if (Math.Abs(len) < 0.000001f) {
                    dest.X = source.Z;
                    dest.Y = 0;
                    dest.Z = -source.X;
                    len = ((dest.X * dest.X) + (dest.Z * dest.Z));
                }
                float invLen = 1 / (float)Math.Sqrt(len);
                dest.X = dest.X * invLen;
                dest.Y = dest.Y * invLen;
                dest.Z = dest.Z * invLen;
                Quaternion q = Quaternion.Identity;
                q.X = dest.X;
                q.Y = dest.Y;
                q.Z = dest.Z;
                // W of 0 with a unit axis is a 180 degree rotation.
                q.W = 0;
                return q;
            } else {
                // s equals 2cos(theta/2), so dividing the cross product by s gives axis *
                // sin(theta/2) and W = cos(theta/2) without any trigonometry.
                float s = (float)Math.Sqrt((1 + d) * 2);
                float invS = 1 / s;
                Quaternion q = Quaternion.Identity;
                q.X = ((source.Y * dest.Z) - (source.Z * dest.Y)) * invS;
                q.Y = ((source.Z * dest.X) - (source.X * dest.Z)) * invS;
                q.Z = ((source.X * dest.Y) - (source.Y * dest.X)) * invS;
                q.W = s * 0.5f;
                return q;
            }
        }

        #endregion Rotation by the gpwiki

        #region Deviant
        /// <summary>
        /// Not used by RandomDeviant, which takes its randomness from Core.Rand.
        /// </summary>
        static Random random = new Random();

        /// <summary>
        /// Returns a deviant of 'this' vector with a max angle, 'angle' in radians,
        /// and a direction, 'up'.
        /// </summary>
        /// <param name="angle">Angle of departure</param>
        /// <param name="dir">Vector to get the deviant</param>
        /// <param name="up">How the deviant will go</param>
        /// <returns>Deviant vector</returns>
        public static Vector3 RandomDeviant(float angle, Vector3 dir, Vector3 up) {
            // Generate a random vector
            float random = Core.Rand.Unit() * MathHelper.TwoPi; // Get Randomness
            // Spins 'up' around dir by a random amount to pick the side the deviation leans to;
            // dir is expected to be unit length for this to be a pure rotation.
            Quaternion rotation;                            // To store rotation
            float halfAngle = random * 0.5f;
            float sin = (float)Math.Sin(halfAngle);
            float cos = (float)Math.Cos(halfAngle);
            rotation.X = dir.X * sin;
            rotation.Y = dir.Y * sin;
            rotation.Z = dir.Z * sin;
            rotation.W = cos;
            // Create matrix with rotation
            Vector3 rotated = Vector3.Zero;

            float twoX = rotation.X + rotation.X;
            float twoY = rotation.Y + rotation.Y;
            float twoZ = rotation.Z + rotation.Z;
            float twoWX = twoX * rotation.W;
            float twoWY = twoY * rotation.W;
            float twoWZ = twoZ * rotation.W;
            float twoXX = twoX * rotation.X;
            float twoXY = twoY * rotation.X;
            float twoXZ = twoZ * rotation.X;
            float twoYY = twoY * rotation.Y;
            float twoYZ = twoZ * rotation.Y;
            float twoZZ = twoZ * rotation.Z;

            // These lines apply the quaternion's rotation matrix to 'up' directly, avoiding
            // building a Matrix.
            rotated.X = up.X * (1 - twoYY - twoZZ) + up.Y * (twoXY - twoWZ) + up.Z * (twoXZ + twoWY);   //Turns a 90 degree 'up' into a 'up' that will be useful
            rotated.Y = up.X * (twoXY + twoWZ) + up.Y * (1 - twoXX - twoZZ) + up.Z * (twoYZ - twoWX);
            rotated.Z = up.X * (twoXZ - twoWY) + up.Y * (twoYZ + twoWX) + up.Z * (1 - twoXX - twoYY);

            // Rotate 'up'
            angle *= 0.5f;
            sin = (float)Math.Sin(angle);
            cos = (float)Math.Cos(angle);
            rotation.X = rotated.X * sin;
            rotation.Y = rotated.Y * sin;
            rotation.Z = rotated.Z * sin;
            rotation.W = cos;
            // Create matrix with rotation
            rotated = Vector3.Zero;
            twoX = rotation.X + rotation.X;
            twoY = rotation.Y + rotation.Y;
            twoZ = rotation.Z + rotation.Z;
            twoWX = twoX * rotation.W;
            twoWY = twoY * rotation.W;
            twoWZ = twoZ * rotation.W;
            twoXX = twoX * rotation.X;
            twoXY = twoY * rotation.X;
            twoXZ = twoZ * rotation.X;
            twoYY = twoY * rotation.Y;
            twoYZ = twoZ * rotation.Y;
            twoZZ = twoZ * rotation.Z;
            rotated.X = dir.X * (1 - twoYY - twoZZ) + dir.Y * (twoXY - twoWZ) + dir.Z * (twoXZ + twoWY);
            rotated.Y = dir.X * (twoXY + twoWZ) + dir.Y * (1 - twoXX - twoZZ) + dir.Z * (twoYZ - twoWX);
            rotated.Z = dir.X * (twoXZ - twoWY) + dir.Y * (twoYZ + twoWX) + dir.Z * (1 - twoXX - twoYY);

            return rotated;
        }
        #endregion Deviant
    }
}
