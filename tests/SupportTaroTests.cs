using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Threading;
using Microsoft.Win32;
using SupportTaro;
using SupportTaroHost;
using Xunit;

namespace SupportTaro.Tests
{
	// One class, so that the tests, which share the registry, run one at a time.
	public class SupportTaroTests
	{
		private readonly string m_taroFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
		/// <summary>
		/// A new folder for each test, since xUnit makes a new instance per test.
		/// </summary>
		private readonly string m_folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		public SupportTaroTests()
		{
			// Removes folder entries left by an earlier test; false keeps a missing key from
			// throwing.
			Registry.LocalMachine.DeleteSubKeyTree(@"Software\Justsystem\Common\SETUP\Folder", false);
			HostClass.WriteInstallerEntries(m_taroFolder);
			Directory.CreateDirectory(m_folder);
		}

		private class Progress : GrinderLib.IGrinderProgress
		{
			public List<string> Calls = new List<string>();
			public int Cancel = 0;

			public int IsCancel()
			{
				return Cancel;
			}

			public void NoteTotalSize(int size)
			{
				Calls.Add("total " + size);
			}

			public void NoteProcessed(int size)
			{
				Calls.Add("processed " + size);
			}

			public void Done(int result)
			{
				Calls.Add("done " + result);
			}
		}

		// Written a minute back, as the add-in sees a write only when the time's text changes.
		private string Input(string name, string text)
		{
			string path = Path.Combine(m_folder, name);
			File.WriteAllText(path, text);
			File.SetLastWriteTime(path, DateTime.Now.AddMinutes(-1));
			return path;
		}

		// Translates as the host does. Done must come before the call returns; the dispatcher then runs
		// past the poll interval, so that a timer left running would report again. A message box is
		// closed as a user would, and the number closed is returned.
		private int Translate(ISupportTaroInterface addin, string input, string output, string pair, Progress progress)
		{
			int closed = 0;
			// A Windows Forms timer ticks only while messages are pumped, so it closes forms only
			// while the add-in pumps them during the call.
			Timer closer = new Timer();
			closer.Interval = 200;
			closer.Tick += (sender, e) =>
			{
				// Copied first, as closing a form removes it from OpenForms while the loop walks
				// it.
				foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
				{
					form.Close();
					closed++;
				}
			};
			closer.Start();
			addin.TranslateTaroDocumet(input, output, pair, "standard", progress, false);
			// Stopped before the wait, so forms shown afterwards are neither closed nor counted.
			closer.Stop();
			Assert.Contains(progress.Calls, call => call.StartsWith("done"));
			DispatcherFrame frame = new DispatcherFrame();
			DispatcherTimer wait = new DispatcherTimer();
			wait.Interval = TimeSpan.FromMilliseconds(700);
			wait.Tick += (sender, e) => frame.Continue = false;
			wait.Start();
			// Blocks until the timer clears Continue, pumping messages meanwhile so the add-in's
			// own timers can fire.
			Dispatcher.PushFrame(frame);
			wait.Stop();
			return closed;
		}

		[Fact]
		public void MissingInputShowsMessageAndReportsDoneZero()
		{
			ISupportTaroInterface addin = new SupportTaroClass();
			addin.Init();
			Progress progress = new Progress();
			Assert.Equal(1, Translate(addin, Path.Combine(m_folder, "missing.jtd"), Path.Combine(m_folder, "out.jtd"), "English to Japanese", progress));
			Assert.Equal(new[] { "total 2", "processed 2", "done 0" }, progress.Calls);
		}

		[Fact]
		public void TranslatesWithTheAddinOfThePair()
		{
			foreach (string[] pairAndAddin in new[] { new[] { "English to Japanese", "Taro_EJ" }, new[] { "Japanese to English", "Taro_JE" } })
			{
				ISupportTaroInterface addin = new SupportTaroClass();
				addin.Init();
				Progress progress = new Progress();
				string output = Path.Combine(m_folder, pairAndAddin[1] + ".jtd");
				Assert.Equal(0, Translate(addin, Input("in.jtd", "text\n"), output, pairAndAddin[0], progress));
				addin.Term();
				Assert.Equal("text\n" + pairAndAddin[1] + "\n", File.ReadAllText(output));
				Assert.Equal(new[] { "total 2", "processed 2", "done 1" }, progress.Calls);
				// The add-in records the last pair and style it was given.
				RegistryKey pref = Registry.CurrentUser.OpenSubKey(@"Software\DalleTia_Corp\KoryaV19P\Grinder\Pref");
				Assert.Equal(pairAndAddin[0], pref.GetValue("CurrentLanguagePair"));
				Assert.Equal("standard", pref.GetValue("CurrentTranslationStyle"));
			}
		}

		[Fact]
		public void RunsTheNewestTaro()
		{
			// Both added entries point at the test folder, which holds no Taro; the expected
			// output shows the entry the constructor wrote was still used.
			Registry.SetValue(HostClass.c_regTaroFolderKey, "Taro20", m_folder);
			Registry.SetValue(HostClass.c_regTaroFolderKey, "TaroX", m_folder);
			ISupportTaroInterface addin = new SupportTaroClass();
			addin.Init();
			string output = Path.Combine(m_folder, "out.jtd");
			Assert.Equal(0, Translate(addin, Input("in.jtd", "text\n"), output, "English to Japanese", new Progress()));
			Assert.Equal("text\nTaro_EJ\n", File.ReadAllText(output));
		}

		[Fact]
		public void FinishesALaterDocumentAndCancelEndsTheWait()
		{
			ISupportTaroInterface addin = new SupportTaroClass();
			addin.Init();
			// The first document runs on the same add-in, so the second tests reuse rather than a
			// fresh start.
			Translate(addin, Input("1.jtd", "one\n"), Path.Combine(m_folder, "1-out.jtd"), "English to Japanese", new Progress());
			Progress later = new Progress();
			Translate(addin, Input("2.jtd", "two\n"), Path.Combine(m_folder, "2-out.jtd"), "English to Japanese", later);
			Assert.Equal(new[] { "total 2", "processed 2", "done 1" }, later.Calls);
			Assert.Equal("two\nTaro_EJ\n", File.ReadAllText(Path.Combine(m_folder, "2-out.jtd")));
			Progress canceled = new Progress();
			// A nonzero IsCancel ends the wait with nothing processed and done 0.
			canceled.Cancel = 1;
			Translate(addin, Input("3.jtd", "three\n"), Path.Combine(m_folder, "3-out.jtd"), "English to Japanese", canceled);
			Assert.Equal(new[] { "total 2", "processed 0", "done 0" }, canceled.Calls);
		}
	}
}
