// The start: does the engine's part for the boids scripts on the stand-in for the Unity engine. It builds
// the scene, serves the prefabs, then reads standard input a line at a time: the keys pressed on the next
// frame (I, A, C, 2, 3), optionally followed by how many frames to run, and prints what a player would see.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        BoidManager manager = BuildScene();
        int frame = 0;
        string line;
        while((line = Console.ReadLine()) != null){
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            foreach(char key in words.FirstOrDefault() ?? ""){
                // A key that the scripts do not use is not pressed.
                if(Enum.TryParse(char.IsDigit(key) ? "Alpha"+key : key.ToString(), true, out KeyCode code)) Input.PressKey(code);
            }
            int frames = words.Length > 1 && int.TryParse(words[1], out int n) ? n : 1;
            for(int i=0; i<frames; i++, frame++) Engine.Step();
            Print(manager, frame);
        }
    }

    // The scene: three empty parents and the manager object, with the prefabs under Resources.
    public static BoidManager BuildScene()
    {
        Engine.Clear();
        new GameObject("ParentBoid");
        new GameObject("ParentConnection");
        new GameObject("ParentClusterBall");
        GameObject boid = Resources.Prefab("Boid");
        boid.AddComponent<Rigidbody>();
        boid.AddComponent<SingleBoid>();
        Resources.Prefab("Connection");
        Resources.Prefab("ClusterBall");
        GameObject manager = new GameObject("BoidManager");
        BoidManager boid_manager = manager.AddComponent<BoidManager>();
        BoidRuleManager rule = manager.AddComponent<BoidRuleManager>();
        rule.rule1 = rule.rule2 = rule.rule3 = true;
        manager.AddComponent<BoidClusterAnalysis>();
        return boid_manager;
    }

    // The objects shown under the named parent.
    public static List<GameObject> Shown(string parent)
    {
        Transform p = GameObject.Find(parent).transform;
        return Engine.scene.Where(g => g.activeSelf && g.transform.parent == p).ToList();
    }

    static void Print(BoidManager manager, int frame)
    {
        Console.WriteLine($"frame {frame} | 2D mode {OnOff(BoidManager.mode_2d)} | cluster analysis {OnOff(BoidManager.mode_analysis)} | connection lines {OnOff(BoidManager.mode_connectivity)}");
        SingleBoid[] boids = manager.boid;
        Vector3 sum = new Vector3();
        foreach(SingleBoid b in boids) sum += b.pos;
        Console.WriteLine($"boids {boids.Length} | centroid {sum/boids.Length} | mean speed {boids.Average(b => Vector3.Magnitude(b.vel)):F2} | largest height {boids.Max(b => b.pos.y):F2}");
        Console.WriteLine($"connection lines shown {Shown("ParentConnection").Count}");
        List<GameObject> balls = Shown("ParentClusterBall");
        Console.WriteLine($"cluster balls shown {balls.Count}");
        foreach(GameObject ball in balls) Console.WriteLine($"  centre {ball.transform.position} diameter {ball.transform.localScale.x:F2}");
    }

    static string OnOff(bool on) => on ? "on" : "off";
}
