// Starts the app on the Android stand-in (argument: a URL to open as a VIEW intent) and runs typed commands:
// screen, tap ID [N] (the Nth view with the id) or tap LIST N ID (a view in row N of a list), longtap ID, pull ID, scroll ID,
// type ID TEXT (a date picker: yyyy-MM-dd), item ID N, longitem ID N, menu ID, back, dialog TEXT, link URL, offline, online,
// pick FILE (the file the next file picker hands back), quit.
using System;
using Android.Content;
using Android.Host;
using Android.Runtime;
using JalvaLix.Droid;

static class Program
{
	static int logged;

	static void Main(string[] args)
	{
		using (var host = new AndroidHost())
		{
			Run(() => host.Start(typeof(JalvaLixDroidApplication), args.Length > 0 ? new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(args[0])) : null));
			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
			{
				var words = line.Trim().Split(new[] { ' ' }, 3);
				var rest = line.Trim().Substring(words[0].Length).Trim();
				Console.WriteLine("> " + line);
				Run(() =>
				{
					switch (words[0])
					{
						case "screen": host.Idle(); break;
						case "tap": if (words.Length > 2 && int.TryParse(words[2], out var nth)) host.Tap(words[1], nth); else host.Tap(rest); break;
						case "longtap": host.LongTap(rest); break;
						case "pull": host.Pull(rest); break;
						case "scroll": host.Scroll(rest); break;
						case "type": host.Type(words[1], words.Length > 2 ? words[2] : ""); break;
						case "item": host.Item(words[1], int.Parse(words[2])); break;
						case "longitem": host.LongItem(words[1], int.Parse(words[2])); break;
						case "menu": host.Menu(rest); break;
						case "back": host.Back(); break;
						case "dialog": host.DialogButton(rest); break;
						case "link": host.Link(rest); break;
						case "offline": host.SetOnline(false); break;
						case "online": host.SetOnline(true); break;
						case "pick": host.PickFile(rest); break;
						default: throw new InvalidOperationException("unknown command: " + line);
					}
				});
				Run(() => Console.Write(host.Screen()));
			}
		}
	}

	// Runs a command, then prints the error if it failed and what the app logged meanwhile.
	static void Run(Action command)
	{
		try
		{
			command();
		}
		catch (Exception e)
		{
			// Wrong commands tell their message; a crash or failure of the app tells where it happened.
			var usage = e.InnerException == null && (e is InvalidOperationException || e is ArgumentException || e is FormatException);
			Console.WriteLine("error: " + (usage ? e.Message : e.InnerException != null ? e.Message + "\n" + e.InnerException : e.ToString()));
		}
		var entries = HostLog.Entries;
		for (; logged < entries.Length; logged++)
			Console.WriteLine("log " + entries[logged]);
	}
}
