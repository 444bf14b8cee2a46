// Stand-in for the Windows tools that renbetec drives: BonTsDemuxCLI, aften, logofindES, logoskipES and CMIndex.
// The Makefile builds it under each of those names. It does none of their real work: it prints its name and
// arguments, and writes the files that renbetec looks for next, as plain copies or empty.
using System;
using System.IO;

namespace tools
{
	class Program
	{
		static int Main(string[] args)
		{
			string name = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);
			Console.WriteLine(name + " " + string.Join(" ", args));
			if (name == "BonTsDemuxCLI")
			{
				File.Copy(args[0], Path.ChangeExtension(args[0], "m2v"), true);
				File.Copy(args[0], Path.ChangeExtension(args[0], "wav"), true);
			}
			else if (name == "aften")
				File.Copy(args[2], args[3], true);
			else if (name == "logofindES")
				File.WriteAllText(Path.ChangeExtension(args[0], "logo.txt"), "");
			return 0;
		}
	}
}
