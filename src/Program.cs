/*
 * Builds one JavaScript bundle from the files listed in package.xml. It reads the manifest, orders
 * the files so each follows its dependencies, joins them with a comment naming each file, minifies
 * the result with the YUI compressor and offers both versions through save dialogs. The shared
 * directory field starts at the relative source path and changes whenever a dialog picks a folder,
 * so later lookups and dialogs start there. A file that cannot be found prompts an open dialog,
 * and cancelling it ends the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;
using Yahoo.Yui.Compressor;
using KVP = System.Collections.Generic.KeyValuePair<string,string>;
using FileDependencies = System.Collections.Generic.KeyValuePair<string,string[]>;

namespace Generate
{
	class Program
	{
		private const string SourcePath = "../../Source";
		private const string Manifest = "package.xml";

		private static string _directory = SourcePath;

		/// <summary>
		/// Windows Forms file dialogs need a single-threaded apartment.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			string[] manifest = LoadManifest();
			string package = LoadPackage(manifest);
			string compressed = CompressPackage(package);
			// The readable bundle is offered first, and cancelling either dialog skips only that
			// file.
			SaveFile("interaction-lib.js", package);
			SaveFile("interaction-lib.min.js", compressed);
		}

		private static string CompressPackage(string package)
		{
			Compressor compressor = new JavaScriptCompressor();
			return compressor.Compress(package);
		}

		private static string LoadPackage(string[] manifest)
		{
			KVP[] files = manifest.Select(f => new KVP(f, LoadFile(f))).ToArray();

			string package = string.Join("\r\n", files.Select(c => string.Format("/*{0}*/\r\n{1}\r\n",c.Key,c.Value)));
			return package.Trim();
		}

		private static string LoadFile(string name)
		{
			string path = Path.Combine(_directory, name);
			if(!File.Exists(path))
				path = LocateFile(name);
			return File.ReadAllText(path);
		}

		private static string[] LoadManifest()
		{
			string path = Path.Combine(_directory, Manifest);

			if(!File.Exists(path))
				path = LocateFile(Manifest);

			XElement source = XElement.Parse(File.ReadAllText(path));

			// Each file element's name becomes a key, and the names of its dependency children
			// become the value array.
			List<FileDependencies> files = source.XPathSelectElements("file").Select(f => new FileDependencies(f.Attribute("name").Value, f.XPathSelectElements("dependency").Select(d => d.Attribute("name").Value).ToArray())).ToList();
			List<string> manifest = new List<string>();
			
			while(files.Any())
			{
				// Each pass takes every remaining file whose dependencies are all already listed,
				// so a file always comes after what it needs. With A (no deps), B needing A and C
				// needing B, the passes yield A, then B, then C. A pass that takes nothing means a
				// dependency is not listed or is circular.
				List<FileDependencies> group = files.Where(f => !f.Value.Any() || f.Value.All(manifest.Contains)).ToList();
				if(!group.Any())
					throw new InvalidDataException(string.Format("Cannot order {0}: a dependency is not listed in {1} or is circular.", string.Join(", ", files.Select(f => f.Key)), Manifest));
				manifest.AddRange(group.Select(f => f.Key));
				// Removal runs over the separate group list, so files is not changed while it is
				// being queried.
				group.ForEach(l => files.Remove(l));
			}

			return manifest.ToArray();
		}

		private static string LocateFile(string name)
		{
			OpenFileDialog openFileDialog1 = new OpenFileDialog();
			openFileDialog1.Title = string.Format("Please locate {0}", name);
			openFileDialog1.Filter = string.Format("{0}|{0}", name);
			openFileDialog1.InitialDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			try
			{
				if(openFileDialog1.ShowDialog() != DialogResult.OK) 
					Environment.Exit(0);
				
				// Later files are then looked up next to the one just chosen.
				_directory = Path.GetDirectoryName(openFileDialog1.FileName);
				return openFileDialog1.FileName;
			}
			finally
			{
				openFileDialog1.Dispose();
			}
		}

		private static void SaveFile(string name, string content)
		{
			SaveFileDialog saveFileDialog1 = new SaveFileDialog();
			saveFileDialog1.Title = string.Format("Saving {0}", name);
			// The filter shows the file name as its label and matches any file with the same
			// extension.
			saveFileDialog1.Filter = string.Format("{0}|*{1}", name, Path.GetExtension(name));
			saveFileDialog1.AddExtension = true;
			saveFileDialog1.FileName = name;
			saveFileDialog1.InitialDirectory = _directory;
			try
			{
				if(saveFileDialog1.ShowDialog() != DialogResult.OK) 
					return;
				File.WriteAllText(saveFileDialog1.FileName, content);
				// This runs only after a successful write, so the next dialog opens where this
				// file went.
				_directory = Path.GetDirectoryName(saveFileDialog1.FileName);
			}
			finally
			{
				saveFileDialog1.Dispose();
			}
		}
	}
}
