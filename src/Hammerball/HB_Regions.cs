/*
 * Divides the playing field into a grid of 48 square regions and tracks which of them hold the
 * ball. The private constructor lays out the grid once, on the first access to Instance, and
 * Update re-tests every region against the ball's position on each call. Regions is a list of
 * structs, so a change must be made to a copy and written back to the list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Util;
using Belvavio.Engine.Core;

namespace Belvavio.Hammerball
{
    public class HB_Regions
    {
        public struct region
        {
            public Vector2 Coordinates;
            public Vector3 UpLeft;
            public Vector3 UpRight;
            public Vector3 DownLeft;
            public Vector3 DownRight;
            public Vector3 Center;

            public int ID;
            public int Priority;

            public bool ContainsBall;

            public List<HB_Player> Occupants;

            public region(Vector2 coordinates, int id)
            {
                Coordinates = coordinates;
                ID = id;

                Priority = 0;

                // Coordinates is the cell's minimum corner in X and Z; adding 2.5 puts the center
                // in the middle of a 5-unit cell.
                Center = new Vector3(Coordinates.X + 2.5f, 0, Coordinates.Y + 2.5f);

                Occupants = new List<HB_Player>();

                ContainsBall = false;

                UpLeft = Vector3.Zero;
                UpRight = Vector3.Zero;
                DownLeft = Vector3.Zero;
                DownRight = Vector3.Zero;
            }

            public void AddPriority(int modifier)
            {
                Priority += modifier;
            }
            public void SetPriority(int value)
            {
                Priority = value;
            }
            public void SetBallContain(bool value)
            {
                ContainsBall = value;
            }

            
        }
        private static HB_Regions instance;
        public static HB_Regions Instance
        {
            get
            {
                if (instance != null)
                {
                    return instance;
                }
                return instance = new HB_Regions();
            }
        }

        private region TempRegion;
        private float RegionX=-20, RegionY =-15;
        public List<region> Regions = new List<region>();
        private float DistanceToBall;
        private Vector3 DirectionToBall = Vector3.Zero;

        private HB_Regions()
        {
            
            // n runs from 1 to 48: X walks -20 to 15 across 8 columns and Y -15 to 10 over 6 rows,
            // covering X -20 to 20 and Z -15 to 15. Region 1 centers at (-17.5, 0, -12.5) and
            // region 48 at (17.5, 0, 12.5).
            for (int n = 1; n < 49; n++)
            {
                TempRegion = new region(new Vector2(RegionX, RegionY), n);
                // Corners sit 2 units from the center, inside the 5-unit cell.
                TempRegion.UpLeft = new Vector3(TempRegion.Center.X - 2, 0, TempRegion.Center.Z - 2);
                TempRegion.UpRight = new Vector3(TempRegion.Center.X + 2, 0, TempRegion.Center.Z - 2);
                TempRegion.DownLeft = new Vector3(TempRegion.Center.X - 2, 0, TempRegion.Center.Z + 2);
                TempRegion.DownRight = new Vector3(TempRegion.Center.X + 2, 0, TempRegion.Center.Z + 2);
                Regions.Add(TempRegion);
                
                if (RegionX != 15)
                {
                    RegionX += 5;
                }
                else
                {
                    RegionX = -20;
                }
                
                // After every eighth region X has just wrapped to -20, so the row advances here.
                if (n % 8 == 0)
                {
                    RegionY += 5;
                }
            }
            
        }

        public void Update(HB_Ball ball)
        {
            for (int i = 0; i < Regions.Count; i++)
            {
                region r = Regions[i];
                if (IsBallInRadius(2.5f, r.Center, ball))
                {
                    r.SetBallContain(true);
                }
                else
                {
                    r.SetBallContain(false);
                }
                // r is a copy of the struct, so without this write-back the change would be lost.
                Regions[i] = r;
            }
        }

        /// <summary>
        /// Compares squared distances to avoid a square root, and the boundary counts as inside.
        /// The ball's height also counts, since the center has Y 0. With radius 2.5 the circles of
        /// neighbouring regions touch, so a ball exactly on a shared edge marks both.
        /// </summary>
        public bool IsBallInRadius(float radius, Vector3 center, HB_Ball ball)
        {
                radius *= radius;
                DirectionToBall = center - ball.WorldPosition;
                DistanceToBall = DirectionToBall.LengthSquared();

                if (DistanceToBall <= radius)
                { return true; }
                else { return false; }
        }
    }
}
