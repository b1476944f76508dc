using AvatarControl;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace NDAvatarExample
{
    /// <summary>
    /// Does the avatar application's part: finds the control flagged "LOD", starts it, prints
    /// its avatar data for two seconds and shuts it down.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Type type = typeof(IAvatarControl).Assembly.GetTypes()
                .First(t => t.GetCustomAttribute<AvatarControlFlagAttribute>()?.AvatarDataType == "LOD");
            IAvatarControl control = (IAvatarControl)Activator.CreateInstance(type);
            Console.WriteLine(control.Vision);
            Console.WriteLine(control.AvatarDataType);
            control.Initialize(finish => control.Enable = finish);
            for (Int32 i = 0; i < 20; ++i)
            {
                String data = control.UpdateData();
                if (data != null)
                {
                    Console.WriteLine(data);
                }
                Thread.Sleep(100);
            }
            control.Enable = false;
            control.Uninitialize();
        }
    }
}
