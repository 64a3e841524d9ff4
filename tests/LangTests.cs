/*
 * Checks that Lang gives each language's strings and names, picks its language from the UI
 * culture, and that Localizer fills a form's text patterns again after a switch. Every test shares
 * Lang.Instance, so each one sets the language through use before reading strings.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Galralia;
using Xunit;

// Lang.Instance is one per AppDomain, and Windows Forms wants one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LangTests
{
	static void use(string code)
	{
		// Array.IndexOf gives the code's position, so "en" selects 0 and "no" selects 1; a code
		// not in the list would give -1.
		Lang.Instance.CurrentLanguage = Array.IndexOf(Lang.Instance.LanguageCodes, code);
	}

	[Fact]
	public void GivesTheStringsOfTheCurrentLanguage()
	{
		Lang lang = Lang.Instance;
		use("en");
		Assert.Equal(new[] { "en", "no" }, lang.LanguageCodes);
		Assert.Equal(new[] { "English", "Norwegian" }, lang.LanguageNames);
		Assert.Equal("Hello", lang[0]);
		Assert.Equal("Greeting", lang["1"]);
		// Each {n} becomes string n of the current language, so "{1}: {0}!" becomes "Greeting:
		// Hello!".
		Assert.Equal("Greeting: Hello!", lang.Format("{1}: {0}!"));

		use("no");
		Assert.Equal(1, lang.CurrentLanguage);
		Assert.Equal(new[] { "Engelsk", "Norsk" }, lang.LanguageNames);
		Assert.Equal("Hei", lang[0]);
		Assert.Equal("Hilsen: Hei!", lang.Format("{1}: {0}!"));
	}

	[Fact]
	public void PicksTheLanguageOfTheUICulture()
	{
		CultureInfo before = Thread.CurrentThread.CurrentUICulture;
		try
		{
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("nn-NO");
			// Activator.CreateInstance with nonPublic true builds a fresh Lang apart from the
			// shared instance, so its constructor reads the culture set just above. nn-NO gives 1,
			// while de-DE, which has no language of its own, gives 0.
			Assert.Equal(1, ((Lang)Activator.CreateInstance(typeof(Lang), true)).CurrentLanguage);
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
			Assert.Equal(0, ((Lang)Activator.CreateInstance(typeof(Lang), true)).CurrentLanguage);
		}
		finally
		{
			// This restores the thread's culture so that later tests see the culture they started
			// with.
			Thread.CurrentThread.CurrentUICulture = before;
		}
	}

	[Fact]
	public void LocalizerFillsTheFormAndItsControlsAgainAfterASwitch()
	{
		Form form = new Form();
		form.Text = "{1}";
		Panel panel = new Panel();
		Label label = new Label();
		label.Text = "{0}, Ann!";
		// The label sits inside a panel, so the test also checks that controls nested below the
		// form's own children are localized.
		panel.Controls.Add(label);
		form.Controls.Add(panel);

		use("en");
		Localizer localizer = new Localizer(form);
		localizer.ApplyCurrentLanguage();
		Assert.Equal("Greeting", form.Text);
		Assert.Equal("Hello, Ann!", label.Text);

		use("no");
		// By now label.Text reads "Hello, Ann!" and no longer holds "{0}", yet the test expects
		// "Hei, Ann!".
		localizer.ApplyCurrentLanguage();
		Assert.Equal("Hilsen", form.Text);
		Assert.Equal("Hei, Ann!", label.Text);
	}
}
