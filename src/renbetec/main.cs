/*
 * Runs a recording post-processing pipeline by launching command-line tools that sit beside the
 * executable, one after another, each waiting for the previous to exit. Main checks which tools
 * exist, then handles either one .ts file or a tab-separated list file of .ts paths.
 * process_one_TS chains the steps through files sharing the recording's base name: demux,
 * wav-to-ac3, logo finding, then logo-based editing. The static HAVE_ flags and HOME must be set
 * in Main before any step method runs.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;

namespace renbetec
{
    class Program
	{
		/// <summary>
		/// BaseDirectory normally ends with a separator, so tool paths are built by plain
		/// concatenation.
		/// </summary>
		static string 			  HOME;
		static string			  WORK;
		/// <summary>
		/// Set once in Main; each flag decides whether its step is attempted.
		/// </summary>
		static bool		HAVE_BonTsDemux = false;
		static bool		HAVE_aften      = false;
		static bool		HAVE_logofindES = false;
		static bool		HAVE_logoskipES = false;
		static bool		HAVE_CMIndex    = false;

		[DllImport("Powrprof.dll", SetLastError = true)]
		static public extern bool SetSuspendState(bool hibernate, bool forceCritical, bool disableWakeEvent);

		static int Main(string[] args)
		{
			// The extension test is case-sensitive, so "A.TS" is rejected with the usage message.
			if (args.Length == 0 || (Path.GetExtension(args[0]) != ".ts" && Path.GetExtension(args[0]) != ".txt"))
			{
				Console.WriteLine("usage: renbetec.exe *.ts  or wishlist.txt");
				Console.ReadKey();
				return 1;
			}
			if (!File.Exists(args[0]))
			{
				Console.WriteLine(string.Format("{0} not found", args[0]));
				Console.ReadKey();
				return 1;
			}

			HOME = AppDomain.CurrentDomain.BaseDirectory;
			if (File.Exists(HOME + "BonTsDemuxCLI.exe")) { Console.WriteLine("HAVE BonTsDemuxCLI.exe"); HAVE_BonTsDemux = true; } else { Console.WriteLine("NO BonTsDemuxCLI.exe"); HAVE_BonTsDemux = false; }
			if (File.Exists(HOME + "aften.exe")) { Console.WriteLine("HAVE aften.exe"); HAVE_aften = true; } else { Console.WriteLine("NO aften.exe"); HAVE_aften = false; }
			if (File.Exists(HOME + "logofindES.exe")) { Console.WriteLine("HAVE logofindES.exe"); HAVE_logofindES = true; } else { Console.WriteLine("NO logofindES.exe"); HAVE_logofindES = false; }
			if (File.Exists(HOME + "logoskipES.exe")) { Console.WriteLine("HAVE logoskipES.exe"); HAVE_logoskipES = true; } else { Console.WriteLine("NO logoskipES.exe"); HAVE_logoskipES = false; }
			if (File.Exists(HOME + "CMIndex.exe")) { Console.WriteLine("HAVE CMIndex.exe"); HAVE_CMIndex = true; } else { Console.WriteLine("NO CMIndex.exe"); HAVE_CMIndex = false; }
			Console.WriteLine("-------------------------------\n");


			if (Path.GetExtension(args[0]) == ".ts")
			{
				process_one_TS(args[0]);
				Console.WriteLine("\nこの怠け者めが！");
				Thread.Sleep(3000);
				return 0;
			}
			else if  (Path.GetExtension(args[0]) == ".txt")
			{
				StreamReader WishList = File.OpenText(args[0]);
				while (true)
				{
					string WishLine;
					if ((WishLine = WishList.ReadLine()) == null)
						break;
					// Only the first tab field is used as a path, e.g. "C:\rec\a.ts<TAB>note"
					// processes C:\rec\a.ts; lines whose first field is missing or not a .ts are
					// skipped.
					string[] s = WishLine.Split('\t');
					if(s.Length > 0)
					{
						if(File.Exists(s[0]))
						{
							if (Path.GetExtension(s[0]) == ".ts")
							{
								process_one_TS(s[0]);
								// CMIndex runs only in list mode, after the other steps have
								// finished for that file.
								if(HAVE_CMIndex)
									do_CMIndex(Path.ChangeExtension(s[0], "m2v"));
							}


						}
					}
				}
				WishList.Close();
				Console.WriteLine("\nこの怠け者めが！");
				// With hibernate false this requests sleep, and only after the whole list;
				// single-file mode never suspends.
				SetSuspendState(false, false, false);
				Thread.Sleep(3000);
				return 0;
			}
			else
				return 1;
		}

		/// <summary>
		/// Each later step is gated on a file with the same base name existing, so the order
		/// matters: aften needs the .wav, and logoskip needs the .logo.txt that logofind is run
		/// first to provide. Tool exit codes are ignored and 0 is always returned.
		/// </summary>
		static int process_one_TS(string target_ts)
		{
			Console.WriteLine(string.Format("Processing {0}", target_ts)); // order-list のパスを表示させるために。
			if (HAVE_BonTsDemux)
			{
				{
					Console.Write("De muxing\r");
					do_demux(target_ts);
				}
			}
			if (HAVE_aften && File.Exists(Path.ChangeExtension(target_ts, "wav")))
			{
				{
					Console.Write("Converting to ac3\r");
					do_aften(Path.ChangeExtension(target_ts, "wav"));
				}
			}
			if (HAVE_logofindES && File.Exists(Path.ChangeExtension(target_ts, "m2v")))
			{
				{
					Console.Write("Finding logo      \r");
					do_logofind(Path.ChangeExtension(target_ts, "m2v"));
				}
			}
			if (HAVE_logoskipES && File.Exists(Path.ChangeExtension(target_ts, "m2v")))
			{
				{
					Console.Write("Editing with logo scan\r");
					do_logoskip(Path.ChangeExtension(target_ts, "m2v"));
				}
			}
			// ここでCMIndexはしない。他の仕事で使わないから。
			return 0;
		}

		/// <summary>
		/// Holds the child currently being waited on; reset to null after each run.
		/// </summary>
		static Process mi_Process = null;

		static int do_demux(string target)
		{
			int rc;
			// The path is quoted so names with spaces reach the tool as one argument.
			ProcessStartInfo psi = new ProcessStartInfo(HOME + "BonTsDemuxCLI.exe", string.Format("\"{0}\"", target));
			mi_Process = Process.Start(psi);
			mi_Process.WaitForExit();
			rc = mi_Process.ExitCode;
			mi_Process = null;
			return rc;
		}

		static int do_aften(string target_wav)
		{
			string s_target_ac3 = Path.ChangeExtension(target_wav, "ac3");
			int rc=0;
			if (File.Exists(target_wav))
			{
				ProcessStartInfo psi = new ProcessStartInfo(HOME + "aften.exe", string.Format("-b 256  \"{0}\" \"{1}\"", target_wav, s_target_ac3));
				mi_Process = Process.Start(psi);
				mi_Process.WaitForExit();
				rc = mi_Process.ExitCode;
				mi_Process = null;
				// The .wav is deleted after aften exits, whatever its exit code.
				File.Delete(target_wav);
			}
			return rc;
		}

		static int do_logofind(string target_m2v)
		{
			int rc = 0;
			ProcessStartInfo psi = new ProcessStartInfo(HOME + "logofindES.exe", string.Format("\"{0}\"", target_m2v));
			mi_Process = Process.Start(psi);
			mi_Process.WaitForExit();
			rc = mi_Process.ExitCode;
			mi_Process = null;
			return rc;
		}

		static int do_logoskip(string target_m2v)
		{
			// E.g. D:\v\show.m2v gives D:\v\show.logo.txt; if either file is missing nothing runs
			// and 0 is returned.
			string s_target_logotxt = Path.ChangeExtension(target_m2v, "logo.txt");
			int rc = 0;
			if (File.Exists(target_m2v) && File.Exists(s_target_logotxt))
			{
				// The logo file is passed before the video file.
				ProcessStartInfo psi = new ProcessStartInfo(HOME + "logoskipES.exe", string.Format("\"{0}\" \"{1}\"", s_target_logotxt, target_m2v));
				mi_Process = Process.Start(psi);
				mi_Process.WaitForExit();
				rc = mi_Process.ExitCode;
				mi_Process = null;
			}
			return rc;
		}

		static int do_CMIndex(string target_m2v)
		{
			int rc = 0;
			ProcessStartInfo psi = new ProcessStartInfo(HOME + "CMIndex.exe", string.Format("\"{0}\"", target_m2v));
			mi_Process = Process.Start(psi);
			mi_Process.WaitForExit();
			rc = mi_Process.ExitCode;
			mi_Process = null;
			return rc;
		}

	}
}
