/*
 * Scene objects that must be ticked in dependency order. Each object registers itself with its
 * SceneContext when it is constructed. Update first updates every dependency not yet stamped with
 * the context's current updateTicks, then stamps itself, so an object updates at most once per
 * tick however many others depend on it. Subclasses extend Update, Synchronize, CheckVisibility
 * and Draw; the base versions of the last three do nothing.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace Game.SceneManagement
{
    using Objects;

    public class SceneObject
    {
        public enum DrawPass
        {
            // there will be no virtual function print for undefined
            Undefined = 0,

            // there will be a call to print in shadow pass
            ShadowPass,

            // there will be a call to print in opaque objects pass
            OpaquePass,

            // there will be a call to print in transparent objects pass
            TransparentPass,
        }

		/// <summary>
		/// Set to sceneContext.updateTicks at the end of Update. Because it starts at 0, Update
		/// does nothing while the context's counter is still 0.
		/// </summary>
		protected int			  lastUpdateTick			= 0;                ///< update tick for objects
		protected SceneContext    sceneContext              = null;             ///< scene context
		protected Transform		  transform;				///< object transform

        /// <summary>
        /// Objects that must update before this one. The graph must not loop: the stamp is written
        /// only after all dependencies return, so a cycle would recurse without end.
        /// </summary>
        protected List<SceneObject> dependencies = null;

        public List<SceneObject> Dependencies
        {
            get { return dependencies; }
            // Setting this to null makes AddDependency and Update throw.
            set { dependencies = value; }
        }
        
		///////////////////////////////////////////////////////////////////////
		//																	 //
		// Constructor / Destructor											 //
		//																	 //
		///////////////////////////////////////////////////////////////////////
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="scene context"></param>
		public SceneObject (SceneContext i_scene)
		{
            sceneContext = i_scene;
            // The object is handed to the context in the base constructor, before any subclass
            // constructor body has run.
            sceneContext.RegisterObject(this);

            dependencies = new List<SceneObject>();
		}
        
        /// <summary>
        /// Add new dependency.
        /// </summary>
        public void AddDependency(SceneObject newNode)
        {
            dependencies.Add(newNode);
        }

         
        /// <summary>
        /// Returns whether the object has already been updated in the current tick.
        /// </summary>
        /// <returns></returns>
		public bool IsUpdated ()
		{
			// True only while the stamp equals the context's counter; as soon as the counter
			// advances it turns false again.
			return lastUpdateTick == sceneContext.updateTicks;
		}

        /// <summary>
        /// Update function
        /// </summary>
        /// <param name="i_elapsedTime">time passed from last call of Update function</param>
        public virtual void Update(float i_elapsedTime)
        {
            if (IsUpdated())
                return;

            // update all dependencies,
            foreach (SceneObject obj in dependencies)
            {
                if (obj.IsUpdated())
                    continue;

                obj.Update(i_elapsedTime);
            }

            // Stamping last means the object counts as updated only after its dependencies finish.
            // For example, with the counter at 7, any further call during tick 7 returns at once.
            lastUpdateTick = sceneContext.updateTicks;
        }

        /// <summary>
        /// Synchronize video data.
        /// </summary>
        public virtual void Synchronize()
        {
        }

        /// <summary>
        /// Draw object.
        /// </summary>
        public virtual void Draw(DrawPass i_pass, CameraObject i_camera, LightObject i_light)
        {
        }

        /// <summary>
        /// Check visibility from camera's render data.
        /// Failed sceneObject and all their dependencies will not be rendered
        /// </summary>
        /// <param name="i_camera"></param>
        public virtual void CheckVisibility(CameraObject i_camera)
        {
        }

		///////////////////////////////////////////////////////////////////////
		//																	 //
		// Properties														 //
		//																	 //
		///////////////////////////////////////////////////////////////////////

		public Transform Transform
		{
			get { return transform; }
			set { transform = value; }
		}

	}
}
