using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Kumquat;

namespace Kumquat.Levels {
    /// <summary>
    /// Placeholder level: it places nothing for map pixels and only forwards Update and Render.
    /// </summary>
    internal class WaxLevel : Kumquat.Level {

		public override void Initialize() {
			
		}


        public override void Update(GameTime time) {
            base.Update(time);

		}

        public override void Render(GameTime time) {
            // This should be called at the END of the render list, just before this is returned
            base.Render(time);
        }

        /// <summary>
        /// Map pixels are ignored here, so no common objects are added either, unlike CoffeeLevel.
        /// </summary>
        public override void ObjectAdded(Cell cell, Color color) {
        }
    }

}
