// Stand-in for BepInEx, Unity and HarmonyX's UnpatchSelf, which can't be had here: only what RepoFullLook calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        // Unity calls Awake, Update and OnDestroy itself.
        public void SendMessage(string methodName)=>
            GetType().GetMethod(methodName,BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic)?.Invoke(this,null);
    }

    public static class Mathf
    {
        public static float Clamp(float value,float min,float max)=>value<min?min:value>max?max:value;
    }
}

namespace BepInEx
{
    public sealed class BepInPlugin:Attribute
    {
        public readonly string GUID, Name;
        public BepInPlugin(string guid,string name,string version){ GUID=guid; Name=name; }
    }

    public sealed class BepInProcess:Attribute
    {
        /// <summary>
        /// The process name is ignored in this stub, so the plugin loads in any process, unlike
        /// BepInEx, which skips a plugin marked for another process.
        /// </summary>
        public BepInProcess(string processName){}
    }

    public abstract class BaseUnityPlugin:UnityEngine.MonoBehaviour
    {
        protected ManualLogSource Logger{get;}
        public ConfigFile Config{get;}

        protected BaseUnityPlugin()
        {
            var info=GetType().GetCustomAttribute<BepInPlugin>();
            Logger=new ManualLogSource(info.Name);
            Config=new ConfigFile(Path.Combine("BepInEx","config",info.GUID+".cfg")); // under the game's folder
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string name;
        public ManualLogSource(string name)=>this.name=name;
        public void LogInfo(object data)=>Console.WriteLine($"[Info :{name}] {data}");
        public void LogError(object data)=>Console.WriteLine($"[Error:{name}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T>:AcceptableValueBase where T:IComparable
    {
        private readonly T min, max;
        public AcceptableValueRange(T min,T max){ this.min=min; this.max=max; }
        public override object Clamp(object value)=>min.CompareTo(value)>0?min:max.CompareTo(value)<0?max:value;
    }

    public sealed class ConfigDescription
    {
        public readonly AcceptableValueBase AcceptableValues;
        public ConfigDescription(string description,AcceptableValueBase acceptableValues=null)=>AcceptableValues=acceptableValues;
    }

    public sealed class ConfigEntry<T>
    {
        /// <summary>
        /// Value is read-only in this stub, unlike BepInEx, where it can be set and saved back.
        /// </summary>
        public T Value{get;}
        internal ConfigEntry(T value)=>Value=value;
    }

    public sealed class ConfigFile
    {
        private readonly Dictionary<string,string> values=new Dictionary<string,string>(); // "Section.Key" to its text

        public ConfigFile(string path)
        {
            string section="";
            foreach(var raw in File.Exists(path)?File.ReadAllLines(path):new string[0]){
                var line=raw.Trim(); int eq=line.IndexOf('=');
                if(line.StartsWith("[") && line.EndsWith("]")) section=line.Trim('[',']').Trim();
                else if(!line.StartsWith("#") && eq>0) values[section+"."+line.Substring(0,eq).Trim()]=line.Substring(eq+1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section,string key,T defaultValue,string description)=>Bind(section,key,defaultValue,new ConfigDescription(description));

        /// <summary>
        /// This stub never writes the file, unlike BepInEx, which saves bound entries with their
        /// defaults.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section,string key,T defaultValue,ConfigDescription description)
        {
            object value=values.TryGetValue(section+"."+key,out var text)?Convert.ChangeType(text,typeof(T),CultureInfo.InvariantCulture):defaultValue;
            return new ConfigEntry<T>((T)(description.AcceptableValues?.Clamp(value)??value));
        }
    }
}

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony)=>harmony.UnpatchAll(harmony.Id); // HarmonyX's, over Lib.Harmony
    }
}
