// Stand-in for the phone/desktop platform: runs the real app headless and shows its current page
// as text. Commands: tap N, type N TEXT, show, quit.
using FlipTwelve.Host;

var host = HeadlessHost.Start();
Console.WriteLine(host.Settle());
while (Console.ReadLine() is { } line && line.Trim() != "quit")
{
    var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    try
    {
        switch (parts)
        {
            case ["tap", var n] when int.TryParse(n, out var number):
                host.Tap(number);
                break;
            case ["type", var n, var text] when int.TryParse(n, out var number):
                host.Type(number, text);
                break;
            case ["type", var n] when int.TryParse(n, out var number):
                host.Type(number, string.Empty);
                break;
            case ["show"]:
                break;
            default:
                Console.WriteLine("Befehle: tap N, type N TEXT, show, quit");
                continue;
        }
    }
    catch (ArgumentOutOfRangeException)
    {
        Console.WriteLine($"Kein Element {parts[1]}.");
    }
    Console.WriteLine(host.Settle());
}
