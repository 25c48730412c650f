using System;

/// <summary>
/// The start: launches the game, then reads commands from standard input, one a line, until the
/// input ends, and prints the screen after each.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Host.Launch();
        Console.WriteLine(Host.Screen());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            Host.Execute(line);
            Console.WriteLine(Host.Screen());
        }
    }
}
