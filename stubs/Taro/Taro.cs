// Stand-in for the Taro word processor, a whole program that can't be had. It does only what the
// add-in asks of it:
//   taro21.exe /M/<add-in path> <document>  runs the add-in on the document: appends a line that
//                                           names the add-in's file, and saves the document
//   taro21.exe <document>                   opens the document: prints its text
using System;
using System.IO;

namespace Taro
{
	public static class TaroClass
	{
		public static void Main(string[] args)
		{
			if (args[0].StartsWith("/M/"))
			{
				string addin = args[0].Substring(3);
				string addinName = addin.Substring(addin.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
				File.AppendAllText(args[1], addinName + Environment.NewLine);
			}
			else
			{
				Console.Write(File.ReadAllText(args[0]));
			}
		}
	}
}
