/*
 * Saves and loads a multi-sensor log as XML, streaming it piece by piece. Write emits a DataLogger
 * root holding the start timestamp and the filter time, then one block per sensor. Each block
 * carries an adapter attribute, the sensor info and a wrapped list of LogPoint elements. Each
 * piece goes through a cached XmlSerializer whose root name comes from the member's XmlElement
 * attribute. Read walks the same stream node by node, matches the element names, and attaches
 * sensor info and log points to the most recently opened sensor block. GetLogFilePath picks an
 * unused file name, and CheckIsFileValid tests a path before loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using nLnSChNS;
using UtilsStandard;
using static UtilsStandard.Units.Time;


namespace CalSolution2
{
	public class LogDataStorage
	{
		/// <summary>
		/// Used both when building new file names and when checking paths; the comparison there is
		/// case-sensitive.
		/// </summary>
		public const string FiZipFileExtension = ".cs2";
		public const string FiLogData = "Log.xml";
		const string ElemLogger = "DataLogger";
		const string ElemLogPoint = "LogPoint";
		public LogDataStorage()
		{
		}


		/// <summary>
		/// Returns the XmlElement attribute's ElementName when one is set, otherwise the member
		/// name; Read and Write both derive their tag names through this, which keeps the two in
		/// step.
		/// </summary>
		static string GetElementName(MemberInfo mi)
		{
			string res = mi.Name;
			if (mi.GetCustomAttribute(typeof(XmlElementAttribute)) is XmlElementAttribute xea && !string.IsNullOrEmpty(xea.ElementName))
				res = xea.ElementName;
			return res;
		}
		/// <summary>
		/// Keyed by type and root name, so the same type written under two different tags gets two
		/// entries.
		/// </summary>
		static readonly Dictionary<(Type, string), XmlSerializer> serializers = new Dictionary<(Type, string), XmlSerializer>();
		/// <summary>
		/// A serializer with its own root is not cached by the framework, and each one builds an
		/// assembly that stays loaded; so one is kept per type and root name.
		/// </summary>
		static XmlSerializer GetSerializer(Type type, string root)
		{
			// The dictionary is static and shared, so lookup and insert happen under one lock.
			lock (serializers)
			{
				if (!serializers.TryGetValue((type, root), out XmlSerializer xs))
					serializers.Add((type, root), xs = new XmlSerializer(type, new XmlRootAttribute(root)));
				return xs;
			}
		}
		/// <summary>
		/// The reader must sit on the element's start tag, because its current name becomes the
		/// serializer root.
		/// </summary>
		static T DeSerializeElement<T>(XmlReader xmlReader)
		{
			var serializer = GetSerializer(typeof(T), xmlReader.Name);
			var o = (T)serializer.Deserialize(xmlReader);
			return o;
		}
		static void SerializeElement(XmlWriter xmlWriter, Object o, MemberInfo mi, XmlSerializerNamespaces namespaces)
		{
			var elName = GetElementName(mi);
			var serializer = GetSerializer(o.GetType(), elName);
			serializer.Serialize(xmlWriter, o, namespaces);
		}
		/// <summary>
		/// Writes a wrapper element named after the array member; items are serialized with a
		/// serializer chosen from the first item's type. An empty array produces only an empty
		/// wrapper.
		/// </summary>
		static void SerializeElements(XmlWriter xmlWriter, Object[] o, MemberInfo miArray, string arrayElementName, XmlSerializerNamespaces namespaces)
		{
			var elName = GetElementName(miArray);
			xmlWriter.WriteStartElement(elName);
			if (o.Length > 0)
			{
				var serializer = GetSerializer(o[0].GetType(), arrayElementName);
				for (int i = 0; i < o.Length; i++)
					serializer.Serialize(xmlWriter, o[i], namespaces);
			}
			xmlWriter.WriteEndElement();
		}


		/// <summary>
		/// Tag names are computed with the same helper Write uses, so a file written here is
		/// matched by these comparisons.
		/// </summary>
		public static void Read(Stream str, out TLogAllSensors data)
		{
            string elName = GetElementName(typeof(TLogAllSensors).GetProperty(nameof(TLogAllSensors.StartTimeTimeStamp)));
			string elFilterTime = GetElementName(typeof(TLogAllSensors).GetProperty(nameof(TLogAllSensors.FilterTime)));
			string elDataLogSens = GetElementName(typeof(TLogAllSensors).GetProperty(nameof(TLogAllSensors.DataLogSens)));
			string elnLnSensorInfo = GetElementName(typeof(TDataLogSens).GetProperty(nameof(TDataLogSens.SensInfo)));
			string elAdapter = GetElementName(typeof(TDataLogSens).GetProperty(nameof(TDataLogSens.Adapter)));
			string elLogPoint = ElemLogPoint;


			XmlSerializer xs2 = null;

			data = new TLogAllSensors();
			XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();

			using (XmlReader xmlReader = XmlReader.Create(str, xmlReaderSettings))
			{
				while (xmlReader.Read())
				{
					string name = xmlReader.Name;
					if (name == ElemLogPoint)
					{
						// One serializer is taken lazily and reused for every log point in the
						// file.
						if (xs2 == null)
							xs2 = GetSerializer(typeof(TLogPoint), elLogPoint);
						var o = xs2.Deserialize(xmlReader) as TLogPoint;
						// The point goes to the last sensor block added, so a LogPoint element
						// must follow its block's start tag in the stream.
						data.DataLogSens[data.DataLogSens.Count - 1].LogPoints.Add(o);
					}
					else if (name == elName)
						data.StartTimeTimeStamp = DeSerializeElement<DateTime>(xmlReader);
					else if (name == elFilterTime)
						data.FilterTime = DeSerializeElement<int>(xmlReader);
					else if (name == elDataLogSens && xmlReader.IsStartElement())
					{
						data.DataLogSens.Add(new TDataLogSens());
						// GetAttribute gives null when the attribute is absent, leaving Adapter
						// null.
						data.DataLogSens[data.DataLogSens.Count - 1].Adapter = xmlReader.GetAttribute(elAdapter);
					}
					else if (name == elnLnSensorInfo)
						data.DataLogSens[data.DataLogSens.Count - 1].SensInfo = DeSerializeElement<TSensInfo>(xmlReader);
				}
			}
		}
		/// <summary>
		/// A null data object writes nothing to the stream.
		/// </summary>
		public static void Write(Stream str, TLogAllSensors data)
		{
			if (data != null)
			{
				XmlWriterSettings xmlWriterSettings = new XmlWriterSettings()
				{
					Indent = true,
					OmitXmlDeclaration = false,
				};
				using (XmlWriter xmlWriter = XmlWriter.Create(str, xmlWriterSettings))
				{
					XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
					// Mapping the empty prefix to the empty namespace stops each serialized child
					// from repeating xsi and xsd declarations.
					namespaces.Add("", "");

					xmlWriter.WriteStartElement(ElemLogger);
					// The xsi prefix is declared once on the root, where child elements can use
					// it.
					xmlWriter.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
					SerializeElement(xmlWriter, data.StartTimeTimeStamp, typeof(TLogAllSensors).GetProperty(nameof(TLogAllSensors.StartTimeTimeStamp)), namespaces);
					SerializeElement(xmlWriter, data.FilterTime, typeof(TLogAllSensors).GetProperty(nameof(TLogAllSensors.FilterTime)), namespaces);

					for (int i = 0; i < data.DataLogSens.Count; i++)
					{
						// Sensors without sensor info are left out entirely, including their log
						// points.
						if (data.DataLogSens[i].SensInfo != null)
						{
							xmlWriter.WriteStartElement(GetElementName(typeof(TLogAllSensors).GetProperty(nameof(TLogAllSensors.DataLogSens))));
							xmlWriter.WriteAttributeString(GetElementName(typeof(TDataLogSens).GetProperty(nameof(TDataLogSens.Adapter))), data.DataLogSens[i].Adapter);
							SerializeElement(xmlWriter, data.DataLogSens[i].SensInfo, typeof(TDataLogSens).GetProperty(nameof(TDataLogSens.SensInfo)),namespaces);
							// Points are written under the ElemLogPoint tag, the name Read looks
							// for.
							SerializeElements(xmlWriter, data.DataLogSens[i].LogPoints.ToArray(), typeof(TDataLogSens).GetProperty(nameof(TDataLogSens.LogPoints)), ElemLogPoint, namespaces);
							xmlWriter.WriteEndElement();
						}
					}
					xmlWriter.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// The name is built from the log's start timestamp, a counter suffix from the second
		/// attempt onward, the current time, and "A" for auto-saves. The loop raises the counter
		/// until no file with that path exists. Colons are replaced because file names cannot
		/// contain them.
		/// </summary>
		public static string GetLogFilePath(string folder, TLogAllSensors dataLogSens, bool autoSave)
		{
			string now = DateTimeToDateTimeString(DateTime.Now, dateFormat.FileName).Replace(':', '-');
			string logFilePath;
			int idx = 0;
			do
			{
				string dt = DateTimeToDateTimeString(dataLogSens.StartTimeTimeStamp, dateFormat.FileName).Replace(':', '-');
				string fExt= FiZipFileExtension;
				logFilePath = Path.Combine(folder, dt + (idx > 0 ? "-" + Conv.IntToString(idx, 4) : "" ) + $" Log ({now}{(autoSave?"A":"")}){fExt}");
				idx++;
			} while (File.Exists(logFilePath));
			return logFilePath;
		}
		/// <summary>
		/// Only existence and extension are checked, not the content; any exception from the path
		/// calls yields false.
		/// </summary>
		public static bool CheckIsFileValid(string filePath)
		{
			bool res = false;
			try
			{
				if (File.Exists(filePath) && Path.GetExtension(filePath) == FiZipFileExtension)
				{
					res = true;
				}
			}
			catch { res = false; }
			return res;
		}
	}
}
