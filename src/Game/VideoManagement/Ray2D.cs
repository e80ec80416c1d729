/*
 * A 2D ray made of an origin and a direction; the constructor normalizes the direction but the
 * Direction setter does not. It measures the perpendicular distance to points, picks the point
 * farthest from its line, and builds perpendicular or parallel rays.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Game.VideoManagement
{
    struct Ray2D
    {
        private Vector2 position, direction;

        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        public Vector2 Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        public Ray2D(Vector2 _position, Vector2 _direction)
        {
            position = _position;
            direction = Vector2.Normalize(_direction);
        }

        public float SignedDistanceFromPoint(Vector2 p)
        {
            // Cross product of the direction with the offset to p, divided by the direction's
            // length so that set, unnormalized directions still give distances. With origin (0,0)
            // and direction (1,0), p = (0,1) gives -1, so points on the left are negative.
            return ((direction.X * (position.Y - p.Y)) -
                ((position.X - p.X) * direction.Y)) / (direction.Length());
        }

        public Vector2 MaxPointToLine(Vector2[] points)
        {
            float maxOrthoDistance = 0.0f;
            int maxOrthoVertexID = 0;

            // Ties keep the first point, and points[0] is returned when every point lies on the
            // line; an empty array throws at the return.
            for (int i = 0; i < points.Length; ++i)
            {
                float orthoDist = Math.Abs(SignedDistanceFromPoint(points[i]));
                if (orthoDist > maxOrthoDistance)
                {
                    maxOrthoDistance = orthoDist;
                    maxOrthoVertexID = i;
                }
            }

            return points[maxOrthoVertexID];
        }

        public Ray2D Ortho()
        {
            // (-y, x) turns the direction 90 degrees counterclockwise, and the new ray keeps the
            // same origin.
            return new Ray2D(position, new Vector2(-direction.Y, direction.X));
        }

        public Ray2D Parallel(Vector2 q)
        {
            return new Ray2D(q, direction);
        }
    }
}
