// Stand-in for the game that the builder makes: prints the listing of the files it was built from.
using System;
using System.IO;

static class Game {
    static void Main() { Console.Write(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "game-files.txt"))); }
}
