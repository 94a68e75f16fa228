using System;
using System.IO;
using System.Xml.Serialization;

namespace UtilsStandard
{
	/// <summary>
	/// Stores one object as an XML file and reads it back.
	/// </summary>
	public static class DataStorageSimple
	{
		public static void StoreObjToXML(string path, object obj)
		{
			using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				new XmlSerializer(obj.GetType()).Serialize(stream, obj);
			}
		}

		public static object ReadObjFromXML(string path, Type type)
		{
			using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				return ReadObjFromXML(stream, type);
			}
		}

		/// <summary>
		/// Throws InvalidOperationException when the stream holds no such XML.
		/// </summary>
		public static object ReadObjFromXML(Stream stream, Type type)
		{
			return new XmlSerializer(type).Deserialize(stream);
		}
	}
}
