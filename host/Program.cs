// The start: builds the first scene and reads a person's commands, one a line, from standard input
// or from the file named on the command line. The prefs file is game.prefs in the working folder.
using System;
using System.IO;

public static class Program
{
	public static int Main(string[] args)
	{
		TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
		Commands.Start("game.prefs");
		string line;
		while ((line = input.ReadLine()) != null)
			if (!Commands.Execute(line, Console.Out)) break;
		return 0;
	}
}
