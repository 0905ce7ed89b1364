// The start: plays the engine's part. It boots the engine stand-in, runs frames and reads typed
// commands from standard input: frames N, screen, quit. At the end of input it exits 0.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program {
    public static int Main(string[] args) {
        Engine.RunFrames(1);
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null) {
            string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) continue;
            switch (w[0]) {
                case "frames":
                    Engine.RunFrames(w.Length > 1 ? int.Parse(w[1]) : 1);
                    break;
                case "screen":
                    Console.WriteLine("scene: " + SceneManager.GetActiveScene().name);
                    break;
                case "quit":
                    return 0;
                default:
                    Console.WriteLine("unknown command: " + w[0]);
                    break;
            }
        }
        return 0;
    }
}
