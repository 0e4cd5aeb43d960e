// The device: a console stand-in for an Android phone. Starts the app on a data folder and takes one command a line.
using System;
using System.IO;
using System.Reflection;
using Android.Device;

namespace Device
{
    public static class Program
    {
        private const string Usage = "usage: Device [--data FOLDER] [--fresh] [--app APP.dll]";

        public static int Main(string[] args)
        {
            var data = "device-data";
            var fresh = false;
            Assembly app = null;
            for (var i = 0; i < args.Length; i++)
                switch (args[i])
                {
                    case "--data" when i + 1 < args.Length:
                        data = args[++i];
                        break;
                    case "--fresh":
                        fresh = true;
                        break;
                    case "--app" when i + 1 < args.Length:
                        app = Assembly.LoadFrom(Path.GetFullPath(args[++i]));
                        break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            if (fresh && Directory.Exists(data))
                Directory.Delete(data, true);

            using (var phone = Phone.Start(data, app))
            {
                Console.Write(phone.Screen());
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var command = line.Trim();
                    if (command == "quit")
                        break;
                    if (command == "help")
                    {
                        Console.WriteLine(Phone.Commands + "\nquit                      stop the device");
                        continue;
                    }
                    try
                    {
                        Console.Write(phone.Run(command));
                    }
                    catch (DeviceException e)
                    {
                        Console.WriteLine("! " + e.Message);
                    }
                }
            }
            return 0;
        }
    }
}
