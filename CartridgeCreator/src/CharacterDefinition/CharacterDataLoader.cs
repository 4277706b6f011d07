/*
 * Reads an XML character definition file and builds two byte lists, one per machine. Each list is
 * a run of entries (a character code followed by eight row bitmaps) and ends with 0xFF. LoadFile
 * opens the document and hands it to ParseCharacterDefinitionFile, which checks the header
 * elements and then walks every entry element; smaller Parse, Get and Convert helpers check each
 * entry's attributes, lines and bit strings. The entry goes in as written for the machine named in
 * the file, and RemapCharacterCode gives the code for the other machine, flipping the bitmap when
 * the two codes differ in inverse state. Every step returns a Status, and a failure leaves its
 * message in ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace CharacterDefinition
{
	internal class CharacterDataLoader
	{
		/// <summary>
		/// The trimmed text of the single version element must equal this exactly.
		/// </summary>
		private const string DEFINITION_VERSION = "1";

		/// <summary>
		/// Set to "Entry N" for each entry and extended by AppendErrorMessage, so a failure reads
		/// like "Entry 3 - Bit pattern value invalid."
		/// </summary>
		private string ErrorDetails { get; set; }
		/// <summary>
		/// Upper-cased content of the computer element, or ZX81 when it is absent; it decides which
		/// output list receives the codes as written.
		/// </summary>
		public string Computer { get; private set; }
		/// <summary>
		/// Both lists are cleared at the start of each parse, so a failed parse can leave them
		/// partly filled.
		/// </summary>
		private List<byte> characterDataZX80_;
		private List<byte> characterDataZX81_;
		private XmlDocument xmlDocument_;
        /// <summary>
        /// Keyed by expanded codes (0 to 63 normal, 128 to 191 inverse), mapping from the named
        /// machine to the other; codes not listed map to themselves.
        /// </summary>
        private Dictionary<byte, byte> characterCodeMappingZX80;
        private Dictionary<byte, byte> characterCodeMappingZX81;

		public CharacterDataLoader()
		{
			characterDataZX80_ = new List<byte>();
			characterDataZX81_ = new List<byte>();
			xmlDocument_ = null;
            characterCodeMappingZX80 = new Dictionary<byte, byte>();
            characterCodeMappingZX80.Add(0x01, 0x0B);
            characterCodeMappingZX80.Add(0x02, 0x05);
            // Only the 0x03/0x83 and 0x07/0x87 pairs cross between normal and inverse, and those
            // are the cases where parsing flips the bitmap for the other machine.
            characterCodeMappingZX80.Add(0x03, 0x83);
            characterCodeMappingZX80.Add(0x04, 0x01);
            characterCodeMappingZX80.Add(0x05, 0x02);
            characterCodeMappingZX80.Add(0x06, 0x04);
            characterCodeMappingZX80.Add(0x07, 0x87);
            characterCodeMappingZX80.Add(0x08, 0x06);
            characterCodeMappingZX80.Add(0x09, 0x08);
            characterCodeMappingZX80.Add(0x0A, 0x09);
            characterCodeMappingZX80.Add(0x0B, 0x0A);
            characterCodeMappingZX80.Add(0x12, 0x16);
            characterCodeMappingZX80.Add(0x13, 0x15);
            characterCodeMappingZX80.Add(0x14, 0x17);
            characterCodeMappingZX80.Add(0x15, 0x18);
            characterCodeMappingZX80.Add(0x16, 0x14);
            characterCodeMappingZX80.Add(0x17, 0x12);
            characterCodeMappingZX80.Add(0x18, 0x13);
            characterCodeMappingZX80.Add(0x81, 0x8B);
            characterCodeMappingZX80.Add(0x82, 0x85);
            characterCodeMappingZX80.Add(0x83, 0x03);
            characterCodeMappingZX80.Add(0x84, 0x81);
            characterCodeMappingZX80.Add(0x85, 0x82);
            characterCodeMappingZX80.Add(0x86, 0x84);
            characterCodeMappingZX80.Add(0x87, 0x07);
            characterCodeMappingZX80.Add(0x88, 0x86);
            characterCodeMappingZX80.Add(0x89, 0x88);
            characterCodeMappingZX80.Add(0x8A, 0x89);
            characterCodeMappingZX80.Add(0x8B, 0x8A);
            characterCodeMappingZX80.Add(0x92, 0x96);
            characterCodeMappingZX80.Add(0x93, 0x95);
            characterCodeMappingZX80.Add(0x94, 0x97);
            characterCodeMappingZX80.Add(0x95, 0x98);
            characterCodeMappingZX80.Add(0x96, 0x94);
            characterCodeMappingZX80.Add(0x97, 0x92);
            characterCodeMappingZX80.Add(0x98, 0x93);
            // Each pair here is the exact reverse of a ZX80 pair: for example, 0x0B maps back to
            // 0x01, which the ZX80 table sends to 0x0B.
            characterCodeMappingZX81 = new Dictionary<byte, byte>();
            characterCodeMappingZX81.Add(0x0B, 0x01);
            characterCodeMappingZX81.Add(0x05, 0x02);
            characterCodeMappingZX81.Add(0x83, 0x03);
            characterCodeMappingZX81.Add(0x01, 0x04);
            characterCodeMappingZX81.Add(0x02, 0x05);
            characterCodeMappingZX81.Add(0x04, 0x06);
            characterCodeMappingZX81.Add(0x87, 0x07);
            characterCodeMappingZX81.Add(0x06, 0x08);
            characterCodeMappingZX81.Add(0x08, 0x09);
            characterCodeMappingZX81.Add(0x09, 0x0A);
            characterCodeMappingZX81.Add(0x0A, 0x0B);
            characterCodeMappingZX81.Add(0x16, 0x12);
            characterCodeMappingZX81.Add(0x15, 0x13);
            characterCodeMappingZX81.Add(0x17, 0x14);
            characterCodeMappingZX81.Add(0x18, 0x15);
            characterCodeMappingZX81.Add(0x14, 0x16);
            characterCodeMappingZX81.Add(0x12, 0x17);
            characterCodeMappingZX81.Add(0x13, 0x18);
            characterCodeMappingZX81.Add(0x8B, 0x81);
            characterCodeMappingZX81.Add(0x85, 0x82);
            characterCodeMappingZX81.Add(0x03, 0x83);
            characterCodeMappingZX81.Add(0x81, 0x84);
            characterCodeMappingZX81.Add(0x82, 0x85);
            characterCodeMappingZX81.Add(0x84, 0x86);
            characterCodeMappingZX81.Add(0x07, 0x87);
            characterCodeMappingZX81.Add(0x86, 0x88);
            characterCodeMappingZX81.Add(0x88, 0x89);
            characterCodeMappingZX81.Add(0x89, 0x8A);
            characterCodeMappingZX81.Add(0x8A, 0x8B);
            characterCodeMappingZX81.Add(0x96, 0x92);
            characterCodeMappingZX81.Add(0x95, 0x93);
            characterCodeMappingZX81.Add(0x97, 0x94);
            characterCodeMappingZX81.Add(0x98, 0x95);
            characterCodeMappingZX81.Add(0x94, 0x96);
            characterCodeMappingZX81.Add(0x92, 0x97);
            characterCodeMappingZX81.Add(0x93, 0x98);
        }

		public string ErrorMessage { get { return ErrorDetails; } }
		/// <summary>
		/// The loader's own lists are returned, so a later LoadFile clears what callers hold.
		/// </summary>
		public List<byte> CharacterDataZX80 { get { return characterDataZX80_; } }
		public List<byte> CharacterDataZX81 { get { return characterDataZX81_; } }

		public enum Status
		{
			STATUS_SUCCESS = 0,
			STATUS_FILE_NOT_FOUND,
			STATUS_NOT_LOADED,
			STATUS_INVALID_FILE
		}

		/// <summary>
		/// Searches all descendants, not just children, and returns null when the tag occurs zero
		/// times or more than once, so a duplicated version or description counts as missing.
		/// </summary>
		private XmlNode GetNode(string tag, XmlElement element)
		{
			XmlNodeList list = element.GetElementsByTagName(tag);
			if(list.Count != 1) return null;
			return list[0];
		}

		public Status LoadFile(string filePath)
		{
			// A fresh document on each call; with a null resolver, external resources referenced
			// by the file are not resolved while loading.
			xmlDocument_ = new XmlDocument();
			xmlDocument_.XmlResolver = null;
			try
			{
				xmlDocument_.Load(filePath);
			}
			catch (System.IO.DirectoryNotFoundException )
			{
				// A missing folder and a missing file both report STATUS_FILE_NOT_FOUND; any other
				// failure, malformed XML included, becomes STATUS_NOT_LOADED with the exception
				// text.
				ErrorDetails = "Character definition file not found.";
				return Status.STATUS_FILE_NOT_FOUND;
			}
			catch(System.IO.FileNotFoundException)
			{
				ErrorDetails = "Character definition file not found.";
				return Status.STATUS_FILE_NOT_FOUND;
			}
			catch(Exception ex)
			{
				ErrorDetails = "Character definition file could not be loaded." + Environment.NewLine + Environment.NewLine + ex.Message;
				return Status.STATUS_NOT_LOADED;
			}

			return ParseCharacterDefinitionFile();
		}

		private Status ParseCharacterDefinitionFile()
		{
			XmlElement root = xmlDocument_.DocumentElement;

			// Check that it is a character definition file
			if(root.Name != "definition")
			{
				ErrorDetails = "Not a character definition file.";
				return Status.STATUS_INVALID_FILE;
			}

			XmlNode version = GetNode("version", root);
			if (version == null)
			{
				ErrorDetails = "Character definition file version not specified.";
				return Status.STATUS_INVALID_FILE;
			}
			if (version.InnerText.Trim() != DEFINITION_VERSION)
			{
				ErrorDetails = "Unsupported character definition file version.";
				return Status.STATUS_INVALID_FILE;
			}

			XmlNode description = GetNode("description", root);
			if (description == null)
			{
				ErrorDetails = "Description of character definition file not specified.";
				return Status.STATUS_INVALID_FILE;
			}

			XmlNode computerElement = GetNode("computer", root);
			if(computerElement != null)
			{
				// Upper-cased but not trimmed, so "zx80" is accepted while surrounding whitespace
				// fails the check below.
				Computer = computerElement.InnerText.ToUpper();
			}
			else
			{
				Computer = "ZX81";
			}

			if(Computer != "ZX80" && Computer != "ZX81")
			{
				ErrorDetails = "Invalid computer type specified.";
				return Status.STATUS_INVALID_FILE;
			}


			// Counts from 1 only to label errors; entries are taken from anywhere in the document,
			// in document order.
			int entryCounter = 1;
			characterDataZX80_.Clear();
			characterDataZX81_.Clear();

			// get the entries from the XML
			XmlNodeList entryList = xmlDocument_.GetElementsByTagName("entry");

			// Add the entries
			foreach (XmlNode entry in entryList)
			{
				ErrorDetails = "Entry " + entryCounter.ToString();

				// parse the entry tag attributes
				byte characterCode;
				string entryDescription;
				Status status = ParseEntry(entry, out characterCode, out entryDescription);
				if (status != Status.STATUS_SUCCESS) return status;

				// parse the 8 bit pattern lines
				List<byte> bytes = new List<byte>(new byte[8]);		// list of line bit patterns
				// The list starts as eight zero bytes so ParseCharacterLine can write each row at
				// its index.
				status = ParseCharacterData(entry, ref bytes);
				if (status != Status.STATUS_SUCCESS) return status;

				// Codes 128 to 191 mark inverse characters: the rows are flipped and the code is
				// condensed into 64 to 127, so 130 becomes 66 and bit 0x40 then carries the
				// inverse flag.
				if (characterCode >= 128)
				{
					InvertBitPatterns(ref bytes);
					characterCode -= 64;
				}

				if (Computer == "ZX81")
				{
					// Each entry adds nine bytes to each list: the code, then the eight rows.
					characterDataZX81_.Add(characterCode);
					byte characterCodeZX80 = RemapCharacterCode(characterCode, Computer);
					characterDataZX80_.Add(characterCodeZX80);

					characterDataZX81_.AddRange(bytes);

					// When remapping changes bit 0x40, the rows are flipped back. Example: ZX81
					// code 131 is condensed to 0x43 with its rows inverted; it remaps to 0x03,
					// 0x43 ^ 0x03 has 0x40 set, and the ZX80 copy gets the rows as written.
					bool inverted = ((characterCode ^ characterCodeZX80) & 0x40) == 0x40;
					// AddRange has already copied the rows into the first list, so flipping here
					// only affects the second copy.
					if (inverted) InvertBitPatterns(ref bytes);
					characterDataZX80_.AddRange(bytes);
				}
				else
				{
					characterDataZX80_.Add(characterCode);
					byte characterCodeZX81 = RemapCharacterCode(characterCode, Computer);
					characterDataZX81_.Add(characterCodeZX81);

					characterDataZX80_.AddRange(bytes);

					// Same as the ZX81 branch with the roles swapped, using the ZX80 table.
					bool inverted = ((characterCode ^ characterCodeZX81) & 0x40) == 0x40;
					if (inverted) InvertBitPatterns(ref bytes);
					characterDataZX81_.AddRange(bytes);
				}

				entryCounter++;
			}

			// Add an extra byte to terminate the font
			characterDataZX81_.Add(0xFF);
			characterDataZX80_.Add(0xFF);
			return Status.STATUS_SUCCESS;
		}

		/// <summary>
		/// Any name other than ZX80 selects the ZX81 table.
		/// </summary>
		private Dictionary<byte, byte> GetCharacterCodeMapping(string fromComputer)
		{
		    Dictionary<byte, byte> characterCodeMapping;
			if(fromComputer == "ZX80")
			{
			    characterCodeMapping = characterCodeMappingZX80;
			}
			else
			{
			    characterCodeMapping = characterCodeMappingZX81;
			}

		    return characterCodeMapping;
		}

		/// <summary>
		/// Takes a condensed code, expands it to table form, looks it up and condenses the result.
		/// Example from ZX80: 0x41 expands to 0x81, maps to 0x8B and condenses to 0x4B.
		/// </summary>
		public byte RemapCharacterCode(byte characterCode, string fromComputer)
		{
            characterCode = (byte)ExpandCharacterCode(characterCode);
            Dictionary<byte, byte> characterCodeMapping = GetCharacterCodeMapping(fromComputer);
            byte remappedCode;
            if(!characterCodeMapping.TryGetValue(characterCode, out remappedCode))
		    {
		        remappedCode = characterCode;
		    }

            return (byte)CondenseCharacterCode(remappedCode);
		}

		/// <summary>
		/// Flips every bit of the first eight rows in place.
		/// </summary>
		private void InvertBitPatterns(ref List<byte> bitmapPatternValues)
		{
			for(int line = 0; line < 8; line++)
			{
				bitmapPatternValues[line] = (byte)~bitmapPatternValues[line];
			}
		}

		/// <summary>
		/// Folds 128 to 191 back to 64 to 127, undoing ExpandCharacterCode.
		/// </summary>
		private int CondenseCharacterCode(int characterCode)
		{
			if (characterCode < 128) return characterCode;

			return characterCode - 64;
		}

		/// <summary>
		/// 0 to 63 stay the same; 64 to 127 move up to 128 to 191, matching the table keys.
		/// </summary>
		private int ExpandCharacterCode(int characterCode)
		{
			if (characterCode < 64) return characterCode;

			return characterCode + 64;
		}

		/// <summary>
		/// Each line's pattern goes in at its index attribute, whatever the document order. With
		/// exactly eight lines, any index that is missing means another was repeated.
		/// </summary>
		private Status ParseCharacterData(XmlNode entry, ref List<byte> characterValues)
		{
			// Get the lines
			XmlNodeList lines = entry.ChildNodes;

			// Every child node counts, so a comment or text node inside the entry changes the
			// count.
			if (lines.Count != 8)
			{
				AppendErrorMessage("Incorrect number of line definition values.");
				return Status.STATUS_INVALID_FILE;
			}

			// Marked by each line's index; a repeated index overwrites the earlier row and leaves
			// some slot false.
			bool[] foundLine = new bool[8];
			foreach (XmlNode line in lines)
			{
				Status status = ParseCharacterLine(line, ref foundLine, ref characterValues);
				if (status != Status.STATUS_SUCCESS) return status;
			}

			// Check all lines are found
			for (int ii = 0; ii < 8; ii++ )
			{
				if (!foundLine[ii])
				{
					AppendErrorMessage("Duplicate line definition tags.");
					return Status.STATUS_INVALID_FILE;
				}
			}

			return Status.STATUS_SUCCESS;
		}

		private Status ParseCharacterLine(XmlNode lineItem, ref bool[] lineFound, ref List<byte> characterValues)
		{
			// Get definitions on the line
			XmlAttributeCollection attributes = lineItem.Attributes;
			// Non-element children have no attribute collection; these, and lines with extra
			// attributes, fail without an added message.
			if (attributes == null || attributes.Count != 1)
			{
				return Status.STATUS_INVALID_FILE;
			}
			XmlNode indexAttribute = attributes.GetNamedItem("index");
			if (indexAttribute == null)
			{
				AppendErrorMessage("Line index attribute missing.");
				return Status.STATUS_INVALID_FILE;
			}
			byte index = 0;
			Status result = ConvertToByte(indexAttribute.InnerText, "Invalid line index attribute.", ref index);
			if (result != Status.STATUS_SUCCESS) return result;

			// Indexes 8 to 255 still parse as bytes, so they are rejected here.
			if (index > 7)
			{
				ErrorDetails = "Line index value out of range.";
				return Status.STATUS_INVALID_FILE;
			}

			byte line;
			result = GetLineDefinition(lineItem.InnerText, out line);
			if (result != Status.STATUS_SUCCESS) return result;

			// Put the byte in the list at its line
			characterValues[index] = line;

			lineFound[index] = true;

			return Status.STATUS_SUCCESS;
		}

		private Status ParseEntry(XmlNode entry, out byte code, out string description)
		{
			code = 0;
			description = "";

			XmlAttributeCollection attributes = entry.Attributes;
			// Exactly two attributes, which must be code and description, in any order.
			if(attributes.Count != 2)
			{
				AppendErrorMessage("Incorrect number of tags.");
				return Status.STATUS_INVALID_FILE;
			}
			XmlNode codeAttribute = attributes.GetNamedItem("code");
			if(codeAttribute == null)
			{
				AppendErrorMessage("Character code attribute missing.");
				return Status.STATUS_INVALID_FILE;
			}
			Status result = ConvertToByte(codeAttribute.InnerText, "Invalid character code number.", ref code);
			if (result != Status.STATUS_SUCCESS) return result;

			// Only 0 to 63 and 128 to 191 are accepted; 64 to 127 is where inverse codes land
			// after condensing.
			if((code >= 64 && code < 128) || (code >= 192))
			{
				AppendErrorMessage("Invalid character code number.");
				return Status.STATUS_INVALID_FILE;
			}

			XmlNode descriptionAttribute = attributes.GetNamedItem("description");
			if (descriptionAttribute == null)
			{
				AppendErrorMessage("Description attribute missing.");
				return Status.STATUS_INVALID_FILE;
			}
			description = descriptionAttribute.InnerText;

			return Status.STATUS_SUCCESS;
		}

		private Status GetLineDefinition(string definition, out byte bitPatternValue)
		{
			bitPatternValue = 0;
			// A row is eight '0'/'1' characters after trimming, leftmost bit most significant:
			// "10000001" builds 1, 2, 4, 8, 16, 32, 64, then 129.
			string bitPattern = definition.Trim();
			if (bitPattern.Length != 8) 
			{
				AppendErrorMessage("Bit pattern definition length incorrect.");
				return Status.STATUS_INVALID_FILE;
			}

			for (int index = 0; index < 8; index++)
			{
				char bit = bitPattern[index];
				if (bit != '0' && bit != '1')
				{
					AppendErrorMessage("Bit pattern value invalid.");
					return Status.STATUS_INVALID_FILE;
				}

				byte bitValue = (byte)(bit - '0');

				bitPatternValue = (byte)(bitPatternValue * 2);
				bitPatternValue = (byte)(bitPatternValue + bitValue);
			}

			return Status.STATUS_SUCCESS;
		}

		private Status ConvertToByte(string text, string errorMessage, ref byte value)
		{
			try
			{
				// Convert.ToByte reads decimal text; non-numeric text or values outside 0 to 255
				// throw and become the given message.
				value = Convert.ToByte(text.Trim());
			}
			catch
			{
				AppendErrorMessage(errorMessage);
				return Status.STATUS_INVALID_FILE;
			}
			return Status.STATUS_SUCCESS;
		}

		private void AppendErrorMessage(string text)
		{
			// Each detail is joined with " - ", so messages stack onto the "Entry N" prefix.
			ErrorDetails += " - " + text;
		}
	}
}
