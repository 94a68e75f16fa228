/*
 * Deep-copies objects by serializing them into a memory stream and reading them back, either as
 * XML or with the binary formatter. A null input returns the type's default without serializing.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace UtilsStandard
{
	public static class CloneManager
    {
		public static ObjectType CopyObject<ObjectType>(ObjectType oObject)
		{
			if (oObject == null)
			{
				return default(ObjectType);
			}
			// The serializer is built from the runtime type, so a derived object passed through a
			// base-typed variable keeps its own members.
			XmlSerializer ser = new XmlSerializer(oObject.GetType());

			using (MemoryStream mem = new MemoryStream())
			{
				ser.Serialize(mem, oObject);

				// Rewind to the start so deserialization reads what was just written, not from the
				// end of the stream.
				mem.Position = 0;

				return (ObjectType)ser.Deserialize(mem);
			}
		}

		public static ObjectType CopyObjectBinary<ObjectType>(this ObjectType oObject)
		{
			if (oObject == null)
			{
				return default(ObjectType);
			}
			BinaryFormatter ser = new BinaryFormatter();

			using (MemoryStream mem = new MemoryStream())
			{
				ser.Serialize(mem, oObject);

				mem.Position = 0;

				return (ObjectType)ser.Deserialize(mem);
			}
		}
	}
}
