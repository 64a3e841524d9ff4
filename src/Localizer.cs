/*
 * Records the Text of every control in a window tree as a template when the object is built. On
 * ApplyCurrentLanguage it rewrites each recorded control with its "{n}" placeholders replaced by
 * Lang string n, so the templates survive repeated language switches.
 */
namespace Galralia
{
	using System;
	using System.Collections;
	using System.Text.RegularExpressions;
	using System.Windows.Forms;
	
	public class Localizer
	{
		private Lang _lang;
		
		private Control _root;
		
		private Hashtable _controlTexts;
		
		public Localizer(Control wnd)
		{
			_lang = Lang.Instance;
			_root = wnd;
			_controlTexts = new Hashtable();
			mapControls(_root);
		}
		
		private void mapControls(Control root)
		{
			// Controls added to the tree after construction are not recorded.
			_controlTexts[root] = root.Text;

			foreach ( Control c in root.Controls)
			{
				mapControls(c);
			}
		}
		
		public void ApplyCurrentLanguage()
		{
			foreach ( DictionaryEntry de in _controlTexts)
			{
					Control control = (Control)de.Key;
					string template = (string)de.Value;
					string resultText = Regex.Replace(template, "\\{(\\d+)\\}", replace);
					if (control.Text != resultText)
					{
						control.Text = resultText;
					}

				
			}
		}
		
		private string replace(Match m)
		{
			return _lang[int.Parse(m.Groups[1].Value)];
		}
	}
}
