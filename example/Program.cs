using System;
using UnityEngine;

/// <summary>
/// The start: `dotnet run --project example [-- --scene MainScene [--local-test]] [+connect_lobby ID]`,
/// then one command a line on standard input.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Game.Start(args);
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
            Game.Exec(line);
    }
}
