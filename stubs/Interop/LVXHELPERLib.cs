// Stand-in for the translation engine's COM helper (LVXHELPERLib), which can't be had: it keeps
// what it is given and translates nothing.
namespace LVXHELPERLib
{
	public class XlateHelperClass
	{
		private string m_enginePair;
		private string m_enginePrefs;
		private int m_modeHTML;

		public void SetEnginePairAndPrefs(string enginePair, string enginePrefs)
		{
			m_enginePair = enginePair;
			m_enginePrefs = enginePrefs;
		}

		public void SetModeHTML(int modeHTML)
		{
			m_modeHTML = modeHTML;
		}
	}
}
