/*
 * Console helpers: Write and Overwrite remember the printed length so the next Overwrite can move
 * back and print in place.
 */
using System;

namespace NeuralNetwork
{
    public class Diagnostics
    {
        static int lastMsgLength = 0;

        public static void WriteLine(string msg)
        {
            Console.WriteLine(msg);
        }
        public static void Write(string msg)
        {
            lastMsgLength = msg.Length;
            Console.Write(msg);
        }
        public static void Overwrite(string msg)
        {
            // Skipped when the cursor sits left of that length.
            if (Console.CursorLeft >= lastMsgLength)
                Console.CursorLeft -= lastMsgLength;

            lastMsgLength = msg.Length;
            Console.Write(msg);
        }
    }
}
