// Writes the 16 card images (15 fronts and the back) as SVG into the folder given as argument.
using FlipTwelve.CardArt;

var directory = args.Length > 0 ? args[0] : "cards";
foreach (var name in CardFiles.WriteAll(directory))
{
    Console.WriteLine(Path.Combine(directory, name));
}
