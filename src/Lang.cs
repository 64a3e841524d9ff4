/*
 * Loads a string table in which each resource entry is an array holding one translation per
 * language, and serves the strings for one selected language. A single, lazily created instance
 * picks the language whose code matches the user interface culture, falling back to index 0, and
 * copies that column of every entry into a dictionary. Changing CurrentLanguage rebuilds the
 * dictionary. Strings are looked up by key, numeric keys go through the int indexer, and Format
 * swaps "{n}" placeholders for string n.
 */
namespace Galralia
{
	using System;
	using System.Collections;
	using System.Resources;
	using System.Collections.Specialized;
	using System.Globalization;
	using System.Text.RegularExpressions;
	
	
	public class Lang
	{
		private static Lang _instance;
		
		private ResourceManager _rm;
		
		private StringDictionary _strings;
		
		private int _currentLanguage;
		
		private Lang()
		{
			_rm = new ResourceManager("Galralia.Language", this.GetType().Assembly);

            string ln=getUICultureLanguageCode();
			// LanguageCodes reads _rm, so _rm must be assigned first. A code not in the list
			// leaves _currentLanguage at its default of 0.
			int index = System.Array.IndexOf(LanguageCodes, ln);
            
			if (index >= 0)
			{
                _currentLanguage = index;
			}
            
			init();
		}

        private static string getUICultureLanguageCode()
        {
            string code = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName ;
            // The two Norwegian codes are folded into "no" so that both match one entry in the
            // language list.
            if (code == "nn" || code=="nb")
            {
                code = "no";
            }

            return code;

        }
		
		private void init()
		{
			_strings = new StringDictionary();
			
			ResourceSet resources = _rm.GetResourceSet(CultureInfo.InvariantCulture, false, false);
			System.Collections.IDictionaryEnumerator enumerator = resources.GetEnumerator();
			while (enumerator.MoveNext())
			{
				// Every resource value must be a string array with an element at the current
				// index. For index 2, key "5" gets the third element of its array.
				_strings[enumerator.Key.ToString()] = ((string[])enumerator.Value)[_currentLanguage];
			}			
		}
		
		public static Lang Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new Lang();
				}
				
				return _instance;
			}
		}
		
		public string[] LanguageCodes
		{
			get
			{
				string[] codes=(string[])_rm.GetObject("Languages");
                for (int i = 0; i < codes.Length; i++)
                {
                    codes[i] = codes[i].Trim().ToLower();
                }

				return codes;
			}
		}
		
		public string[] LanguageNames
		{
			get
			{
				// The key "Languages" is looked up in the current language, and its translated
				// value names the resource array to return.
				return (string[])_rm.GetObject(this["Languages"]);
			}
		}
		
		public int CurrentLanguage
		{
			get
			{
				return _currentLanguage;
			}
			set
			{
				_currentLanguage = value;
				// The value must be a valid index into every resource array, or init throws while
				// copying.
				init();
			}
		}
		
		public string this[int index]
		{
			get
			{
				return _strings[index.ToString()];
			}
            
		}
		
		public string this[string index]
		{
			get
			{
				return _strings[index];
			}
		}
		
		public string Format(string template)
		{
			return Regex.Replace(template, "\\{(\\d+)\\}", replace);
		}
		
		private string replace(Match m)
		{
			return this[int.Parse(m.Groups[1].Value)];
		}
	}
}
