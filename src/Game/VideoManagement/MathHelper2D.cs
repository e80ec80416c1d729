/*
 * Static 2D helpers built on the cross product: a line intersection for Ray2D pairs, an
 * orientation test, a signed triangle area and a 2 by 2 determinant.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Game.VideoManagement
{
    static class MathHelper2D
    {
        public static bool RayIntersect(out Vector2 i, Ray2D l1, Ray2D l2)
        {
            // Cross product of the two directions; zero means they are parallel and there is no
            // single crossing.
            float denominator = (l1.Direction.X * l2.Direction.Y) -
                                    (l1.Direction.Y * l2.Direction.X);
            if (Math.Abs(denominator) < float.Epsilon)
            {
                i = Vector2.Zero;
                return false;
            }

            // find t such that r = q+ tm (the point of intersection)
            float numerator = (l1.Direction.Y * (l2.Position.X - l1.Position.X)) -
                (l1.Direction.X * (l2.Position.Y - l1.Position.Y));

            // generic (instead of mathematical literature for 2D space) XZ -> XY (screen)
            float d = numerator / denominator;

            // d solves l1.Position + s*l1.Direction = l2.Position + d*l2.Direction, so the result
            // lies on l2. E.g. l1 from (0,0) along (1,0) and l2 from (2,-1) along (0,1) give d = 1
            // and (2,0). d's sign is not checked.
            i = l2.Position + (d * l2.Direction);

            return true;
        }
    
        public static float CounterClockwise(Vector2 p, Vector2 q, Vector2 r)
        {
            // Twice the signed area of p, q, r: positive when r lies left of the line from p to q,
            // e.g. (0,0), (1,0), (0,1) gives 1; negative when r lies right; zero when collinear.
            return (q.X - p.X) * (r.Y - p.Y) - (r.X - p.X) * (q.Y - p.Y);
        }

        public static float CalcTriangleArea(Vector2 p, Vector2 q, Vector2 r)
        {
            return 0.5f * CounterClockwise(p, q, r);
        }

        public static float Determinant(float a, float b, float c, float d)
        {
            // Determinant of the 2 by 2 matrix with rows (a, b) and (c, d).
            return a * d - b * c;
        }
    }
}
