// The stand-in server's program, and the example of Lang and Localizer: greets its first argument in the current
// language, hands the rest back to the launcher in its AppDomain's data "args", and returns how many are left.
namespace Galralia
{
	using System;
	using System.Windows.Forms;

	public class Hello
	{
		public static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				return 0;
			}

			Form form = new Form();
			Label label = new Label();
			form.Text = "{1}";
			label.Text = "{0}, " + args[0] + "!";
			form.Controls.Add(label);
			new Localizer(form).ApplyCurrentLanguage();
			Console.WriteLine(label.Text);

			string[] rest = new string[args.Length - 1];
			Array.Copy(args, 1, rest, 0, rest.Length);
			AppDomain.CurrentDomain.SetData("args", rest);
			return rest.Length;
		}
	}
}
