/*
 * Builds a trapezoidal shadow-map matrix. The camera frustum and a shorter focus frustum are
 * projected into the light's view-projection space. Two lines perpendicular to the line of sight
 * bracket the 2D convex hulls of those projections, and a trapezoid is fitted around them.
 * SetTrapezoidResolution places the trapezoid's apex from a resolution percentage, and
 * MapTrapezoidToSquare turns the trapezoid into a projective matrix onto the -1..1 square.
 * ComputeTsmMatrix searches over that percentage, and every call overwrites the shared static
 * buffers below.
 */
using System;
using Microsoft.Xna.Framework;

namespace Game.VideoManagement 
{
    using Game.SceneManagement.Objects;
    /**
     * This class calculates the TSM matrix to adjust the orientation and sense of perspective
     * of the shadow map.
     */
    static class TSM
    {
        /// <summary>
        /// Corners of the full camera frustum and of the frustum cut at tsmDistance, filled in
        /// place by GetFrustumWorld on every ComputeTsmMatrix call.
        /// </summary>
        static Vector3[] camFrustumWorld = new Vector3[8];
        static Vector3[] tsmFrustumWorld = new Vector3[8];

        /// <summary>
        /// The x and y of the same eight corners after the light's shadow view-projection
        /// transform.
        /// </summary>
        static Vector2[] camFrustumDevice = new Vector2[8];
        static Vector2[] tsmFrustumDevice = new Vector2[8];

        /// <summary>
        /// Rebuilt from the device arrays on every call; only their vertices are read afterwards.
        /// </summary>
        static ConvexHull2D camConvexHull = new ConvexHull2D();
        static ConvexHull2D tsmConvexHull = new ConvexHull2D();

        /**
         * Computes the intersection between the lines created by points [g0,g1] and [h0,h1].
         *
         * @return Vector2 with the point of intersection 
         */
        public static Vector2 Intersect(Vector2 g0, Vector2 g1, Vector2 h0, Vector2 h1)
        {
            Vector2 P = Vector2.Zero; // intersection point
     
            // Both coordinates start as one over the determinant of the two direction vectors;
            // parallel lines make it zero, so the result becomes infinite or NaN.
            P.X = P.Y = 1f / MathHelper2D.Determinant(g0.X - g1.X, g0.Y - g1.Y,
                                                    h0.X - h1.X, h0.Y - h1.Y);
            // s and t are the cross terms of each point pair, combined below by Cramer's rule; for
            // example, the lines through (0,0),(2,2) and (0,2),(2,0) meet at (1,1).
            float s = MathHelper2D.Determinant(g0.X, g0.Y, g1.X, g1.Y);
            float t = MathHelper2D.Determinant(h0.X, h0.Y, h1.X, h1.Y);
            P.X *= MathHelper2D.Determinant(s, g0.X - g1.X, t, h0.X - h1.X);
            P.Y *= MathHelper2D.Determinant(s, g0.Y - g1.Y, t, h0.Y - h1.Y);
     
            return P;
        }
 
        /**
         * Computes the matrix that transforms a trapezoid defined by the 4 vertices into a square
         * (defined by -1, 1 on the x and y axis).
         *
         * @param[out] TR output matrix 
         * @param[in] t0 first vertex of the trapezoid
         * @param[in] t1 second vertex of the trapezoid
         * @param[in] t2 third vertex of the trapezoid
         * @param[in] t3 fourth vertex of the trapezoid
         *
         */
        public static void MapTrapezoidToSquare(out Matrix TR, 
            Vector2 t0, Vector2 t1, Vector2 t2, Vector2 t3)
        {
            float s;
            Vector2 X;
         
            // Half of the top edge t3→t2 gives the first row (s, t) and its perpendicular (t, -s).
            // Together they rotate and scale so the top edge lies along the x axis.
            s = 0.5f * (t2.X - t3.X);
            float t = 0.5f * (t2.Y - t3.Y);
         
            TR = Matrix.Identity;
            TR.M11 = s;
            TR.M12 = t;
            TR.M14 = s * s + t * t;
            TR.M21 = t;
            TR.M22 = -s;
            TR.M24 = s * t - t * s;
         
            // X is where the legs t0–t3 and t1–t2 meet; the translation below moves it to the
            // origin so both legs pass through it.
            X = Intersect(t0, t3, t1, t2);
         
            TR.M14 = -Vector2.Dot(new Vector2(TR.M11, TR.M12), X);
            TR.M24 = -Vector2.Dot(new Vector2(TR.M21, TR.M22), X);
         
            // These are the x values of t2 and t3 after the translation. The shear below makes
            // their sum zero, centring the top edge on the y axis.
            s = Vector2.Dot(new Vector2(TR.M11, TR.M12), t2) + TR.M14;
            t = Vector2.Dot(new Vector2(TR.M21, TR.M22), t2) + TR.M24;
         
            float lambda = Vector2.Dot(new Vector2(TR.M11, TR.M12), t3) + TR.M14;
            float mu  = Vector2.Dot(new Vector2(TR.M21, TR.M22), t3) + TR.M24;

            s = -(s + lambda) / (t + mu);
         
            TR.M11 = TR.M11 + TR.M21 * s;
            TR.M12 = TR.M12 + TR.M22 * s;
            TR.M14 = TR.M14 + TR.M24 * s;
         
            // Scales both rows so t2 lands at (1, 1).
            s = 1f / (Vector2.Dot(new Vector2(TR.M11, TR.M12), t2) + TR.M14);
            t = 1f / (Vector2.Dot(new Vector2(TR.M21, TR.M22), t2) + TR.M24);
         
            TR.M11 *= s;
            TR.M12 *= s;
            TR.M14 *= s;
         
            TR.M21 *= t;
            TR.M22 *= t;
            TR.M24 *= t;
         
            // Copies the y row into w, then adds one to y, so w equals the old y. The legs, which
            // pass through the origin, become lines of constant x/w.
            TR.M41 = TR.M21;
            TR.M42 = TR.M22;
            TR.M44 = TR.M24;
            TR.M24 += 1f;
         
            // Projected y of t0 and t2; the shift below makes them symmetric about zero.
            s = Vector2.Dot(new Vector2(TR.M21, TR.M22), t0) + TR.M24;
            t = Vector2.Dot(new Vector2(TR.M41, TR.M42), t0) + TR.M44;
         
            lambda =  Vector2.Dot(new Vector2(TR.M21, TR.M22), t2) + TR.M24;
            mu = Vector2.Dot(new Vector2(TR.M41, TR.M42), t2) + TR.M44;

            s = -0.5f * (s / t + lambda / mu);
         
            TR.M21 = TR.M21 + TR.M41 * s;
            TR.M22 = TR.M22 + TR.M42 * s;
            TR.M24 = TR.M24 + TR.M44 * s;

            // Scales the y row so t0's projected y becomes -1; because of the symmetric shift
            // above, t2's becomes +1.
            s = Vector2.Dot(new Vector2(TR.M21, TR.M22), t0) + TR.M24;
            t = Vector2.Dot(new Vector2(TR.M41, TR.M42), t0) + TR.M44;

            lambda = -t / s;

            TR.M21 *= lambda;
            TR.M22 *= lambda;
            TR.M24 *= lambda;
            // The matrix was built for column vectors, so it is transposed for XNA's row-vector
            // order and then rotated 180° about Z.
            TR = Matrix.Transpose(TR) * Matrix.CreateRotationZ(MathHelper.ToRadians(180));
        }
    
        /**
         * Sets the bottom and top lines (rays) and computes the maximum resolution desired on the shadow map.
         *
         * @param percentage percentage of resolution required
         * @param d1 distance to the near plane at the viewer's camera
         * @param bottom bottom ray in view-aligned space
         * @param top top ray in view-aligned space
         */
        public static void SetTrapezoidResolution(out Matrix N, float percentage, float d1, Ray2D bottom, Ray2D top, Ray2D lineofsight, Vector2[] eyeTrans)
        {
            Vector2 pointOnBottomRay = bottom.Position;
            // d3 is the gap between the parallel top and bottom lines, measured from a point on
            // bottom.
            float d3 = Math.Abs(top.SignedDistanceFromPoint(pointOnBottomRay));
            // cu maps a percentage of 0..100 onto 1..-1.
            float cu = -(2 * percentage / 100.0f - 1.0f);
            // For example, percentage 80, d3 10 and d1 2 give cu -0.6 and d2 = 8 / 12 ≈ 0.67. A
            // zero denominator makes d2 infinite.
            float d2 = ((d3 * d1) + (d3 * d1 * cu)) / (d3 - (2 * d1) - (d3 * cu));

            Vector2 at0;
            MathHelper2D.RayIntersect(out at0, top, lineofsight);

            Vector2 at1;
            MathHelper2D.RayIntersect(out at1, bottom, lineofsight);

            // t lies on the line of sight, d2 beyond at0 on the side away from at1; the
            // trapezoid's legs meet there.
            Vector2 at = at1 - at0;
            float atl = -d2 / (at.Length());
            Vector2 t = at0 + (at * atl);

            int index_al = 0;
            int index_ar = 0;
            float ral;
            float rar;
            
            ral = rar = float.MaxValue;

            // at now points from at0 out to t, away from the hull.
            at = t - at0;
            at.Normalize();
            // For the corners at indices 4–7, each side of the line of sight keeps the corner
            // whose direction from t is nearest to at. That is the corner widest from the axis
            // toward the hull, so the two legs through t enclose all four. If no corner lands on a
            // side, its index stays 0 and eyeTrans[0] is used.
            for (int i = 4; i < 8; i++)
            {
                Vector2 q = eyeTrans[i] - t;
                q.Normalize();

                float theta = (float)Math.Acos(Vector2.Dot(q, at));
                if (MathHelper2D.CounterClockwise(at0, at1, eyeTrans[i]) < 0.0f)
                {
                    if (theta < ral)
                    {
                        ral = theta;
                        index_al = i;
                    }
                }
                else
                    if (theta < rar)
                    {
                        rar = theta;
                        index_ar = i;
                    }
            }
        
            Vector2 pal = eyeTrans[index_al];
            Vector2 par = eyeTrans[index_ar];
            // lsb and lst are the trapezoid's legs; crossing them with bottom and top gives its
            // four corners.
            Ray2D lsb = new Ray2D(t, par - t);
            Ray2D lst = new Ray2D(t, pal - t);

            Vector2 t1;
            MathHelper2D.RayIntersect(out t1, bottom, lsb);

            Vector2 t3;
            MathHelper2D.RayIntersect(out t3, bottom, lst);

            Vector2 t4;
            MathHelper2D.RayIntersect(out t4, top, lst);

            Vector2 t2;
            MathHelper2D.RayIntersect(out t2, top, lsb);

            // Vertex order puts the lst leg as t3–t4 and the lsb leg as t1–t2, with t2–t4 on top,
            // matching the t0–t3 and t1–t2 legs MapTrapezoidToSquare expects.
            MapTrapezoidToSquare(out N, t3, t1, t2, t4);
        }

        static public Matrix ComputeTsmMatrix(CameraObject camera, LightObject light, float tsmDistance, float percentage, int shadowMapHeight)
        {
            // The same near plane is used with two far distances: the whole view, and the shorter
            // focus region up to tsmDistance.
            camera.GetFrustumWorld(camera.renderData.nearPlaneDistance, camera.renderData.farPlaneDistance, ref camFrustumWorld);
            camera.GetFrustumWorld(camera.renderData.nearPlaneDistance, tsmDistance, ref tsmFrustumWorld);
            
            // Only x and y of each corner in the light's view-projection space are kept; the rest
            // of the fit is 2D.
            for (int i = 0; i < 8; i++)
            {
                // cam frustum
                Vector3 tmp = Vector3.Transform(camFrustumWorld[i], light.renderData.shadowViewProjectionMatrix);
                camFrustumDevice[i].X = tmp.X;
                camFrustumDevice[i].Y = tmp.Y;

                // tsm frustum
                tmp = Vector3.Transform(tsmFrustumWorld[i], light.renderData.shadowViewProjectionMatrix);
                tsmFrustumDevice[i].X = tmp.X;
                tsmFrustumDevice[i].Y = tmp.Y;
            }

            // Midpoints of corners 0–2 and 4–6 give n and f, whose light-space projections set the
            // line of sight n→f.
            Vector3 n = camFrustumWorld[0] + (camFrustumWorld[2] - camFrustumWorld[0]) * 0.5f;
            Vector3 f = camFrustumWorld[4] + (camFrustumWorld[6] - camFrustumWorld[4]) * 0.5f;

            n = Vector3.Transform(n, light.renderData.shadowViewProjectionMatrix);
            f = Vector3.Transform(f, light.renderData.shadowViewProjectionMatrix);

            Vector2 n2 = new Vector2(n.X, n.Y);
            Vector2 f2 = new Vector2(f.X, f.Y);

            Ray2D lineofsight = new Ray2D(n2, (f2 - n2));

            camConvexHull.Construct(camFrustumDevice);
            tsmConvexHull.Construct(tsmFrustumDevice);

            // bottom and top are perpendicular to the line of sight and pass through hull points
            // picked by MaxPointToLine, so they bracket the camera hull. d1 is how far the focus
            // hull reaches from top.
            Ray2D orthoLine = lineofsight.Ortho();

            Vector2 orthoPoint = orthoLine.MaxPointToLine(camConvexHull.vertices);
            Ray2D bottom = orthoLine.Parallel(orthoPoint);
            Vector2 topPoint = bottom.MaxPointToLine(camConvexHull.vertices);
            Ray2D top = bottom.Parallel(topPoint);
            Vector2 topTsmPoint = top.MaxPointToLine(tsmConvexHull.vertices);
            
            float d1 = Math.Abs(top.SignedDistanceFromPoint(topTsmPoint));

            Matrix T = Matrix.Identity;
            float maxArea = 0.0f;
            // The search step is one shadow-map row as a percentage, for example 100 / 1024 ≈
            // 0.098 for a 1024-row map.
            float decrement = 100f / shadowMapHeight;
            float start = percentage;
            // Lowers the percentage step by step while the focus hull's area after T keeps
            // growing. The first drop ends the search, with T rebuilt for the step before it, and
            // so does start falling below zero.
            while (start >= 0)
            {
                SetTrapezoidResolution(out T, start, d1, bottom, top, lineofsight, camFrustumDevice);
                Vector2[] tmp = new Vector2[tsmConvexHull.vertices.Length];

                for (int i = 0; i < tmp.Length; ++i)
                {
                    // Hull points go through T as (x, y, 0, 1), and only x and y feed the area.
                    Vector4 tmp2 = Vector4.Transform(new Vector4(tsmConvexHull.vertices[i].X, tsmConvexHull.vertices[i].Y, 0, 1), T);
                    tmp[i] = new Vector2(tmp2.X, tmp2.Y);
                }

                float newArea = ConvexHull2D.FindArea(tmp);

                if (newArea < maxArea)
                {
                    start += decrement;
                    SetTrapezoidResolution(out T, start, d1, bottom, top, lineofsight, camFrustumDevice);
                    break;
                }
                else
                {
                    maxArea = newArea;
                    start -= decrement;
                }
            }

            // When the largest area seen is under 1, identity is returned instead of T.
            if (maxArea < 1.0f)
                return Matrix.Identity;
            else
                return T;
        }
    }
}    
