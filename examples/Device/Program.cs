// The start: plays the device for the app. Launches the app's main activity (HomeScreen)
// through the Android stand-in, prints the screen, then runs one command a line from standard
// input (tap NAME, type NAME TEXT, pick NAME N, press LABEL, back, screen), printing the screen
// after each, until the input ends.
using System;
using Android.StandIn;
using VeldaTro.Britenix.Portable.Library;

using Device device = Device.Start(Device.FindMainLauncher(typeof(HomeScreen).Assembly));
Console.Write(device.Screen());

string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim().Length == 0)
        continue;
    Console.WriteLine();
    Console.WriteLine("> " + line.Trim());
    Console.Write(device.Execute(line));
}
