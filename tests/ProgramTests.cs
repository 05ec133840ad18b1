using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

public class ProgramTests
{
	private static readonly Type Program = Type.GetType("Generate.Program, Generate");
	private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;

	private static object Call(string method, params object[] args)
	{
		return Program.GetMethod(method, Private).Invoke(null, args);
	}

	/// <summary>
	/// A manifest listing its files out of dependency order: a chain a, b, c, and d needing a and c.
	/// </summary>
	private static string Source(string folder)
	{
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "package.xml"), "<package><file name=\"d.js\"><dependency name=\"a.js\"/><dependency name=\"c.js\"/></file>" +
			"<file name=\"c.js\"><dependency name=\"b.js\"/></file><file name=\"b.js\"><dependency name=\"a.js\"/></file><file name=\"a.js\"/></package>");
		foreach(string name in new[] { "a", "b", "c", "d" })
			File.WriteAllText(Path.Combine(folder, name + ".js"), "var " + name + "  =  1; // " + name);
		return folder;
	}

	/// <summary>
	/// A new folder: lowercase, as xdotool types only small letters.
	/// </summary>
	private static string Root()
	{
		return Path.Combine(Path.GetTempPath(), "generate" + Guid.NewGuid().ToString("N"));
	}

	/// <summary>
	/// Runs the built exe in a working folder and answers each dialog, found by its title, with
	/// the text typed into it, if any, then a key.
	/// </summary>
	private static int Run(string folder, params string[][] dialogs)
	{
		Directory.CreateDirectory(folder);
		Process program = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Generate.exe")) { WorkingDirectory = folder, UseShellExecute = false });
		foreach(string[] dialog in dialogs)
		{
			// A search ends with BadWindow, printing nothing, when a window closes under it: search again.
			string window = "";
			for(int i = 0; window == "" && i < 3; i++)
				window = Xdotool("search --sync --onlyvisible --name \"^" + dialog[0] + "$\"").Split('\n')[0];
			if(dialog.Length > 2)
				Xdotool("type --window " + window + " " + dialog[2]);
			Xdotool("key --window " + window + " " + dialog[1]);
		}
		Assert.True(program.WaitForExit(60000));
		return program.ExitCode;
	}

	private static string Xdotool(string args)
	{
		Process xdotool = Process.Start(new ProcessStartInfo("timeout", "30 xdotool " + args) { UseShellExecute = false, RedirectStandardOutput = true });
		return xdotool.StandardOutput.ReadToEnd().Trim();
	}

	[Fact]
	public void JoinsTheFilesUnderTheirNamesInDependencyOrder()
	{
		Program.GetField("_directory", Private).SetValue(null, Source(Root()));
		string[] manifest = (string[])Call("LoadManifest");
		Assert.Equal("/*a.js*/\r\nvar a  =  1; // a\r\n\r\n/*b.js*/\r\nvar b  =  1; // b\r\n\r\n/*c.js*/\r\nvar c  =  1; // c\r\n\r\n/*d.js*/\r\nvar d  =  1; // d", Call("LoadPackage", new object[] { manifest }));
	}

	[Fact]
	public void SavesTheMinifiedCopyWhereTheFullCopyWasSaved()
	{
		string root = Root();
		Source(Path.Combine(root, "Source"));
		string saved = Path.Combine(root, "saved");
		Directory.CreateDirectory(saved);
		Assert.Equal(0, Run(Path.Combine(root, "a", "b"), new[] { "Saving interaction-lib.js", "Return", Path.Combine(saved, "interaction-lib.js") }, new[] { "Saving interaction-lib.min.js", "Return" }));
		Assert.True(File.Exists(Path.Combine(saved, "interaction-lib.js")));
		// Comments and spacing gone, the code kept.
		Assert.Equal("var a=1,b=1,c=1,d=1", File.ReadAllText(Path.Combine(saved, "interaction-lib.min.js")));
	}

	[Fact]
	public void ReadsAndSavesInTheFolderOfTheLocatedManifest()
	{
		string root = Root();
		string located = Source(Path.Combine(root, "located"));
		Assert.Equal(0, Run(Path.Combine(root, "a", "b"), new[] { "Please locate package.xml", "Return", Path.Combine(located, "package.xml") }, new[] { "Saving interaction-lib.js", "Return" }, new[] { "Saving interaction-lib.min.js", "Return" }));
		Assert.True(File.Exists(Path.Combine(located, "interaction-lib.js")));
		Assert.True(File.Exists(Path.Combine(located, "interaction-lib.min.js")));
	}

	[Fact]
	public void CancellingTheOpenDialogEndsTheProgram()
	{
		string root = Root();
		Assert.Equal(0, Run(Path.Combine(root, "a", "b"), new[] { "Please locate package.xml", "Escape" }));
		Assert.Empty(Directory.GetFiles(root, "*", SearchOption.AllDirectories));
	}
}
