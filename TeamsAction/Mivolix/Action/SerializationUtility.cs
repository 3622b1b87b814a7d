/*
 * Helpers for hand-written XML serialization: writing a boolean element, walking an element's
 * children by dispatching on their names, and reading Base64 content into a fixed-size stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Mivolix.Action
{
	internal delegate void XmlElementFoundEventHandler();

	internal static class SerializationUtility
	{
		/// <summary>
		/// Scratch buffer that only receives Base64 bytes being discarded; its contents are never
		/// read.
		/// </summary>
		static byte[] data = new byte[8];

		public static void WriteBooleanElement(XmlWriter writer, string name, bool value)
		{
			writer.WriteStartElement(name);
			writer.WriteValue(value);
			writer.WriteEndElement();
		}

		public static void SkipElement(XmlReader reader)
		{
			reader.Skip();
		}

		public static void ParseTree(XmlReader reader, Dictionary<string, XmlElementFoundEventHandler> readerDictionary, string elementName)
		{
			int startDepth = reader.Depth;
			reader.Read();

			do
			{
				// Each handler must move the reader past its element, and unknown names are
				// skipped whole. The loop stops at elementName's end tag at the start depth and
				// consumes that tag.
				if (readerDictionary.ContainsKey(reader.Name))
				{
					readerDictionary[reader.Name]();
				}
				else
				{
					SerializationUtility.SkipElement(reader);
				}

				if (startDepth == reader.Depth)
				{
					if (reader.NodeType == XmlNodeType.EndElement &&
						reader.Name.Equals(elementName))
					{
						reader.ReadEndElement();
						break;
					}
				}
			}
			while (!reader.EOF);
		}

		public static MemoryStream ReadElementContentsAsBaseEncodedBinary(XmlReader reader, int byteCount)
		{
			byte[] base64EncData = new byte[byteCount];
			// The count returned here is ignored, so the stream is always byteCount long,
			// zero-filled if the element holds fewer bytes. The loop below drains the rest so the
			// reader ends past the element.
			reader.ReadElementContentAsBase64(base64EncData, 0, byteCount);
			MemoryStream memoryStream = new MemoryStream(base64EncData);
			while (reader.ReadElementContentAsBase64(SerializationUtility.data, 0, SerializationUtility.data.Length) != 0);
			return memoryStream;
		}
	}
}
