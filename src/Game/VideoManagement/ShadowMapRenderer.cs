/*
 * Renders a depth shadow map for one light and gives the resulting texture to the main renderer.
 * Initialize must run first: it picks a render target format the hardware supports, creates a
 * matching depth buffer and loads the depth techniques, and DrawShadowMap does nothing while the
 * target is missing. UpdateCache groups model instances under their shadow-casting meshes.
 * DrawShadowMap first fits an orthographic light projection around the visible part of the scene
 * in UpdateShadowFrustum, then draws world surfaces and cached instances into the target. After
 * Dispose, every draw call returns at once.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Game.SceneManagement;
using Game.Utils;
using Game.SceneManagement.Objects;
using static Game.SceneManagement.Model;

namespace Game.VideoManagement
{
    public class ShadowMapRenderer : IDisposable
    {
        private RenderTarget2D shadowRenderTarget;
        private DepthStencilBuffer shadowDepthBuffer;
        private Texture2D shadowMap;

        /// <summary>
        /// Set once by Dispose; UpdateShadowFrustum and DrawShadowMap check it and skip all work
        /// afterwards.
        /// </summary>
        public bool IsDisposed;

        public ShadowMapRenderer()
        {

        }

        public bool IsInitialized()
        {
            // Only Initialize creates the target, so this reports whether Initialize has run.
            return (shadowRenderTarget != null);
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;

            // Marking the object before releasing means a second Dispose returns early instead of
            // disposing the resources again.
            IsDisposed = true;

            // dispose shadowmap
            if (shadowRenderTarget != null)
            {
                shadowRenderTarget.Dispose();
            }
            if (shadowDepthBuffer != null)
            {
                shadowDepthBuffer.Dispose();
            }
        }

        public void Initialize(int i_shadowMapSize)
        {
            // select shadowmap render format
            SurfaceFormat shadowMapFormat;
            int shadowMapSize = i_shadowMapSize;

            // Formats are tried from 32-bit float down to 16-bit float, falling back to a colour
            // target when neither can be a render target on the default adapter.
            if (GraphicsAdapter.DefaultAdapter.CheckDeviceFormat(
                DeviceType.Hardware,
                GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Format,
                TextureUsage.Linear,
                QueryUsages.None,
                ResourceType.RenderTarget,
                SurfaceFormat.Single))
            {
                shadowMapFormat = SurfaceFormat.Single;
            }
            else if (GraphicsAdapter.DefaultAdapter.CheckDeviceFormat(
                DeviceType.Hardware,
                GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Format,
                TextureUsage.Linear,
                QueryUsages.None,
                ResourceType.RenderTarget,
                SurfaceFormat.HalfSingle))
            {
                shadowMapFormat = SurfaceFormat.HalfSingle;
            }
            else
            {
                // NOTE: This is quite onerous.
                shadowMapFormat = SurfaceFormat.Color;
            }

            // create shadowmap rander target 
            shadowRenderTarget = new RenderTarget2D(
                 Globals.graphicsDevice,
                 shadowMapSize,                         // width
                 shadowMapSize,                         // height
                 1,                                     // mipLevel
                 shadowMapFormat,                       // format
                 MultiSampleType.None,
                 0,
                 RenderTargetUsage.DiscardContents
                 );

            // Create Depth Buffer for use with Shadow Map Texture  
            shadowDepthBuffer = new DepthStencilBuffer(
                Globals.graphicsDevice,
                shadowMapSize,
                shadowMapSize,
                DepthFormat.Depth24);



            shadowEffect = Globals.contentManager.Load<Effect>("Effects/Main");
            // The colour fallback selects the techniques whose names end in Packed, while either
            // float format uses the plain depth techniques; both pairs come from the same effect.
            if (shadowMapFormat != SurfaceFormat.Color)
            {
                drawWorldDepthTechnique = shadowEffect.Techniques["DrawWorldDepth"];
                drawObjectDepthTechnique = shadowEffect.Techniques["DrawObjectDepth"];
            }
            else
            {
                drawWorldDepthTechnique = shadowEffect.Techniques["DrawWorldDepthPacked"];
                drawObjectDepthTechnique = shadowEffect.Techniques["DrawObjectDepthPacked"];
            }

            // Cached parameter handles let every draw set the world and view-projection matrices
            // without looking them up by name.
            parameterWorld = shadowEffect.Parameters["g_mWorld"];
            parameterViewProj = shadowEffect.Parameters["g_mViewProjection"];
        }

        public Texture2D GetShadowMap()
        {
            return shadowMap;
        }

        public class RenderCacheElement
        {
            public ModelInstance data;
        }

        /// <summary>
        /// Groups every instance that uses one mesh, so the mesh's buffer is bound once and each
        /// instance is drawn with its own matrix.
        /// </summary>
        public class RenderCache
        {
            public Mesh mesh;
            public List<ModelInstance> instances = new List<ModelInstance>();
        }

        private List<RenderCache> shadowCastersCache = new List<RenderCache>();

        private Effect shadowEffect;
        private EffectTechnique drawWorldDepthTechnique;
        private EffectTechnique drawObjectDepthTechnique;

        private EffectParameter parameterWorld;
        private EffectParameter parameterViewProj;

        /// <summary>
        /// The last geometry bound to the device; it lets UpdateBuffer skip rebinding when
        /// consecutive draws share a buffer.
        /// </summary>
        private GeometryBuffer lastBuffer;

        private void UpdateBuffer(GeometryBuffer i_buffer)
        {
            // Buffers are compared by reference, so a different buffer object with the same
            // contents is still rebound.
            if (lastBuffer != i_buffer)
            {
                lastBuffer = i_buffer;
                Globals.graphicsDevice.VertexDeclaration = i_buffer.VertexDeclaration;
                Globals.graphicsDevice.Vertices[0].SetSource(i_buffer.VertexBuffer, 0, i_buffer.VertexStride);
                Globals.graphicsDevice.Indices = i_buffer.IndexBuffer;
            }
        }

        private void BeginEffect(EffectTechnique i_technique)
        {
            // Clearing the cached buffer makes the first draw of every pass bind its buffers,
            // whatever the device held before.
            lastBuffer = null;
            shadowEffect.CurrentTechnique = i_technique;
            parameterWorld.SetValue(Matrix.Identity);
            // The first pass stays open until EndEffect, so parameter changes made inside it need
            // CommitChanges to reach the device.
            shadowEffect.Begin();
            shadowEffect.CurrentTechnique.Passes[0].Begin();
        }

        private void EndEffect()
        {
            shadowEffect.CurrentTechnique.Passes[0].End();
            shadowEffect.End();
        }

        public void DrawMesh(Mesh i_mesh, ref ModelRenderData i_renderData)
        {
            // Instances without joint matrices use their world matrix; otherwise the mesh takes
            // the matrix of its joint, indexed by the mesh's joint index.
            if (i_renderData.jointMatrices == null)
            {
                parameterWorld.SetValue(i_renderData.worldMatrix);
                shadowEffect.CommitChanges();
            }
            else
            {
                parameterWorld.SetValue(i_renderData.jointMatrices[i_mesh.joint.index]);
                shadowEffect.CommitChanges();
            }

            i_mesh.Draw();
        }

        private static Vector3[] frustumCorners = new Vector3[8];
        /// <summary>
        /// Static, so all renderer instances share this hull and reuse it on every call.
        /// </summary>
        private static ConvexHull cameraHull = new ConvexHull();

        /// <summary>
        /// The light volume is the camera frustum clipped to the camera's visible box and to the
        /// shadow receivers' box, bounded in light space and stretched toward the light far enough
        /// to include the shadow casters.
        /// </summary>
        public void UpdateShadowFrustum(SceneContext i_scene, LightObject i_light, CameraObject i_camera)
        {
            // do nothing if shadowmap is disposed
            if (IsDisposed)
                return;

            // get light transform
            Transform lightTransform = i_light.Transform;

            // get perpendicular vector to light direction
            Vector3 perpendicular = MathUtils.PerpendicularVector(lightTransform.Forward);

            // get light transform matrix
            Matrix lightWorldMatrix = i_light.renderData.worldMatrix;

            // get inverted light transform matrix
            Matrix worldToLightMatrix = i_light.renderData.worldMatrixInv;

            // setup camera hull
            cameraHull.SetVolume(i_camera.renderData.frustum, 16);

            // compute intersection funstum with Bbox
            cameraHull.CreateIntersection(i_camera.renderData.visibleBox);

            // compute intersection funstum with Bbox
            cameraHull.CreateIntersection(i_scene.model.shadowReceiversAabb);

            // compute Bbox of camera-hull in world space
            BoundingBox cameraHullAabb;
            // Rounding Max up and Min down grows the box to whole units, so hull changes smaller
            // than the rounding leave the box unchanged; for example, a Min of 2.3 becomes 2 and a
            // Max of 7.1 becomes 8.
            cameraHull.ComputeBoundingBox(out cameraHullAabb);

            // enlarge Bbox to integer coordinates to avoid float precision error
            cameraHullAabb.Max = new Vector3( (float)Math.Ceiling(cameraHullAabb.Max.X),
                                              (float)Math.Ceiling(cameraHullAabb.Max.Y),
                                              (float)Math.Ceiling(cameraHullAabb.Max.Z));

            cameraHullAabb.Min = new Vector3((float)Math.Floor(cameraHullAabb.Min.X),
                                              (float)Math.Floor(cameraHullAabb.Min.Y),
                                              (float)Math.Floor(cameraHullAabb.Min.Z));

            // compute Bbox of camera-hull in light space
            BoundingBox lightHullAabb;
            MathUtils.TransformBoundingBox(ref worldToLightMatrix, ref cameraHullAabb, out lightHullAabb);

            // compute Bbox of shadow-casters in light space
            BoundingBox shadowCastersAabb = i_scene.model.shadowCastersAabb;
            BoundingBox transformedShadowCastersAabb;
            MathUtils.TransformBoundingBox(ref worldToLightMatrix, ref shadowCastersAabb, out transformedShadowCastersAabb);

            // compute Bbox of shadow-renderer in light space
            BoundingBox lightAabb;
            // X and Y come from the visible hull alone. On Z, the end nearest the light reaches
            // the casters' maximum, and the far end stops at the larger of the two minimums, so
            // casters between the light and the visible region still write depth.
            lightAabb.Min = new Vector3(
                                           lightHullAabb.Min.X,
                                           lightHullAabb.Min.Y,
                                           System.Math.Max(transformedShadowCastersAabb.Min.Z, lightHullAabb.Min.Z)
                                           );
            lightAabb.Max = new Vector3(
                                            lightHullAabb.Max.X,
                                            lightHullAabb.Max.Y,
                                            transformedShadowCastersAabb.Max.Z
                                            );



            // compute shadow-renderer extents
            Vector3 lightSphereExtents = lightAabb.Max - lightAabb.Min;

            // compute shadow-renderer center
            Vector3 lightSphereCenterLS = new Vector3
                (
                    lightAabb.Min.X + lightSphereExtents.X * 0.5f,
                    lightAabb.Min.Y + lightSphereExtents.Y * 0.5f,
                    lightAabb.Max.Z
                );

            // The eye sits at the centre of the box in X and Y but on its Max Z face, and looks
            // along the light's Forward. Example: a light-space box from (-10,-5,2) to (30,15,50)
            // has extents (40,20,48), an eye at (10,5,50), a 40 by 20 view and a far plane of 48.
            Vector3 lightSphereCenterWS = Vector3.Transform(lightSphereCenterLS,
                                                            lightWorldMatrix);

            // setup light near and far planes
            i_light.renderData.FarPlaneDistance = lightSphereExtents.Z;
            i_light.renderData.NearPlaneDistance = 0.0f;

            // setup light View and Projection matrix
            Matrix lightViewMatrix = Matrix.CreateLookAt(lightSphereCenterWS,
                                 lightSphereCenterWS + i_light.Transform.Forward, perpendicular);

            // An orthographic projection gives parallel rays, so the map covers exactly the X and
            // Y extents of the box; the frustum built from the combined matrix is what
            // DrawShadowMap culls surfaces and instances against.
            Matrix lightProjMatrix = Matrix.CreateOrthographic(lightSphereExtents.X,
                                                               lightSphereExtents.Y,
                                                               i_light.renderData.NearPlaneDistance,
                                                               i_light.renderData.FarPlaneDistance);

            // setup light View-Projection matrix
            i_light.renderData.shadowViewProjectionMatrix = lightViewMatrix * lightProjMatrix;
            
            // setup light frustum
            i_light.renderData.frustum.Matrix = i_light.renderData.shadowViewProjectionMatrix;

            // align along view direction
            bool align = false;
            if (align)
            {
                // transform view direction into lightprojection space
                Vector3 point1PS = Vector3.Transform(
                    i_camera.renderData.worldMatrix.Translation + i_camera.renderData.worldMatrix.Forward * i_camera.renderData.nearPlaneDistance,
                    i_light.renderData.shadowViewProjectionMatrix);
                // transform view direction into lightprojection space
                Vector3 point2PS = Vector3.Transform(
                    i_camera.renderData.worldMatrix.Translation + i_camera.renderData.worldMatrix.Forward * i_camera.renderData.farPlaneDistance,
                    i_light.renderData.shadowViewProjectionMatrix);

                // get view direction vector in lightprojection space
                Vector3 lightViewDirVector = new Vector3(point2PS.X - point1PS.X, point2PS.Y - point1PS.Y, 0.0f);
                lightViewDirVector.Normalize();

                // rotate so that view direction go up
                Quaternion rotation = MathUtils.GetRotation(lightViewDirVector, Vector3.Up);
                i_light.renderData.shadowViewProjectionMatrix *= Matrix.CreateFromQuaternion(rotation);




                // compute Bbox of camera-hull in lightspace projection
                BoundingBox lightHullAabbPS;
                MathUtils.TransformBoundingBox(ref i_light.renderData.shadowViewProjectionMatrix,
                                               ref cameraHullAabb, out lightHullAabbPS);

                // increase shadowmap resolution for the up view direction
                i_light.renderData.shadowViewProjectionMatrix *= Matrix.CreateScale(2.0f / (lightHullAabbPS.Max.X - lightHullAabbPS.Min.X),
                                                                                    2.0f / (lightHullAabbPS.Max.Y - lightHullAabbPS.Min.Y),
                                                                                    1.0f);


            }
        }

        /// <summary>
        /// Refits the light matrices before drawing, so the map follows the camera each time it is
        /// rendered.
        /// </summary>
        public void DrawShadowMap(SceneContext i_scene, LightObject i_light, CameraObject i_camera)
        {
            if (IsDisposed)
                return;

            // do nothing if not initialized
            if (shadowRenderTarget == null)
                return;

            // update shadow frustum
            UpdateShadowFrustum(i_scene, i_light, i_camera);

            // enable shadow rendertarget
            Globals.graphicsDevice.SetRenderTarget(0, shadowRenderTarget);
            // The target is paired with the depth buffer of the same size created in Initialize;
            // the white clear after this leaves every texel that no caster reaches at the largest
            // value.
            Globals.graphicsDevice.DepthStencilBuffer = shadowDepthBuffer;

            // clear rendertarget
            Globals.graphicsDevice.Clear(Color.White);

            // enable z-buffering
            Globals.graphicsDevice.RenderState.DepthBufferEnable = true;
            Globals.graphicsDevice.RenderState.DepthBufferWriteEnable = true;
            Globals.graphicsDevice.RenderState.AlphaBlendEnable = false;
            Globals.graphicsDevice.RenderState.AlphaTestEnable = false;
            // Culling is switched to clockwise faces here and set back to counter-clockwise at the
            // end of the method.
            Globals.graphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;

            parameterViewProj.SetValue(i_light.renderData.shadowViewProjectionMatrix);

            BeginEffect(drawWorldDepthTechnique);
            // World surfaces are skipped when their material casts no shadow or their box misses
            // the light frustum.
            for (int i = 0; i < i_scene.model.surfaces.Length; i++)
            {
                var surface = i_scene.model.surfaces[i];
                if (surface.layer.material.shadowCaster == false)
                    continue;

                if (!i_light.renderData.frustum.Intersects(surface.aabb))
                    continue;

                UpdateBuffer(surface.layer.buffer);

                int vertexCount = surface.VertexCount;
                int indexCount = surface.IndexCount;
                // Following surfaces are merged while they cast shadows, share the buffer and
                // their boxes intersect the light frustum; this loop advances the same index i, so
                // merged surfaces are not visited again by the outer loop, while the surface that
                // ends the merge is.
                for (++i; i < i_scene.model.surfaces.Length; i++)
                {
                    var nextSurface = i_scene.model.surfaces[i];
                    if (nextSurface.layer.material.shadowCaster == false || nextSurface.layer.buffer != surface.layer.buffer)
                        break;
                    if (!i_light.renderData.frustum.Intersects(nextSurface.aabb))
                        break;

                    vertexCount += nextSurface.VertexCount;
                    indexCount += nextSurface.IndexCount;
                }
                i--;

                // One call draws a single range starting at the first surface's FirstVertex and
                // FirstIndex with the summed counts, so merged surfaces must follow on in the same
                // buffer; for example, 300 and 150 indices give 150 triangles.
                Globals.graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                    0, surface.FirstVertex, vertexCount, surface.FirstIndex, indexCount / 3);
            }
            EndEffect();

            BeginEffect(drawObjectDepthTechnique);
            // Instances are drawn per cached mesh. Any instance whose bounds are not wholly
            // outside the light frustum is drawn, and UpdateBuffer binds the mesh buffer only when
            // it differs from the last one.
            foreach (RenderCache cache in this.shadowCastersCache)
            {
                if (cache.mesh.material.shadowCaster == false)
                    continue;

                foreach (ModelInstance data in cache.instances)
                {
                    if (i_light.renderData.frustum.Contains(data.renderData.aabs) != ContainmentType.Disjoint)
                    {
                        UpdateBuffer(cache.mesh.buffer);
                        DrawMesh(cache.mesh, ref data.renderData);
                    }
                }
            }
            EndEffect();



            // restore standard rendertarget
            Globals.graphicsDevice.SetRenderTarget(0, null);

            // restore standard depthbuffer
            Globals.graphicsDevice.DepthStencilBuffer = Globals.defaultDepthStencilBuffer;

            // Only the first call, while shadowMap is still null, fetches the texture and passes
            // it to the main renderer.
            if (shadowMap == null)
            {
                // update color-texture
                shadowMap = shadowRenderTarget.GetTexture();
                i_scene.sceneRenderer.mainRenderer.SetShadowMap(shadowMap);
            }
            // Restores counter-clockwise culling for the rendering that follows.
            Globals.graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        }


        /// <summary>
        /// Rebuilds the cache from scratch: each shadow-casting mesh of each instance gets one
        /// entry, found by reference in a linear search, and the instance is appended to it. An
        /// instance listed twice in the input is drawn twice, and meshes whose material casts no
        /// shadow never enter the cache.
        /// </summary>
        public void UpdateCache(List<ModelInstance> i_datas)
        {
            shadowCastersCache.Clear();
            foreach (ModelInstance data in i_datas)
            {
                foreach (Mesh mesh in data.model.meshes)
                {
                    RenderCache cache = null;
                    List<RenderCache> list = null;
                    if (mesh.material.shadowCaster)
                    {
                        list = shadowCastersCache;
                        foreach (RenderCache cc in list)
                        {
                            if (cc.mesh == mesh)
                            {
                                cache = cc;
                                break;
                            }
                        }
                        if (cache == null)
                        {
                            cache = new RenderCache();
                            cache.mesh = mesh;
                            list.Add(cache);
                        }
                        cache.instances.Add(data);
                    }
                }
            }
        }

        private float ComputeGaussian(float n)
        {
            float theta = 2.0f;
            return (float)((1.0 / Math.Sqrt(2.0 * Math.PI * theta)) * Math.Exp(-(n * n) / (2.0f * theta * theta)));
        }
    }
}
