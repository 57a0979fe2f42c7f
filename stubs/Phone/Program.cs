// Stand-in for the phone: starts the app and reads the user's commands, one a line.
using System;
using Zalmezo.Mobile.Phone;

using Phone phone = new Phone();
Console.WriteLine(phone.Start());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    Console.WriteLine("> " + line);
    Console.WriteLine(phone.Do(line));
}
