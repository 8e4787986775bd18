// Example host: does the host program's part. It writes what the installers leave in the
// registry, then, as the translation program does, creates the add-in, calls Init, translates
// each document of its command line with a progress object of its own, and calls Term.
//   SupportTaroHost.exe [/open] "<pair>" "<style>" <input> <output> [<input> <output> ...]
using System;
using System.IO;
using Microsoft.Win32;
using SupportTaro;

namespace SupportTaroHost
{
	public class HostClass : GrinderLib.IGrinderProgress
	{
		public const string c_regTaroFolderKey = @"HKEY_LOCAL_MACHINE\Software\Justsystem\Common\SETUP\Folder";
		public const string c_regAddinManagerKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\DalleTia_Corp\KoryaV19P\AddinManager\FileInformation";

		// Taro and both add-ins stand in the given folder.
		public static void WriteInstallerEntries(string folder)
		{
			Registry.SetValue(c_regTaroFolderKey, "Taro21", folder);
			Registry.SetValue(c_regAddinManagerKey, "AddinFolder", folder);
			Registry.SetValue(c_regAddinManagerKey, "Taro_EJ", "Taro_EJ");
			Registry.SetValue(c_regAddinManagerKey, "Taro_JE", "Taro_JE");
		}

		public static void Main(string[] args)
		{
			int first = (args[0] == "/open" ? 1 : 0);
			WriteInstallerEntries(Path.GetDirectoryName(typeof(HostClass).Assembly.Location));
			ISupportTaroInterface addin = new SupportTaroClass();
			addin.Init();
			for (int i = first + 2; i + 1 < args.Length; i += 2)
			{
				HostClass progress = new HostClass();
				addin.TranslateTaroDocumet(args[i], args[i + 1], args[first], args[first + 1], progress, first == 1);
			}
			addin.Term();
		}

		public int IsCancel()
		{
			return 0;
		}

		public void NoteTotalSize(int size)
		{
			Console.WriteLine("total " + size);
		}

		public void NoteProcessed(int size)
		{
			Console.WriteLine("processed " + size);
		}

		public void Done(int result)
		{
			Console.WriteLine("done " + result);
		}
	}
}
