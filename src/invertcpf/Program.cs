/*
 * Reads a cut-list file, collects the StartPosition and EndPosition pairs it finds, and writes a
 * sibling "_inv.cpf" file whose cut elements cover the gaps between those pairs. Main does
 * everything in sequence: it checks the argument, deletes any old output, parses the pairs into
 * the static Ranges array, then writes a UTF-8 BOM and the XML through writestring. The video and
 * audio file names in the output come from the input path with its extension changed to m2v and
 * ac3.
 */
using System;
using System.IO;
using System.Text;

struct select_Range
{
	public long start;
	public long end;
}

namespace invertcpf
{
    class Program
    {
		/// <summary>
		/// Fixed capacity of 256 entries, filled in file order by Main's parse loop.
		/// </summary>
		static select_Range[] Ranges = new select_Range[256];
		
        static int Main(string[] args)
        {
			int i=0, count=0;
			StreamReader sr;
			string line, outname;
			FileStream fs;

			if(args.Length==0)
			{
				Console.WriteLine("usage: invertcpf.exe *.cpf");
				Console.ReadKey();
				return 1;
			}
			if(!File.Exists(args[0]))
				return 1;
			
			outname = Path.Combine(Path.GetDirectoryName(args[0]),Path.GetFileNameWithoutExtension(args[0])+"_inv.cpf");

			if(File.Exists(outname))
			{
				try
				{
					File.Delete(outname);
				}
				catch(Exception e)
				{
					Console.WriteLine(e.Message);
					Console.ReadKey();
					return 1;
				}
			}

			sr = File.OpenText(args[0]);

			// The first four lines of the input are skipped without being inspected.
			line = sr.ReadLine();
			line = sr.ReadLine();
			line = sr.ReadLine();
			line = sr.ReadLine();

			while (true)
			{
				line = sr.ReadLine();

				if (line == null)
					break;
				
				// Parsing stops at end of file or at the first line mentioning StateData.
				if(line.Contains("StateData"))
					break;

				if (line.Contains("StartPosition"))
				{
					// Splitting on double quotes puts attribute values at odd indexes; for
					// StartPosition="100" EndPosition="200" preceded by one other attribute,
					// tokens[3] is "100" and tokens[5] is "200".
					string [] tokens = line.Split('\"');
						
					Ranges[i].start = Int32.Parse(tokens[3]);
					Ranges[i].end = Int32.Parse(tokens[5]);
					
					i++;
				}
			}

			sr.Close();

			count = i;

			try
			{
				fs = File.OpenWrite(outname);
			}
			catch(Exception e)
			{
				Console.WriteLine(e.Message);
				Console.ReadKey();
				return 1;
			}

			byte[] utf8header = new byte[3] {0xEF, 0xBB, 0xBF}; //Append a utf-8 header/BOM
			fs.Write(utf8header,0,utf8header.Length);

			string str = "<?xml version=\"1.0\" standalone=\"yes\"?>\n<StateData xmlns=\"http://cuttermaran.kickme.to/StateData.xsd\">\n";
			writestring(str,fs);
			
			writestring(string.Format("<usedVideoFiles FileID=\"0\" FileName=\"{0}\" />\n",Path.ChangeExtension(args[0],"m2v")),fs);
			writestring(string.Format("<usedAudioFiles FileID=\"1\" FileName=\"{0}\" StartDelay=\"0\" />\n", Path.ChangeExtension(args[0], "ac3")), fs);

			// Each gap runs from the previous range's end to the current range's start; the
			// leading gap from 0 is written only when the first range starts after 0. Ranges
			// 100-200 and 300-400 yield 0-100 and 200-300.
			for (i = 0; i < count; i++)
			{
				if(i==0)
				{
					if (Ranges[0].start > 0)
					{
						writestring(string.Format("<CutElements refVideoFile=\"0\" StartPosition=\"{0}\" EndPosition=\"{1}\">\n", 0,Ranges[0].start), fs);
						writestring("<CurrentFiles refVideoFiles=\"0\" /> <cutAudioFiles refAudioFile=\"1\" /></CutElements>\n", fs);
					}
				}
				else
				{
					writestring(string.Format("<CutElements refVideoFile=\"0\" StartPosition=\"{0}\" EndPosition=\"{1}\">\n", Ranges[i - 1].end,Ranges[i].start), fs);
					writestring("<CurrentFiles refVideoFiles=\"0\" /> <cutAudioFiles refAudioFile=\"1\" /></CutElements>\n", fs);
				}
			}
			// After the loop i equals count, so this adds a final gap from the last end to
			// int.MaxValue, e.g. 400 to 2147483647.
			writestring(string.Format("<CutElements refVideoFile=\"0\" StartPosition=\"{0}\" EndPosition=\"{1}\">\n", Ranges[i-1].end,int.MaxValue), fs);
			writestring("<CurrentFiles refVideoFiles=\"0\" /> <cutAudioFiles refAudioFile=\"1\" /></CutElements>\n", fs);
			
			writestring("</StateData>\n", fs);

			fs.Close();

			return 0;
		}

		static void writestring(string str, FileStream fs)
		{
			// Encoding.UTF8.GetBytes adds no BOM, so the one written before the XML header stays
			// the only one.
			byte[] data = System.Text.Encoding.UTF8.GetBytes(str);
			
			fs.Write(data, 0, data.Length);
		}
    }
}
