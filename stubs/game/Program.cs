// Stand-in for the game, a host program that is not on this machine: it starts nothing of the
// game, but appends one line, its working folder and its arguments separated by tabs, to
// game.log beside itself, prints the same line, and exits.
using System;
using System.IO;

namespace Game
{
    public class Program
    {
        public static void Main(string[] args)
        {
            string line = Environment.CurrentDirectory + "\t" + string.Join("\t", args);
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "game.log"), line + Environment.NewLine);
            Console.WriteLine(line);
        }
    }
}
