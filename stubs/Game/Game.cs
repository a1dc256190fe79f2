// Stand-in for the game: CameraAim with its pitch clamp, and a start that loads the plugins as BepInEx does.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

public class CameraAim:MonoBehaviour
{
    public float aimVertical;

    private void Update(){ aimVertical=Mathf.Clamp(aimVertical,-70f,80f); }
}

internal static class Program
{
    private static void Main()
    {
        var plugins=Directory.CreateDirectory(Path.Combine("BepInEx","plugins")).GetFiles("*.dll").SelectMany(f=>Assembly.LoadFrom(f.FullName).GetTypes())
            .Where(t=>t.IsSubclassOf(typeof(BaseUnityPlugin)) && !t.IsAbstract).Select(t=>(BaseUnityPlugin)Activator.CreateInstance(t)).ToList();
        foreach(var plugin in plugins) plugin.SendMessage("Awake");
        var aim=new CameraAim();
        // Each line is a pitch change in degrees: one frame.
        for(string line;(line=Console.ReadLine())!=null;){
            aim.aimVertical+=float.Parse(line,CultureInfo.InvariantCulture); aim.SendMessage("Update");
            Console.WriteLine("aimVertical "+aim.aimVertical.ToString(CultureInfo.InvariantCulture));
        }
        foreach(var plugin in plugins) plugin.SendMessage("OnDestroy");
    }
}
