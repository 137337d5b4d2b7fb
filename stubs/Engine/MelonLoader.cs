// Stand-in for MelonLoader, the mod loader: the mod base class, its logger and the attribute the
// loader finds a mod by. Loading and the frame callbacks are driven by the example host.
using System;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        // The loader hands each mod its logger before OnInitializeMelon.
        public MelonLogger.Instance LoggerInstance { get; set; }

        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnLateUpdate() { }
        public virtual void OnFixedUpdate() { }
        public virtual void OnGUI() { }
    }

    public static class MelonLogger
    {
        /// <summary>
        /// Prints to the console under the mod's name, as the loader's console does.
        /// </summary>
        public class Instance
        {
            readonly string name;

            public Instance(string name)
            {
                this.name = name;
            }

            public void Msg(string txt) { Console.WriteLine("[" + name + "] " + txt); }
            public void Warning(string txt) { Console.WriteLine("[" + name + "] [WARNING] " + txt); }
            public void Error(string txt) { Console.WriteLine("[" + name + "] [ERROR] " + txt); }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }

        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type; Name = name; Version = version; Author = author;
        }
    }
}
