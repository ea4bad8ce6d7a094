// The start: does the engine's part for the client in src/ and no more. It registers the scene builders, loads
// "Loading", and runs the frame loop as the typed commands on standard input ask (see Commands).
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        Scenes.Register();
        SceneManager.LoadScene("Loading");
        EngineLoop.Step();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string output = Commands.Execute(line);
            if (output == null)
            {
                break;
            }
            if (output.Length > 0)
            {
                Console.WriteLine(output);
            }
        }
        return 0;
    }
}
