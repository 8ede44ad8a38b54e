// The start: the scene as Unity loads it, then one typed command a line, each followed by a frame.
// At the end of input the objects are destroyed, as when play stops.
using System;
using UnityEngine;

Scene.Load();
for (string line; (line = Console.ReadLine()) != null;)
{
    Scene.Run(line);
}
PlayerLoop.Quit();
