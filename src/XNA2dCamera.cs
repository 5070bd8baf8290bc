using Microsoft.Xna.Framework;

namespace Kumquat
{
    /// <summary>
    /// 2D camera: Position (in pixels) is drawn at the centre of the game's viewport, turned by
    /// Rotation (radians) and scaled by Zoom.
    /// </summary>
    public class XNA2dCamera
    {
        private Game game;

        public Vector2 Position { get; set; }
        public float Rotation { get; set; }
        public Vector2 Zoom { get; set; }

        public XNA2dCamera(Game game)
        {
            this.game = game;
            Zoom = Vector2.One;
        }

        /// <summary>
        /// The world-to-screen transform handed to SpriteBatch.Begin.
        /// </summary>
        public Matrix ViewTransformationMatrix()
        {
            var viewport = game.GraphicsDevice.Viewport;
            return Matrix.CreateTranslation(-Position.X, -Position.Y, 0) *
                   Matrix.CreateRotationZ(Rotation) *
                   Matrix.CreateScale(Zoom.X, Zoom.Y, 1) *
                   Matrix.CreateTranslation(viewport.Width / 2f, viewport.Height / 2f, 0);
        }
    }
}
