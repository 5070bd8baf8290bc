/*
 * Draws filled and outlined rectangles, thick lines and outlined text through the shared
 * Game1.spriteBatch, either by stretching one pixel texture or by repeating DrawString calls.
 * Every method only queues draws, so callers must have the sprite batch begun. The static pixel is
 * loaded from Game1.contentManager when the class is first used, so the content manager must be
 * set by then.
 */
using System;
using Microsoft.Xna.Framework ;
using Microsoft.Xna.Framework.Content ;
using Microsoft.Xna.Framework.Graphics ;
using Microsoft.Xna.Framework.Input ;

namespace Kumquat
{
	public class SimpleGraphics
	{

        public static Texture2D pixel = Game1.contentManager.Load<Texture2D>("pixel");


        public static void fillRect(Rectangle rect, Color backgroundColor) {
            
            Game1.spriteBatch.Draw(pixel,rect , backgroundColor);
        }

        public static void drawRect(Rectangle rect, Color borderColor) {
            // Four 2-pixel bars around rect: the left and top bars begin 2 pixels up and left of
            // the corner, the bottom bar sits 3 pixels below the bottom edge, and the right bar
            // covers the rightmost 2 columns.
            Game1.spriteBatch.Draw(pixel, new Rectangle(rect.Left - 2, rect.Top - 2, 2, rect.Height + 5), borderColor);
            Game1.spriteBatch.Draw(pixel, new Rectangle(rect.Left - 2, rect.Top - 2, rect.Width, 2), borderColor);
            Game1.spriteBatch.Draw(pixel, new Rectangle(rect.Left - 2, rect.Top + rect.Height + 3, rect.Width, 2), borderColor);
            Game1.spriteBatch.Draw(pixel, new Rectangle(rect.Left + rect.Width - 2, rect.Top - 2, 2, rect.Height + 7), borderColor);
            
        }

        /// <summary>
        /// Stretches the one-pixel texture to the line length and rotates it by the line's angle.
        /// Offsetting the start by half the width across the direction centres the thick strip.
        /// </summary>
        public static void drawLine(Vector2 point1, Vector2 point2, Color lineColor, int width)
        {
            float  length; double  angle;

            length = Vector2.Distance(point1, point2);
            Vector2 direction = point2 - point1;
            direction.Normalize();
            // Atan2 gives the angle in radians with Y growing down the screen, so a line pointing
            // right has angle 0 and one pointing down has angle π/2.
            angle = rectangularToPolar(direction).Y;
            Vector2 pos = point1;

            // For width 4 and angle 0, the rectangle starts at (x, y − 2), so the 4-pixel strip
            // spans 2 pixels either side of point1; the casts truncate before halving.
            Game1.spriteBatch.Draw(pixel,new Rectangle((int)pos.X + (int) (Math.Sin(angle) * width) / 2, (int)pos.Y -
                (int)((width) * Math.Cos(angle)) / 2, (int)length , width), new Rectangle(0, 0,
                1, 1), lineColor, (float)angle, Vector2.Zero, SpriteEffects.None, 0);
        }

        public static Vector2 rectangularToPolar(Vector2 other)
        {
            // Returns length and angle packed in X and Y; drawLine uses only Y.
            return new Vector2(other.Length(), (float)Math.Atan2(other.Y, other.X));
        }

        public static void drawStrokedText(string toDisplay, SpriteFont Font, Vector2 textPosition,Color textColor ,Color strokeColor)
        {
            // Four copies shifted one pixel left, right, down and up in the stroke colour, then
            // the text drawn on top, give a one-pixel outline.
            Game1.spriteBatch.DrawString(Font, toDisplay, textPosition - new Vector2(1, 0), strokeColor);
            Game1.spriteBatch.DrawString(Font, toDisplay, textPosition + new Vector2(1, 0), strokeColor);
            Game1.spriteBatch.DrawString(Font, toDisplay, textPosition + new Vector2(0, 1), strokeColor);
            Game1.spriteBatch.DrawString(Font, toDisplay, textPosition - new Vector2(0, 1), strokeColor);
            Game1.spriteBatch.DrawString(Font, toDisplay, textPosition, textColor);
        }
        /// <summary>
        /// Same outline, drawn with a scale and no rotation; the one-pixel offsets are not scaled.
        /// </summary>
        public static void drawStrokedText(string toDisplay, SpriteFont Font, Vector2 textPosition, Color textColor, Color strokeColor,float scale)
        {
            Game1.spriteBatch.DrawString(Font, toDisplay, textPosition - new Vector2(1, 0), strokeColor,0, new Vector2(0,0), scale, SpriteEffects.None, 0f);
            Game1.spriteBatch.DrawString(Font, toDisplay, textPosition + new Vector2(1, 0), strokeColor, 0, new Vector2(0, 0), scale, SpriteEffects.None, 0f);
            Game1.spriteBatch.DrawString(Font, toDisplay, textPosition + new Vector2(0, 1), strokeColor, 0, new Vector2(0, 0), scale, SpriteEffects.None, 0f);
            Game1.spriteBatch.DrawString(Font, toDisplay, textPosition - new Vector2(0, 1), strokeColor, 0, new Vector2(0, 0), scale, SpriteEffects.None, 0f);
            Game1.spriteBatch.DrawString(Font, toDisplay, textPosition, textColor, 0, new Vector2(0, 0), scale, SpriteEffects.None, 0f);
        }
	}
}
