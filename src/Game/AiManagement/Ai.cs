/*
 * Base vehicle for AI agents; each new instance registers itself with the AiContext it receives
 * and keeps that context for subclasses.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Solletix.AI.Steering;

namespace Game.AiManagement
{
    public class Ai : SimpleVehicle
    {
        protected AiContext context;

        public Ai(AiContext i_context)
	    {
            context = i_context;
            context.RegisterAi(this);
        }
    }
}
