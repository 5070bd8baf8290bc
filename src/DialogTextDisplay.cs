using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Kumquat
{
    public class DialogTextDisplay
    {

        //The Text that you want to display
        public string Text;

        //The name of the font to load
        public string font;

        //The actual SpriteFont
        SpriteFont Font;

        //The color of the text font to display.
        public Color textColor;

        //The color of the text outline;
        public Color strokeColor;

        //The Color of background box filled area
        public Color backgroundColor;

        //The Color of the outline for the background box.
        public Color borderColor;


        //The _asset name for the avatar to draw next to the dialog pane
        //An invalid value will produce the error.png texture
        public string avatarAsset;
        Texture2D avatar;

        //The location information for the dialog avatar box
        //X, Y, Width, Height
        public float xPosition;
        public float yPosition;
        public float width;
        public float height;

        //How many characters per second should be displayed
        public float displayRate;

        //How quickly the font being drawn
        Timer displayTimer;

        private int currentChar;
        private int currentLine = -1;
        private int numLines;
        private int maxLinesPerPage;

        private List<String> wordWrappedLines;

        //A string containing the string to display
        private String toDisplay;

        //Check to see if the entire string has been displayed
        public bool isDone;




        
        /// <summary>
        /// Default colors used by the full constructor
        /// </summary>
        public static Color defaultTextColor = Color.White;
        public static Color defaultStrokeColor = Color.Black;
        public static Color defaultBackgroundColor = new Color(10, 10, 50, 150);
        public static Color defaultBorderColor = new Color(255, 255, 255, 50);
        



        /// <summary>
        /// A default constructor which leaves the display unconfigured.
        /// </summary>
        public DialogTextDisplay()
        {
            currentLine = -1;
        }


        /// <summary>
        /// A pretty large constructor which gives every option for this class
        /// </summary>
        /// <param name="Text">The text to display, declared in story file</param>
        /// <param name="avatar">The avatar located in Assets/Images/</param>
        /// <param name="font">The font that is located in Assets/FontsAndStyle</param>
        /// <param name="x">X Position relative to origin in upper left hand corner</param>
        /// <param name="y">Y Position relative to origin in upper left hand corner</param>
        /// <param name="w">Width of the dialog display box</param>
        /// <param name="h">Height of the dialog display box</param>
        /// <param name="displayRate">Rate for which to display the text in seconds</param>
        public DialogTextDisplay(String Text, String avatar, String font, float x, float y, float w, float h, float displayRate)
        {
            this.Text = Text;
            this.avatarAsset = avatar;
            
            this.xPosition = x;
            this.yPosition = y;
            this.width = w;
            this.height = h;
            this.font = font;

            this.textColor = defaultTextColor;
            this.backgroundColor = defaultBackgroundColor;
            this.strokeColor = defaultStrokeColor;
            this.borderColor = defaultBorderColor;

            this.displayRate = displayRate;

            displayTimer = new Timer(displayRate, Timer.SECONDS);

            Font = Game1.contentManager.Load<SpriteFont>(font);

            try
            {
                this.avatar = Game1.contentManager.Load<Texture2D>(avatarAsset);
                
            }
            catch
            {
                // A failed avatar load, an empty name included, falls back to the "ERROR" texture.
                this.avatar = Game1.contentManager.Load<Texture2D>("ERROR");
            }
        }


        /// <summary>
        /// Called during every update tick.
        /// </summary>
        /// <param name="delta">A gameTime object from the Game1 for managing time.</param>
        public void update(GameTime delta)
        {
 
                if (!isDone)
                {
                    toDisplay = getStringToDisplay(delta);
                }
            
        }


        public void render(GameTime delta)
        {
            SimpleGraphics.fillRect(new Rectangle((int)xPosition, (int)yPosition, (int)width, (int)height + 5), backgroundColor);
            SimpleGraphics.drawRect(new Rectangle((int)xPosition, (int)yPosition, (int)width, (int)height), borderColor);

            // Nothing is shown until text has been produced; the box and border are drawn even so.
            if (toDisplay == "") { return; }
            Game1.spriteBatch.Draw(avatar, new Vector2(xPosition + 5, yPosition + 10), Color.White);
            Vector2 textLoc = new Vector2(xPosition + avatar.Width + 10, yPosition + 11);

            if(toDisplay != null)
                SimpleGraphics.drawStrokedText(toDisplay, Font, textLoc, textColor, strokeColor);
        }


        /// <summary>
        /// Used to get the string that represents the chunk of string to display
        /// in the dialog box
        /// </summary>
        /// <param name="delta"></param>
        private String getStringToDisplay(GameTime delta)
        {
            // currentLine is -1 until the first update, so wrapping is deferred until Text, width
            // and the avatar size are final; after that the lines are never recomputed.
            if (currentLine == -1)
            {
                wordWrappedLines = getWordWrappedLines();
                numLines = wordWrappedLines.Count;
                currentLine = 0;
                // Lines that fit on one page: the box height minus 15 pixels of padding, divided
                // by the font line spacing. With height 100 and spacing 17 this gives (100 - 15) /
                // 17 = 5.
                maxLinesPerPage = (int)((height - 15) / Font.LineSpacing);
            }


            displayTimer.increment(delta);
            if (displayTimer.hasTriggered())
            {
                // When the timer fires, one character is added plus one more per whole display step
                // of overshoot past the trigger time (a step of at least a millisecond, so a rate
                // of 0 adds one per millisecond), so a slow frame catches up instead of losing
                // characters.
                currentChar += (int)((displayTimer.getCurrentTime() - displayTimer.triggerTime) / Math.Max(displayTimer.triggerTime, 0.001f)) + 1;
                displayTimer.reset();
            }
            // The end of a line is detected one step after its last character, so the full line,
            // including its trailing "\n", is shown before moving on.
            if ( currentChar > wordWrappedLines.ElementAt(currentLine).Length)
            {
                displayTimer.reset();
                currentChar = 0;
                currentLine += 1;

                if (currentLine >= wordWrappedLines.Count)
                {
                    isDone = true;
                }

                // Past the last line, the counters step back onto the final line so the Substring
                // below stays in range; that line is then drawn one character short, dropping its
                // trailing newline.
                if (isDone)
                {
                    currentChar = wordWrappedLines.ElementAt(wordWrappedLines.Count-1).Length - 1;
                    currentLine -= 1;
                }

            }
            int[] window = getLineWindow();



            List<String> withSectionHighlighted = new List<string>();
            // Completed lines in the window are shown whole and only the current line is cut to
            // currentChar, giving the typed-out look.
            for (int i = window[0]; i < window[1]; i++)
            {
                withSectionHighlighted.Add(wordWrappedLines.ElementAt(i));
            }
            withSectionHighlighted.Add(wordWrappedLines.ElementAt(window[1]).Substring(0, currentChar));


            StringBuilder outString = new StringBuilder();
            foreach (String elem in withSectionHighlighted)
            {
                outString.Append(elem);
            }

            return outString.ToString();

        }

        /// <summary>
        /// A function that gets the upper and lower bounds of the 
        /// current window to display at any time. Similar to paging menus
        /// IE, Page 2/4. 
        /// </summary>
        /// <returns></returns>
        private int[] getLineWindow()
        {
            int[] window = new int[2];
            window[1] = currentLine;
            // The window spans the current line and up to maxLinesPerPage - 1 lines before it, so
            // at most maxLinesPerPage lines are drawn as the text scrolls.
            window[0] = Math.Max(0, currentLine - maxLinesPerPage + 1);
            return window;
        }

        private String[] lines(string text)
        {
            char[] splitOn = { '\n' };
            return text.Split(splitOn);
        }





        /// <summary>
        /// Set the rate for how fast the text should type itself out.
        /// </summary>
        /// <param name="rate">How fast should the text be displayed, in the current timer's unit</param>
        public void setDisplayRate(float rate)
        {
            // The new timer keeps the old timer's unit but starts from zero, so progress toward
            // the next character is lost.
            displayTimer = new Timer(rate, this.displayTimer.type);
        }

        /// <summary>
        /// A helper function that breaks a given line into chunks that it can fit within that line, but does not
        /// split a single word.
        /// </summary>
        /// <param name="length">The maximum length of a chunk of the given string</param>
        /// <param name="toSplit">String to split into chunks of the given length</param>
        /// <returns></returns>
        private List<String> splitSubStrings(int length, String toSplit)
        {
            List<String> outString = new List<String>();

            while (true)
            {
                if (toSplit.Length <= length)
                {
                    outString.Add(toSplit);
                    break;
                }
                else
                {
                    // Looks back from index length for the last space within the limit; with no
                    // space the word is cut at length. The split keeps the space at the start of
                    // the next chunk.
                    int end = toSplit.LastIndexOf(" ", length, length);
                    if (end == -1)
                    {
                        end = length;
                    }

                    outString.Add(toSplit.Substring(0, end));
                    toSplit = toSplit.Substring(end);
                }
            }

            return outString;

        }


        /// <summary>
        /// A useful function which takes the string and determines based off the Dialog box
        /// dimensions, and the font to determine what the appropriately wrapped string should be.
        /// </summary>
        /// <returns></returns>
        private List<String> getWordWrappedLines()
        {
            //Max # of characters determined by testing.
            int maxWidth = (int)((width - avatar.Width - 5) / (11.0f));

            String[] texts = lines(this.Text);

            List<String> outList = new List<string>();
            foreach(String elem in texts)
            {
                if (elem.Length > maxWidth)
                {
                    List<String> subStrings = splitSubStrings(maxWidth, elem);
                    foreach (String sub in subStrings)
                    {
                        // Every wrapped line ends in "\n", so joining the page lines in
                        // getStringToDisplay puts each on its own row.
                        outList.Add(sub + "\n");
                    }
                }
                else
                {
                    outList.Add(elem + "\n");
                }
            }
            return outList;
        }

    }
}
