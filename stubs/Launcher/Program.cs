// Stand-in for the phone's launcher, the start of the app: it starts the app's MainLauncher activity on
// the stand-in phone, then is the phone's screen and touch: it prints the screen and reads one command
// a line from standard input (see the README). "--data DIR" gives the phone another storage folder.
using System;

using StandIn;

var storage = args.Length > 1 && args[0] == "--data" ? args[1] : null;
using var phone = new Phone(storage);
phone.Start();

string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    try
    {
        phone.Screen.Do(line);
    }
    catch (Exception e)
    {
        Console.WriteLine("error: " + e.Message);
    }
}
