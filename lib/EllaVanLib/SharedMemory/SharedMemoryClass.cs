using System;
using System.IO;
using System.Xml.Serialization;

namespace EllaVanLib.SharedMemory
{
	/// <summary>
	/// A named value that another process leaves for this one (a one-shot request). On this system
	/// the named memory is a file under the temporary folder (security-shm/&lt;name&gt;), XML of the value.
	/// </summary>
	public class SharedMemoryClass
	{
		private readonly string file;

		public SharedMemoryClass(string name)
		{
			foreach (char c in Path.GetInvalidFileNameChars())
				name = name.Replace(c, '_');
			file = Path.Combine(Path.Combine(Path.GetTempPath(), "security-shm"), name);
		}

		/// <summary>The value stored under the name; default(T) when none is.</summary>
		public T ReadFromSM<T>()
		{
			if (!File.Exists(file))
				return default(T);
			using (FileStream stream = File.OpenRead(file))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
			}
		}

		public void RemoveObject()
		{
			if (File.Exists(file))
				File.Delete(file);
		}
	

		/// <summary>Stores value under the name, replacing what was there.</summary>
		public void WriteToSM<T>(T value)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			using (FileStream stream = File.Create(file))
			{
				new XmlSerializer(typeof(T)).Serialize(stream, value);
			}
		}
	}
}
