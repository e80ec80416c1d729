/*
 * Groups bodies into a list, with room preallocated for 64, so they can be activated or
 * deactivated together.
 */
using System.Collections.Generic;

namespace JigLibX.Physics {
    public class CollisionIsland : List<Body> 
    {

        //
        // constructors.

        public CollisionIsland() : base(64)
        {
        }


        // 
        // empty.

        private static CollisionIsland empty = new CollisionIsland();
        /// <summary>
        /// Returns one shared instance on every call, not a fresh list.
        /// </summary>
        public static CollisionIsland Empty { get { return empty; } }


        //
        // WantsDeactivation

        public bool WantsDeactivation(float dt)
        {
            // Returns false as soon as any body should stay active; an empty island returns true.
            for (int i=0; i < Count; i++)
            {
                if ( this[i].GetShouldBeActive())
                {
                    return false;
                }
            }

            return true;
        }


        //
        // Deactivate

        public void Deactivate()
        {
            // Marks every body in the island inactive, in list order.
            int currentTail = this.Count;

            for (int i = 0; i < currentTail; i++)
            {
                this[i].SetInactive();
            }
        }


        //
        // Activate

        public void Activate()
        {
            int currentTail = this.Count;

            for (int i = 0; i < currentTail; i++)
            {
                this[i].SetActive();
            }
        }
    }
}
