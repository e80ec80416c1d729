/*
 * Builds a perspective warp for the light's shadow map so that shadow texels crowd toward the
 * viewer. ComputeLispSMMatrix projects the camera frustum corners, for the full view range and for
 * a shorter LispSMDistance range, into the light's 2D shadow space and wraps each set in a convex
 * hull. It derives a trapezoid around the projected view direction and asks SetTrapezoidResolution
 * for the matrix. That method places a projection eye behind the trapezoid, builds its four
 * corners and hands them to MapTrapezoidToSquare, which uses Intersect. The static arrays and
 * hulls are scratch space shared by every call, so each call overwrites the previous call's data.
 */
using System;
using System.Linq;

using Game.SceneManagement.Objects;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.VideoManagement
{
    static class LispSM
    {
        static Vector3[] camFrustumWorld = new Vector3[8];
        static Vector3[] LispSMFrustumWorld = new Vector3[8];
        static Vector2[] camFrustumDevice = new Vector2[8];
        static Vector2[] LispSMFrustumDevice = new Vector2[8];

        static ConvexHull2D camConvexHull = new ConvexHull2D();
        static ConvexHull2D LispSMConvexHull = new ConvexHull2D();

        /// <summary>
        /// Computes the point of intersection of the lines g and h
        /// </summary>
        /// <param name="g0">The start vertex of edge g</param>
        /// <param name="g1">The end   vertex of edge g</param>
        /// <param name="h0">The start vertex of edge h</param>
        /// <param name="h1">The end   vertex of edge h</param>
        /// <returns>The point of intersection</returns>
        public static Vector2 Intersect(Vector2 g0, Vector2 g1, Vector2 h0, Vector2 h1)
        {
            Vector2 hit = Vector2.Zero;

            // This is the determinant form of line intersection: x = det(det(g0,g1), gx diff;
            // det(h0,h1), hx diff) / det(g diff; h diff). For example, g from (0,0) to (2,2) and h
            // from (0,2) to (2,0) give a denominator of -8, w = 0 and m = -4, so x = -8 / -8 = 1
            // and y = 1, which is the point (1,1). If the lines are parallel, the denominator is
            // zero and the result is infinite or NaN.
            hit.X = hit.Y = 1.0f / MathHelper2D.Determinant(g0.X - g1.X, g0.Y - g1.Y, h0.X - h1.X, h0.Y - h1.Y);
            float w = MathHelper2D.Determinant(g0.X, g0.Y, g1.X, g1.Y);
            float m = MathHelper2D.Determinant(h0.X, h0.Y, h1.X, h1.Y);
            hit.X *= MathHelper2D.Determinant(w, g0.X - g1.X, m, h0.X - h1.X);
            hit.Y *= MathHelper2D.Determinant(w, g0.Y - g1.Y, m, h0.Y - h1.Y);

            return hit;
        }

        /// <summary>
        /// Computes and outputs the LispSM matrix that maps vertices of the trapezoid described by the unit square onto it.
        /// </summary>
        /// <param name="TR">LispSM matrix output</param>
        public static void MapTrapezoidToSquare(out Matrix TR, Vector2 t0, Vector2 t1, Vector2 t2, Vector2 t3)
        {
            float nx01, ny01;
            Vector2 tmp;

            // The matrix is built row by row as if it acted on column vectors (x, y, 0, 1). Row 1
            // makes x, row 2 makes y and row 4 makes w. The transpose at the end turns it into
            // XNA's row-vector form.
            nx01 = 0.5f * (t2.X - t3.X); // horizontal, intersects t0 and t1
            ny01 = 0.5f * (t2.Y - t3.Y);

            TR = Matrix.Identity;
            TR.M11 = nx01;
            TR.M12 = ny01;
            TR.M14 = nx01 * nx01 + ny01 * ny01;
            TR.M21 = ny01;
            TR.M22 = -nx01;
            TR.M24 = nx01 * ny01 - ny01 * nx01;
            // The crossing of edges t0-t3 and t1-t2 is the trapezoid's apex. The translation moves
            // this apex to the origin, so after this step both side edges pass through (0,0).
            tmp = Intersect(t0, t3, t1, t2);
            TR.M14 = -Vector2.Dot(new Vector2(TR.M11, TR.M12), tmp);
            TR.M24 = -Vector2.Dot(new Vector2(TR.M21, TR.M22), tmp);

            //Step2
            nx01 = Vector2.Dot(new Vector2(TR.M11, TR.M12), t2) + TR.M14;
            ny01 = Vector2.Dot(new Vector2(TR.M21, TR.M22), t2) + TR.M24;
            float nx23 = Vector2.Dot(new Vector2(TR.M11, TR.M12), t3) + TR.M14;
            float ny23 = Vector2.Dot(new Vector2(TR.M21, TR.M22), t3) + TR.M24;
            // The shear factor is chosen so that t2 and t3 get opposite x values, which centres
            // the far edge on the y axis.
            nx01 = -(nx01 + nx23) / (ny01 + ny23);
            TR.M11 = TR.M11 + TR.M21 * nx01;
            TR.M12 = TR.M12 + TR.M22 * nx01;
            TR.M14 = TR.M14 + TR.M24 * nx01;

            //Step3
            nx01 = Vector2.Dot(new Vector2(TR.M11, TR.M12), t2) + TR.M14;
            ny01 = Vector2.Dot(new Vector2(TR.M21, TR.M22), t2) + TR.M24;
            // Both rows are divided by t2's coordinates, so t2 maps to (1,1) at this point.
            nx01 = 1.0f / nx01;
            ny01 = 1.0f / ny01;
            TR.M11 = TR.M11 * nx01;
            TR.M12 = TR.M12 * nx01;
            TR.M14 = TR.M14 * nx01;
            TR.M21 = TR.M21 * ny01;
            TR.M22 = TR.M22 * ny01;
            TR.M24 = TR.M24 * ny01;

            //Step4
            TR.M41 = TR.M21;
            TR.M42 = TR.M22;
            TR.M44 = TR.M24;
            TR.M24 = TR.M24 + 1.0f;

            nx01 = Vector2.Dot(new Vector2(TR.M21, TR.M22), t0) + TR.M24;
            ny01 = Vector2.Dot(new Vector2(TR.M41, TR.M42), t0) + TR.M44;
            nx23 = Vector2.Dot(new Vector2(TR.M21, TR.M22), t2) + TR.M24;
            ny23 = Vector2.Dot(new Vector2(TR.M41, TR.M42), t2) + TR.M44;
            // This shift sets y/w for t0 and y/w for t2 to opposite values, so their midpoint
            // lands at 0.
            nx01 = -0.5f * (nx01 / ny01 + nx23 / ny23);
            TR.M21 = TR.M21 + TR.M41 * nx01;
            TR.M22 = TR.M22 + TR.M42 * nx01;
            TR.M24 = TR.M24 + TR.M44 * nx01;

            nx01 = Vector2.Dot(new Vector2(TR.M21, TR.M22), t0) + TR.M24;
            ny01 = Vector2.Dot(new Vector2(TR.M41, TR.M42), t0) + TR.M44;
            // Scaling y by -w/y of t0 sends t0 to y/w = -1. Because the shift above made the
            // values symmetric, t2 then lands at +1.
            nx23 = -ny01 / nx01;
            TR.M21 = TR.M21 * nx23;
            TR.M22 = TR.M22 * nx23;
            TR.M24 = TR.M24 * nx23;

            // After the transpose, the 180 degree rotation about Z negates x and y of the result.
            TR = Matrix.Transpose(TR) * Matrix.CreateRotationZ(MathHelper.ToRadians(180));
        }

        /// <summary>
        /// Computes the LispSM matrix, given the trapezoid shape defined by its bottom and top edges
        /// </summary>
        /// <param name="percentage"> Parameter that controls the distribution of the shadow map resolution.  </param>
        /// <param name="d1">The distance of the top line from the near endpoint</param>
        /// <param name="bottom">bottom line of the trapezoid obtained by intersecting shadow frustum plane and light plane</param>
        /// <param name="top">top line of the trapezoid</param>
        /// <param name="lineofsight">line of view of the eye towards shadow frustum</param>
        /// <param name="eyeTrans">transform eye-frustum in device coordinates</param>
        public static void SetTrapezoidResolution(out Matrix N, float percentage, float d1, Ray2D bottom, Ray2D top, Ray2D lineofsight, Vector2[] eyeTrans)
        {
            Vector2 u, w;
            float minLAngle, minRAngle, currentAngle;
            int minLFrustumVertex = 0, minRFrustumVertex = 0;
            float angle;

            // Compute the distance between bottom and top line
            u = bottom.Position;
            // d is measured from the bottom ray's origin to the top line, so it is the gap between
            // the two parallel edges.
            float d = Math.Abs(top.SignedDistanceFromPoint(u));

            // Compute the shadow map distance
            angle = -(2.0f * percentage / 100 - 1);
            // dNear = d·d1·(1+angle) / (d − 2·d1 − d·angle). For example, p = 50 with d = 10 and
            // d1 = 2 gives 20/6 ≈ 3.33, and p = 100 gives 0, which puts the eye on the top line.
            // If the denominator reaches zero, dNear is infinite.
            float dNear = ((d * d1) + (d * d1 * angle)) / ((d) - (2 * d1) - (d * angle));

            // Compute the eye position
            Vector2 leftMax, rightMax, eyepoint;

            // Plane original position in shadow map projective space
            MathHelper2D.RayIntersect(out leftMax, top, lineofsight);
            MathHelper2D.RayIntersect(out rightMax, bottom, lineofsight);

            // Changing shadow map projective space positioning distance d1
            Vector2 ds = rightMax - leftMax;
            // dRatio is negative, so the eye moves dNear units from leftMax away from rightMax,
            // onto the far side of the top line.
            float dRatio = -dNear / ds.Length();
            eyepoint = leftMax + (ds) * dRatio;

            //Finding min angles left and right
            //find candidate for left angle
            minLAngle = minRAngle = float.MaxValue;
            w = eyepoint - leftMax;
            w.Normalize();

            // Only corners 4 to 7 are tested. CounterClockwise sorts each corner to one side of
            // the line from leftMax to rightMax. On each side, the corner whose direction from the
            // eye makes the smallest angle with w is kept. If no corner falls on a side, that
            // side's index stays 0 and eyeTrans[0] is used.
            for (int frustumIndex = 4; frustumIndex < 8; frustumIndex++)
            {
                u = eyeTrans[frustumIndex] - eyepoint;
                u.Normalize();
                currentAngle = (float)Math.Acos(Vector2.Dot(u, w));
                if (MathHelper2D.CounterClockwise(leftMax, rightMax, eyeTrans[frustumIndex]) < 0)
                {
                    if (currentAngle < minLAngle)
                    {
                        minLAngle = currentAngle;
                        minLFrustumVertex = frustumIndex; //index of the point of the far plane wich min angle ie MAX_X
                    }
                }
                else if (currentAngle < minRAngle)
                {
                    minRAngle = currentAngle;
                    minRFrustumVertex = frustumIndex; //index of the point of the far plane wich min angle ie MIN_X
                }
            }

            //vertices of the plane far (MAX_X, MIN_X) with light ray
            Vector2 p20 = eyeTrans[minLFrustumVertex];
            Vector2 p21 = eyeTrans[minRFrustumVertex];

            // Both rays start at the eye and pass through the chosen corners. Where they cross the
            // bottom and top lines gives the four trapezoid corners below.
            Ray2D LeftLine = new Ray2D(eyepoint, p21 - eyepoint);
            Ray2D RightLine = new Ray2D(eyepoint, p20 - eyepoint);

            //intersect left ray with near-shadow frustum plane. Obtains P0
            Vector2 i0;
            MathHelper2D.RayIntersect(out i0, bottom, LeftLine);

            //intersect right ray with near-shadow frustum plane. Obtains P1
            Vector2 i1;
            MathHelper2D.RayIntersect(out i1, bottom, RightLine);

            //intersect right ray with far-shadow frustum. Obtains P2
            Vector2 i2;
            MathHelper2D.RayIntersect(out i2, top, RightLine);

            //intersect left ray with far-shadow frustum. Obtains P3
            Vector2 i3;
            MathHelper2D.RayIntersect(out i3, top, LeftLine);

            // The corner order passed here (i1, i0, i3, i2 as t0 to t3) decides which corner maps
            // to which end of the square.
            MapTrapezoidToSquare(out N, i1, i0, i3, i2);
        }

        public static Matrix ComputeLispSMMatrix(CameraObject camera, LightObject light, float LispSMDistance, float percentage, int shadowMapHeight)
        {
            // Compute both frustums...
            camera.GetFrustumWorld(camera.renderData.nearPlaneDistance, camera.renderData.farPlaneDistance, ref camFrustumWorld);
            // This second frustum uses the same near plane but ends at LispSMDistance. Its hull
            // gives the region whose area the warp tries to enlarge.
            camera.GetFrustumWorld(camera.renderData.nearPlaneDistance, LispSMDistance, ref LispSMFrustumWorld);

            // ...transform the coordinates in the lightViewProj space...
            for (int i = 0; i < 8; ++i)
            {
                // Only X and Y of the transformed corners are kept, so both frustums become 2D
                // point sets in the shadow map plane.
                Vector3 result;
                Vector3 camCorner = camFrustumWorld[i];
                Vector3.Transform(ref camCorner, ref light.renderData.shadowViewProjectionMatrix, out result);
                camFrustumDevice[i].X = result.X;
                camFrustumDevice[i].Y = result.Y;

                Vector3 lispSMCorner = LispSMFrustumWorld[i];
                Vector3.Transform(ref lispSMCorner, ref light.renderData.shadowViewProjectionMatrix, out result);
                LispSMFrustumDevice[i].X = result.X;
                LispSMFrustumDevice[i].Y = result.Y;
            }

            //2.compute up vector as cross product of (front,plane)
            // plane
            //points lc and lf in the frame of reference of the shadow map!
            //lookat is useless!
            Vector3 lc = camFrustumWorld[0] + (camFrustumWorld[2] - camFrustumWorld[0]) * 0.5f;
            Vector3 lf = camFrustumWorld[4] + (camFrustumWorld[6] - camFrustumWorld[4]) * 0.5f;
            Vector3.Transform(ref lc, ref light.renderData.shadowViewProjectionMatrix, out lc);
            Vector3.Transform(ref lf, ref light.renderData.shadowViewProjectionMatrix, out lf);
            Vector2 near = new Vector2(lc.X, lc.Y);
            Vector2 far = new Vector2(lf.X, lf.Y);

            Ray2D front = new Ray2D(near, far - near);

            camConvexHull.Construct(camFrustumDevice);
            LispSMConvexHull.Construct(LispSMFrustumDevice);

            //3.find min/max points of the points of the near plane in that direction
            Ray2D ortho = front.Ortho();
            // The point MaxPointToLine picks against the line perpendicular to the view fixes
            // where the bottom edge of the trapezoid is placed.
            Vector2 maxPoint = ortho.MaxPointToLine(camConvexHull.vertices);

            //4.Find min/max points of the points in the front direction passing through the maximum point found
            //at the previous step.
            //These are the extremes of the Convex Hull
            Ray2D parallelOrtho = ortho.Parallel(maxPoint);
            Vector2 maxPointFront = parallelOrtho.MaxPointToLine(camConvexHull.vertices);

            //4.5 Computing the light direction
            Ray2D parallelFront = parallelOrtho.Parallel(maxPointFront);
            Vector2 closestPoint = parallelFront.MaxPointToLine(LispSMConvexHull.vertices);

            //5.Compute the resolution of the shadow map
            float d1 = Math.Abs(parallelFront.SignedDistanceFromPoint(closestPoint));
            Matrix frustumN = Matrix.Identity;

            float currentPercentage, minArea, percentageStep;
            minArea = 0.0f;

            // The percentage drops by 100/shadowMapHeight on each step. For example, a height of
            // 1024 gives a step of about 0.098.
            percentageStep = 100.0f / shadowMapHeight;
            currentPercentage = percentage;
            // The search keeps lowering the percentage while the warped hull area does not shrink.
            // It stops at the first drop, rebuilding frustumN for the step before it, or once the
            // percentage falls below zero, with frustumN from the last step.
            while (currentPercentage >= 0.0f)
            {
                // Setting up shadow map resolution
                SetTrapezoidResolution(out frustumN, currentPercentage, d1, parallelOrtho, parallelFront, front, camFrustumDevice);

                // Computing overlapping area
                Vector2[] pts = new Vector2[LispSMConvexHull.vertices.Length];
                for (int i = 0; i < pts.Length; i++)
                {
                    Vector4 resultPT = Vector4.Transform(new Vector4(LispSMConvexHull.vertices[i].X, LispSMConvexHull.vertices[i].Y, 0.0f, 1.0f), frustumN);
                    pts[i] = new Vector2(resultPT.X, resultPT.Y);
                }
                float computedArea = ConvexHull2D.FindArea(pts);

                // minArea starts at 0, so a negative first area ends the loop at once and leads to
                // the identity result.
                if (computedArea < minArea)
                {
                    currentPercentage += percentageStep;
                    SetTrapezoidResolution(out frustumN, currentPercentage, d1, parallelOrtho, parallelFront, front, camFrustumDevice);
                    break;
                }

                minArea = computedArea;
                currentPercentage -= percentageStep;
            }

            // Fallback to standard SM if no gain
            if (minArea < 1.0f)
            {
                return Matrix.Identity;
            }

            return frustumN;
        }
    }
}
