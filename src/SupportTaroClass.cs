/*
 * Copies an input document to an output path, runs an external executable on that copy with a
 * dictionary chosen by language pair, and tells a progress object when the copy's last-write
 * timestamp changes. Init reads the executable path and the dictionary paths from the registry and
 * creates a 500 ms timer, so it must run before TranslateTaroDocumet, which uses both. Completion
 * is checked in three places: a loop in TranslateTaroDocumet, the timer tick and the process
 * Exited handler. Each of them calls Done, which can reopen the output in the executable and then
 * reports size and result to the progress object.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Microsoft.Win32;

namespace SupportTaro
{
	/// <summary>
	/// Late-bound callers bind to this interface's GUID and to DispIds 1, 2 and 4.
	/// </summary>
	[Guid("2CF39437-9771-4850-9B64-2C1B8EADE865"), ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface ISupportTaroInterface
	{
		[DispId(1)]
		void Init();

		[DispId(2)]
		void Term();

		[DispId(4)]
		void TranslateTaroDocumet(string sInputName, string sOutputName, string sEnginePair, string sEnginePref, GrinderLib.IGrinderProgress pProgress, Boolean bOpen);
	};

	[Guid("BB2924BB-54E3-4A6D-967C-4E29AC1F5C17"), ClassInterface(ClassInterfaceType.None), ProgId("K19PSupportTaro.SupportTaroClass"), ComVisible(true)]
	public class SupportTaroClass : ISupportTaroInterface
	{
		/// <summary>
		/// Progress units for one translation: set to 2, sent once as the total and once as
		/// processed by Done. Canceled and Term set it to 0.
		/// </summary>
		int totalsize = 2;
		private const string	kProgID_TaroApplication	= "JXW.Application";
		
		// register
		private const String	c_regAppSubKey = @"Software\DalleTia_Corp\KoryaV19P\Grinder" ;
		private const string	c_regPrefSubKey = @"\Pref" ;
		private const string	c_regPrefPairEntry = @"CurrentLanguagePair" ;
		private const string	c_regPrefStyleEntry = @"CurrentTranslationStyle" ;

        //2011/05/13; '4.1.0'用に情報を修正
		private const string	c_regAddinManagerKey		= @"HKEY_LOCAL_MACHINE\SOFTWARE\DalleTia_Corp\KoryaV19P\AddinManager\FileInformation" ;
		private const string	c_regAddinFolderEntry		= @"AddinFolder" ;
		private const string	c_regTaro_EJEntry				= @"Taro_EJ" ;
		private const string	c_regTaro_JEEntry				= @"Taro_JE" ;

		
		private const string REGKEY_SETUPCOMMONFOLDER = @"Software\Justsystem\Common\SETUP\Folder"; 


		private LVXHELPERLib.XlateHelperClass fXlateHelper = null;
		private string				m_languagePair 				= null;
		private string				m_styleName					= null;
		private Object				m_progress 					= null;
		private string				m_strSourceFile; 
		private string				m_strDestFile;
		private Boolean				m_bOpend = false;
		private bool				m_bDone = false;
		private GrinderLib.IGrinderProgress fGrinderProgress = null ;
		/// <summary>
		/// Text form of the output file's last-write time, taken right after the copy. Any later
		/// reading whose text differs counts as the external program having written the file.
		/// </summary>
		private string LastWriteTime = "";
		private bool	IsCanceled = false;

		//2011/05/18 ; 再変換処理の対応
		private string TaroExe = "";
		private string Taro_EJ = "";
		private string Taro_JE = "";
		private int count = 0;
        //2014/07/03 タロー文政通知対応
        private DispatcherTimer TaroTimer;
        private int tcount = 0;

		[DllImport("ole32.dll")]
		private static extern System.Int32 CLSIDFromProgID([MarshalAs(UnmanagedType.LPWStr)] string lpszProgID, out System.Guid pclsid);


		public SupportTaroClass()
		{
		}
		~SupportTaroClass()
		{
		} 

		/// <summary>
		/// TranslateTaroDocumet starts TaroTimer, and the timer exists only after this call. Ticks
		/// run on the dispatcher of the calling thread, and only while that thread processes its
		/// dispatcher queue.
		/// </summary>
		public void Init()
		{
			LoadPreference ();
            TaroTimer = new DispatcherTimer();
            TaroTimer.Tick += new EventHandler(TaroTimer_Tick);
            TaroTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
		}

		private void LoadPreference()
		{
			try
			{
				RegistryKey keyAppRoot = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(REGKEY_SETUPCOMMONFOLDER);
				if ( keyAppRoot != null )
				{
					// Keeps the Taro/TARO value name with the highest number. For example, names
					// Taro30 and TARO31 give seq 31 and a path ending in "\taro31.exe". A name
					// whose remainder is not an integer, such as TaroX, is skipped. If nothing
					// parses, name stays "" and GetValue reads the key's default value, giving
					// "taro0.exe".
					int seq = 0; string name = "";
					string[] valueNames = keyAppRoot.GetValueNames();
					foreach (string x in valueNames.Where(x => x.StartsWith("Taro") | x.StartsWith("TARO")))
					{
						if (x.StartsWith("Taro") | x.StartsWith("TARO"))
						{
							int no = 0;
							var numberText = x.Replace("Taro", "").Replace("TARO", "");
							if (int.TryParse(numberText, out no) && no > seq)
							{
								seq = no;
								name = x;
							}
						}

                    }
                    TaroExe = (string)keyAppRoot.GetValue(name) + "\\taro" + seq.ToString() + ".exe";

					keyAppRoot.Close();
				}

				// 2011/0/5 Taro_EJ,Taro_JE化対応
				//パーソナル辞書の場所を取得------------　ここから-----------------
				string AddinFolder = (string) Microsoft.Win32.Registry.GetValue(c_regAddinManagerKey, c_regAddinFolderEntry, "");
				string EngConvKey = (string) Microsoft.Win32.Registry.GetValue(c_regAddinManagerKey, c_regTaro_EJEntry, "");
                string JppConvKey = (string)Microsoft.Win32.Registry.GetValue(c_regAddinManagerKey, c_regTaro_JEEntry, "");

				// Each dictionary path is the add-in folder joined with the file name stored under
				// the Taro_EJ or Taro_JE value.
				Taro_EJ = AddinFolder + "\\" + EngConvKey;
				Taro_JE = AddinFolder + "\\" + JppConvKey;
				//-------------------------------------------　ここまで-----------------
			}
			catch (Exception ex)
			{
				// A registry failure only shows a message, and Init still creates the timer
				// afterwards.
				System.Windows.Forms.MessageBox.Show(ex.ToString());
			}
		}

		/// <summary>
		/// The timer is stopped on entry and restarted only when there is neither a cancel nor a
		/// timestamp change, so ticks never overlap. An exception, such as one from reading the
		/// timestamp, leaves the timer stopped.
		/// </summary>
		void TaroTimer_Tick(object sender, EventArgs e)
		{
            try
            {
                TaroTimer.Stop();

                if (IsCancel())
                {
                    // Cancellation resets state, reports the document as not done and stops polling.
                    Canceled();
                    Done(0);
                    return;
                }

                System.DateTime lastWriteTime = System.IO.File.GetLastWriteTime(m_strDestFile);
                String currentTimeStamp = lastWriteTime.ToString();
                bool bLastWriteTimeChanged = (String.Compare(LastWriteTime, currentTimeStamp) != 0);
                

                if (bLastWriteTimeChanged)
                {
                    // Done can also be reached from the polling loop, which stops this timer first,
                    // and from p_Exited.
                    Done(1);
                }
                else
                {
                    TaroTimer.Start();
                }
            }
            catch (System.Exception)
            {

            }
        }

		private void SetCurrentLanguagePair( string languagePair )
		{
			m_languagePair = languagePair;
		}

		private void SetCurrentStyle( string styleName )
		{
			m_styleName = styleName;
		}

		private void SetPreference()
		{
			// Creates the current user's Pref subkey if it is missing. This runs on every
			// translation, before the file copy.
			RegistryKey registerKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey( c_regAppSubKey + c_regPrefSubKey );
			if ( registerKey != null )
			{
				registerKey.SetValue( c_regPrefPairEntry, m_languagePair );
				registerKey.SetValue( c_regPrefStyleEntry, m_styleName );
				registerKey.Close();
			}
		}


		private void SetProgressObject( Object pProgress ) 
		{
			m_progress = pProgress;
		}

		private void InitializeLvxComponent()
		{
			try
			{
				// The helper is created once and reused, and the pair and style are reapplied on
				// every call.
				if ( fXlateHelper == null )
				{
					fXlateHelper = new LVXHELPERLib.XlateHelperClass();
				}
				fXlateHelper.SetEnginePairAndPrefs( m_languagePair, m_styleName );
				fXlateHelper.SetModeHTML(1);
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show( ex.ToString() );
			}
		}

		/// <summary>
		/// LVXヘルパコンポーネント解除
		/// </summary>
		private void TerminateLvxComponent()
		{
			try
			{
				if ( fXlateHelper != null )
				{
					// Clearing the field makes a later InitializeLvxComponent create a fresh
					// helper.
					Marshal.ReleaseComObject( fXlateHelper );
					fXlateHelper = null;
				}
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show( ex.ToString() );
			}
		}

		private Boolean IsCancel()
		{
			Boolean flag = false;
			// With no progress object, the answer is always false. The result is also stored in
			// IsCanceled.
			if ( fGrinderProgress != null ) 
			{
				flag = ( fGrinderProgress.IsCancel() == 1 );
			}
			IsCanceled = flag;
			return flag;
		}

		private void NoteTotalSize( int size )
		{
			// Assumes fGrinderProgress is non-null; the callers check it first.
			fGrinderProgress.NoteTotalSize( size );
		}

		private void NoteProcessed( int size )
		{
			fGrinderProgress.NoteProcessed( size );
		}

		public void TranslateTaroDocumet(String sInputName, String sOutputName, String sEnginePair, String sEnginePref, GrinderLib.IGrinderProgress pProgress, Boolean bOpen)
		{
			try
			{
				SetCurrentLanguagePair( sEnginePair );
				SetCurrentStyle( sEnginePref );
				SetPreference();
				SetProgressObject( pProgress );


				m_bOpend = bOpen;
				m_bDone = false;
				totalsize = 2;

				fGrinderProgress = pProgress ;

				m_strDestFile = sOutputName;

				if( fGrinderProgress != null )
					{
						NoteTotalSize(totalsize);
					}

				// Overwrites any existing output, so the external program edits only the copy and
				// never the input file.
				System.IO.File.Copy(sInputName, m_strDestFile, true);

				LastWriteTime = System.IO.File.GetLastWriteTime(m_strDestFile).ToString();
				string supportDict = "";
				// 使用する辞書変更
				if (m_languagePair == "English to Japanese")
				{
					supportDict = Taro_EJ;
				}
				else
				{
					supportDict = Taro_JE;
				}

				using (var p = new System.Diagnostics.Process())
				{
					p.StartInfo.FileName = TaroExe;
					// Arguments are /M/ followed by the quoted dictionary path, then the quoted
					// output path. Disposing the local Process object at the end of the using
					// block does not end the started program.
					p.StartInfo.Arguments = "/M/\"" + supportDict + "\" \"" + m_strDestFile + "\"";
					p.Exited += new EventHandler(this.p_Exited);
					p.Start();
				}

                TaroTimer.Start();

				// Busy-waits on the calling thread, re-reading the copy's timestamp until it
				// differs from the one taken after the copy. An unchanged file keeps the call
				// here until the progress object cancels.
				while (m_bDone == false)
				{
					if (IsCancel())
					{
						TaroTimer.Stop();
						Canceled();
						Done(0);
						break;
					}
					string lastWriteTime = System.IO.File.GetLastWriteTime(m_strDestFile).ToString();
                    if (LastWriteTime != lastWriteTime)
                    {
						TaroTimer.Stop();
						this.m_bDone = true;
						Done( 1 );
                        break;
                    }
				}

			}
			catch (Exception ex)
			{
				string exceptionText = ex.ToString();
                // Cuts the exception text at the first occurrence of a fixed marker string, then
                // shows it with the input name and reports result 0.
                if (exceptionText.Contains("場所"))
			    {
					exceptionText = exceptionText.Substring(0, exceptionText.IndexOf("場所"));
			    }
				System.Windows.Forms.MessageBox.Show("一太郎文書の翻訳中にエラーが発生しました。\r\n"
					+ "翻訳を中止します。" + "\r\n\r\n" + sInputName + "\r\n\r\n"
					+ exceptionText);
				Done(0);
			}
		}

		private void p_Exited(object sender, EventArgs e)
		{
			try
			{
				// Reports success only if the timestamp already changed when the process exits.
				// Otherwise completion is left to the loop or the timer.
				System.DateTime lastWriteTime = System.IO.File.GetLastWriteTime(m_strDestFile);
				String currentTimeStamp = lastWriteTime.ToString();
				bool bLastWriteTimeChanged = (String.Compare(LastWriteTime, currentTimeStamp) != 0);
		

				if (bLastWriteTimeChanged)
				{
					this.Done( 1 );
				}
			}
			catch (System.Exception)
			{
			}
		}


		/// <summary>
		/// Result 1 means the file was written; 0 means failure or cancel.
		/// </summary>
		private void Done( int result )
		{
			// Reopens the output only once, because m_bOpend is cleared afterwards, so a second
			// Done call does not launch the program again.
			if( m_bOpend == true && result == 1)
			{
				using (var p = new System.Diagnostics.Process())
				{
					p.StartInfo.FileName = TaroExe;
					p.StartInfo.Arguments = "\"" + m_strDestFile + "\"";
					p.Start();
				}
				m_bOpend = false;
			}
			if ( fGrinderProgress != null )
			{
				// Reports 2 units after a normal run, but 0 after Canceled has zeroed totalsize.
				NoteProcessed(totalsize);
				fGrinderProgress.Done( result );
			}
		}

		public void Canceled()
		{
			// Zeroes totalsize so the Done that follows reports nothing processed.
			totalsize = 0;
			IsCanceled = false;
		}


		public void Term()
		{
			// Resets the same fields as Canceled; the timer and the progress reference are left as
			// they are.
			totalsize = 0;
			IsCanceled = false;
		}
	}
}
