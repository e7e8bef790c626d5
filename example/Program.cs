using System;
using CoreLib;

namespace Example
{
    /// <summary>
    /// How a launcher uses CoreLib: it runs from the game's folder (here its output folder, where
    /// the stand-in game is built), shows a localised string and starts the game with its own
    /// arguments and language.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            LanguageDb.Load("localisation.xml", "english");
            Console.WriteLine(LanguageDb.GetElement("launching"));

            ActionManager.Init();
            ActionManager.SetArguments(args);
            ActionManager.RegisterControl("play", "launchExecutable", "Application=gameExe; Arguments=launcherArgs --language appLanguage");
            ActionManager.Trigger("play");
        }
    }
}
