/*
 * Builds the convex hull of a 2D point set with a Graham scan. Construct picks the lowest point as
 * pivot, sorts the rest by angle around it, then walks them with a stack, dropping any point that
 * makes a clockwise turn, and stores the hull in vertices in counterclockwise order. FindArea sums
 * a triangle fan from the first point, which gives a convex polygon's area when its vertices come
 * in order.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Game.VideoManagement
{
    class ConvexHull2D
    {
        public Vector2[] vertices;

        public ConvexHull2D() { }

        public void Construct(Vector2[] pts)
        {
            // Works on a copy so the caller's array keeps its order.
            Vector2[] arr = (Vector2[])pts.Clone();

            int n = 0;
            int i;

            // The pivot has the lowest Y, with ties going to the larger X. Every other point is
            // level with it or above, so their angles lie between 0 and 180 degrees.
            for (i = 1; i < arr.Length; i++)
                if (arr[i].Y < arr[n].Y || (Math.Abs(arr[i].Y - arr[n].Y) < float.Epsilon && arr[i].X > arr[n].X))
                    n = i;

            Vector2 temp = Vector2.Zero;
            Vector2 pivot = arr[n];

            temp = arr[0];
            arr[0] = arr[n];
            arr[n] = temp;

            int maxIndex;
            Vector2 maxVector;
            float maxCosine;

            int j;
            Vector2 jv;
            float jcosine;

            // Selection sort by the cosine of each point's angle from +X around the pivot, largest
            // first, which orders the points by increasing angle; equal cosines keep the first one
            // found.
            for (i = 1; i < arr.Length - 1; i++)
            {
                maxIndex = i;
                maxVector = arr[i] - pivot;
                maxCosine = Vector2.Dot(Vector2.UnitX, maxVector) / maxVector.Length();
                for (j = i + 1; j < arr.Length; j++)
                {
                    jv = arr[j] - pivot;
                    jcosine = Vector2.Dot(Vector2.UnitX, jv) / jv.Length();
                    if (jcosine > maxCosine)
                    {
                        maxCosine = jcosine;
                        maxIndex = j;
                    }
                }

                if (maxIndex != i)
                {
                    temp = arr[i];
                    arr[i] = arr[maxIndex];
                    arr[maxIndex] = temp;
                }
            }

            vertices = new Vector2[arr.Length];
            // At least two points are needed; the first two sorted points seed the stack.
            vertices[0] = arr[0];
            vertices[1] = arr[1];
            int top = 2;
            int k = 2;
            while (k < arr.Length)
            {
                if (top < 2)
                {
                    vertices[top++] = arr[k++];
                }
                else
                {
                    Vector2 pt1 = vertices[top - 1];
                    Vector2 pt2 = vertices[top - 2];

                    // Left turns and collinear points are pushed, and a right turn pops the top
                    // and rechecks. E.g. square corners plus the centre (1,1): pivot (2,0), then
                    // order (2,2), (0,2), (1,1), (0,0); (1,1) is pushed, then popped when (0,0)
                    // turns right, leaving the four corners.
                    float turn = MathHelper2D.CounterClockwise(pt2, pt1, arr[k]);
                    if (Math.Abs(turn) < float.Epsilon || turn >= 0)
                        vertices[top++] = arr[k++];
                    else
                        top--;
                }
            }
            // Trims the array to the points left on the stack.
            Array.Resize<Vector2>(ref vertices, top);
        }

        public static float FindArea(Vector2[] points)
        {
            float sumOfTriangles = 0.0f;
            for (int i = 1; i < (points.Length - 1); ++i)
            {
                // Absolute triangle areas fanned from points[0]; a 2 by 2 square gives 2 + 2 = 4,
                // and fewer than three points give 0.
                sumOfTriangles += Math.Abs(MathHelper2D.CalcTriangleArea(points[0], points[i], points[i + 1]));
            }
            return sumOfTriangles;
        }
    }
}
