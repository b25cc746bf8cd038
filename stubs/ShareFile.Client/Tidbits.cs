// Stands in for the helper library ShareFile.Tidbits / Tidbits (not served by any registry here): ConfigFile, a
// "key=value" settings file under the user's application data, written back on every change; Unqualified.Me,
// the calling method's name.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

namespace ShareFile.Tidbits
{
	public enum ConfigFileLocation
	{
		/// <summary>The roaming application data folder.</summary>
		Roaming,
	}

	/// <summary>
	/// One setting a line, "key=value"; a missing file is an empty configuration (Loaded is false).
	/// </summary>
	public class ConfigFile
	{
		private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.Ordinal);
		private readonly string realPath;

		public ConfigFile(string fileName, ConfigFileLocation location)
		{
			realPath = GetRealPath(fileName, location);
			if (File.Exists(realPath))
			{
				foreach (var line in File.ReadAllLines(realPath))
				{
					int equals = line.IndexOf('=');
					if (equals > 0)
					{
						values[line.Substring(0, equals)] = line.Substring(equals + 1);
					}
				}
				Loaded = true;
			}
		}

		public bool Loaded { get; }

		/// <summary>
		/// The full path of fileName (relative, '\' or '/' separated) in the given location.
		/// </summary>
		public string GetRealPath(string fileName, ConfigFileLocation location)
		{
			var root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			return Path.Combine(root, fileName.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar));
		}

		public bool Contains(string key)
		{
			return values.ContainsKey(key);
		}

		/// <summary>
		/// Null for a missing key; setting a value writes the file.
		/// </summary>
		public string this[string key]
		{
			get { return values.TryGetValue(key, out var value) ? value : null; }
			set
			{
				values[key] = value;
				Save();
			}
		}

		/// <summary>
		/// 0 for a missing key or a value that is not a whole number.
		/// </summary>
		public int GetInt32(string key)
		{
			return int.TryParse(this[key], NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;
		}

		public void SetInt32(string key, int value)
		{
			this[key] = value.ToString(CultureInfo.InvariantCulture);
		}

		private void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(realPath));
			var lines = new List<string>();
			foreach (var pair in values)
			{
				lines.Add(pair.Key + "=" + (pair.Value ?? string.Empty).Replace("\r", " ").Replace("\n", " "));
			}
			File.WriteAllLines(realPath, lines);
		}
	}
}

namespace Tidbits
{
	public static class Unqualified
	{
		/// <summary>
		/// The name of the method that reads this property, without its type; inside an async method or an
		/// iterator (compiled as MoveNext of a generated type "&lt;Name&gt;d__N") it is the source method's name.
		/// </summary>
		public static string Me
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				var method = new StackFrame(1).GetMethod();
				if (method == null)
				{
					return null;
				}
				var name = method.Name;
				var typeName = method.DeclaringType?.Name ?? string.Empty;
				if (typeName.StartsWith("<") && typeName.IndexOf('>') > 1)
				{
					name = typeName.Substring(1, typeName.IndexOf('>') - 1);
				}
				return name;
			}
		}
	}
}
