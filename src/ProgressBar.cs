/*
 * Draws a console progress bar on one line and a status message on the line below, then moves the
 * cursor back so the next call redraws both in place.
 */
using System;

namespace Copyer
{
    class ProgressBar
    {
        /// <summary>
        /// Pads or truncates the message to exactly one less than the window width, so it fully
        /// covers older, longer text. With an 80-column window, a 100-character message becomes 76
        /// characters plus "...".
        /// </summary>
        public static void OverwriteConsoleMessage(string message)
        {
            Console.CursorLeft = 0;
            int maxwidth = Console.WindowWidth - 1;
            if (message.Length > maxwidth)
            {
                message = message.Substring(0, maxwidth - 3) + "...";
            }
            message += new string(' ', (maxwidth - message.Length));
            Console.Write(message);
        }
        public static void RenderConsoleProgress(int percentage)
        {
            RenderConsoleProgress(percentage, '▐', Console.ForegroundColor, "");
        }
        public static void RenderConsoleProgress(int percentage, char progressBarCharacter, ConsoleColor color, string message)
        {
            Console.CursorVisible = false;
            var cc = Console.ForegroundColor;
            Console.ForegroundColor = color;
            Console.CursorLeft = 0;
            int maxwidth = Console.WindowWidth - 1;
            // The bar width is truncated, so with 80 columns, 50 percent fills 39 cells and pads
            // 40. The percentage must stay between 0 and 100, or the padding count goes negative
            // and new string throws.
            int progressBarWidth = (int)((maxwidth * percentage) / 100d);
            string progressBar = new string(progressBarCharacter, progressBarWidth) + new string(' ', maxwidth - progressBarWidth);
            Console.Write(progressBar);
            if (string.IsNullOrEmpty(message)) message = "";
            Console.WriteLine();
            OverwriteConsoleMessage(message);
            // Stepping back one row leaves the cursor on the bar line for the next redraw. The
            // color is restored only after the message, so the message is written in the bar's
            // color.
            Console.CursorTop--;
            Console.ForegroundColor = cc;
            Console.CursorVisible = true;
        }
    }
}
