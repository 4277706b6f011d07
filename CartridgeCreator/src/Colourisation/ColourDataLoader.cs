/*
 * Reads a colourisation XML file and turns it into two compact byte streams of per-character
 * colour attributes: one indexed by the ZX80 character set and one by the ZX81 set. LoadFile opens
 * the document and hands it to ParseColourFile, which checks the header elements and the border,
 * then reads each entry through ParseEntry, ParseColourData, ParseColourLine, GetAttributeColour
 * and GetColour. The eight attribute bytes of each character go into both 128-slot tables, with
 * codes translated by RemapCharacterCode. CompressColourData then reduces each table to a
 * whole-set default record plus the runs that differ from it, and each record is written as code,
 * quantity and eight bytes, with one border byte at the end. Failures return a Status, and
 * ErrorDetails holds a context prefix followed by " - " and the appended messages.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Colourisation
{
    /// <summary>
    /// State carries over between calls. A parse that fails at the header or border keeps the
    /// previous output lists. One that fails while reading entries leaves them empty, because they
    /// are cleared before the entry loop and only rebuilt at its end.
    /// </summary>
    class ColourDataLoader
    {
        /// <summary>
        /// Returned by LoadFile and by every parsing helper. Only STATUS_SUCCESS lets parsing
        /// continue, and ErrorMessage carries the accompanying text.
        /// </summary>
        public enum Status
        {
            STATUS_SUCCESS = 0,
            STATUS_FILE_NOT_FOUND = 1,
            STATUS_NOT_LOADED = 2,
            STATUS_INVALID_FILE = 3
        }

        /// <summary>
        /// The version element's trimmed text must equal this string exactly, so text such as "1.0"
        /// or "01" is rejected.
        /// </summary>
        private const string COLOURISATION_VERSION = "1";

        /// <summary>
        /// COLOUR_BLACK and COLOUR_WHITE bound a colour element to 0..7, and COLOUR_BRIGHT bounds a
        /// bright element to 0..1. COLOUR_WHITE also seeds the border value before it is read.
        /// </summary>
        private const byte COLOUR_WHITE = 7;
        private const byte COLOUR_BLACK = 0;
        private const byte COLOUR_BRIGHT = 1;

        /// <summary>
        /// Every line of every character is reset to this value before entries are applied.
        /// CompressColourData uses it as the default pattern unless all 128 characters share one
        /// other pattern. An attribute is paper*16+ink with each part up to 15, so a file can also
        /// produce this byte, and such lines then look exactly like untouched ones.
        /// </summary>
        private const byte DEFAULT_ATTRIBUTE = 128;

        /// <summary>
        /// Output streams returned by ColourDataZX80 and ColourDataZX81. Each holds ten-byte
        /// records (character code, quantity, eight attribute bytes) followed by one border byte.
        /// </summary>
        private List<byte> colourDataZX80_;
        private List<byte> colourDataZX81_;

        /// <summary>
        /// Characters are indexed 0..127 in both tables, and each character has eight attribute
        /// bytes, one per line.
        /// </summary>
        private const int NUMBER_OF_CHARACTERS = 128;
        private const int LAST_CHARACTER_INDEX = 127;
        private const int NUMBER_OF_LINES = 8;

        /// <summary>
        /// Replaced on each LoadFile call and read by ParseColourFile, which only runs after the
        /// document has loaded.
        /// </summary>
        private XmlDocument xmlDocument_;

        /// <summary>
        /// Each table maps an expanded code (0..63 and 128..191, see ExpandCharacterCode) from one
        /// machine's set to the other's. The ZX81 table holds every ZX80 pair reversed, and codes
        /// absent from a table pass through unchanged.
        /// </summary>
        private Dictionary<byte, byte> characterCodeMappingZX80;
        private Dictionary<byte, byte> characterCodeMappingZX81;

        /// <summary>
        /// Either one character's colouring in a table, or one compressed record covering Quantity
        /// consecutive codes starting at CharacterCode.
        /// </summary>
        private class ColourEntry
        {
            /// <summary>
            /// Eight bytes, one per line of the character. The parameterless constructor leaves
            /// this null, so callers must assign it.
            /// </summary>
            internal byte[] AttributeBytes;
            internal int CharacterCode;
            internal int Quantity;

            internal ColourEntry()
            {
            }

            internal ColourEntry(int characterCode, int quantity)
            {
                this.AttributeBytes = new byte[NUMBER_OF_LINES];
                this.CharacterCode = characterCode;
                this.Quantity = quantity;
            }
        }

        /// <summary>
        /// Working tables indexed by character code. Each parse resets every slot to
        /// DEFAULT_ATTRIBUTE and then overwrites the slots named by entries, so a later entry wins
        /// over an earlier one for the same character.
        /// </summary>
        private ColourEntry[] ColourEntriesZX80;
        private ColourEntry[] ColourEntriesZX81;

        /// <summary>
        /// Parsing first sets a context prefix here ("Entry", "Ink", "Paper", "Border"), and
        /// AppendErrorMessage adds detail after it. A few checks overwrite it outright instead.
        /// </summary>
        private string ErrorDetails { get; set; }

        /// <summary>
        /// Upper-cased text of the computer element, or "ZX81" when that element is absent. It
        /// decides which character set the entry codes are read in.
        /// </summary>
        public string Computer { get; private set; }

        /// <summary>
        /// Allocates both tables with eight-byte arrays, which stay zero until ParseColourFile
        /// resets them, and fills the two translation tables.
        /// </summary>
        public ColourDataLoader()
        {
            colourDataZX80_ = new List<byte>();
            colourDataZX81_ = new List<byte>();
            xmlDocument_ = null;

            ColourEntriesZX80 = new ColourEntry[NUMBER_OF_CHARACTERS];
            ColourEntriesZX81 = new ColourEntry[NUMBER_OF_CHARACTERS];

            for (int i = 0; i < NUMBER_OF_CHARACTERS; i++)
            {
                ColourEntriesZX80[i] = new ColourEntry();
                ColourEntriesZX80[i].AttributeBytes = new byte[NUMBER_OF_LINES];
                ColourEntriesZX81[i] = new ColourEntry();
                ColourEntriesZX81[i].AttributeBytes = new byte[NUMBER_OF_LINES];
            }

            // Keys and values are in expanded form. For example, ZX80 code 3 translates to
            // expanded 131, which condenses to table index 67.
            characterCodeMappingZX80 = new Dictionary<byte, byte>();
            characterCodeMappingZX80.Add(1, 11);
            characterCodeMappingZX80.Add(2, 5);
            characterCodeMappingZX80.Add(3, 131);
            characterCodeMappingZX80.Add(4, 1);
            characterCodeMappingZX80.Add(5, 2);
            characterCodeMappingZX80.Add(6, 4);
            characterCodeMappingZX80.Add(7, 135);
            characterCodeMappingZX80.Add(8, 6);
            characterCodeMappingZX80.Add(9, 8);
            characterCodeMappingZX80.Add(10, 9);
            characterCodeMappingZX80.Add(11, 10);
            characterCodeMappingZX80.Add(18, 22);
            characterCodeMappingZX80.Add(19, 21);
            characterCodeMappingZX80.Add(20, 23);
            characterCodeMappingZX80.Add(21, 24);
            characterCodeMappingZX80.Add(22, 20);
            characterCodeMappingZX80.Add(23, 18);
            characterCodeMappingZX80.Add(24, 19);
            characterCodeMappingZX80.Add(129, 139);
            characterCodeMappingZX80.Add(130, 133);
            characterCodeMappingZX80.Add(131, 3);
            characterCodeMappingZX80.Add(132, 129);
            characterCodeMappingZX80.Add(133, 130);
            characterCodeMappingZX80.Add(134, 132);
            characterCodeMappingZX80.Add(135, 7);
            characterCodeMappingZX80.Add(136, 134);
            characterCodeMappingZX80.Add(137, 136);
            characterCodeMappingZX80.Add(138, 137);
            characterCodeMappingZX80.Add(139, 138);
            characterCodeMappingZX80.Add(146, 150);
            characterCodeMappingZX80.Add(147, 149);
            characterCodeMappingZX80.Add(148, 151);
            characterCodeMappingZX80.Add(149, 152);
            characterCodeMappingZX80.Add(150, 148);
            characterCodeMappingZX80.Add(151, 146);
            characterCodeMappingZX80.Add(152, 147);

            // Inverse of the ZX80 table. Here 131 maps back to 3, so ZX81 index 67 expands to 131
            // and lands on ZX80 index 3.
            characterCodeMappingZX81 = new Dictionary<byte, byte>();
            characterCodeMappingZX81.Add(11, 1);
            characterCodeMappingZX81.Add(5, 2);
            characterCodeMappingZX81.Add(131, 3);
            characterCodeMappingZX81.Add(1, 4);
            characterCodeMappingZX81.Add(2, 5);
            characterCodeMappingZX81.Add(4, 6);
            characterCodeMappingZX81.Add(135, 7);
            characterCodeMappingZX81.Add(6, 8);
            characterCodeMappingZX81.Add(8, 9);
            characterCodeMappingZX81.Add(9, 10);
            characterCodeMappingZX81.Add(10, 11);
            characterCodeMappingZX81.Add(22, 18);
            characterCodeMappingZX81.Add(21, 19);
            characterCodeMappingZX81.Add(23, 20);
            characterCodeMappingZX81.Add(24, 21);
            characterCodeMappingZX81.Add(20, 22);
            characterCodeMappingZX81.Add(18, 23);
            characterCodeMappingZX81.Add(19, 24);
            characterCodeMappingZX81.Add(139, 129);
            characterCodeMappingZX81.Add(133, 130);
            characterCodeMappingZX81.Add(3, 131);
            characterCodeMappingZX81.Add(129, 132);
            characterCodeMappingZX81.Add(130, 133);
            characterCodeMappingZX81.Add(132, 134);
            characterCodeMappingZX81.Add(7, 135);
            characterCodeMappingZX81.Add(134, 136);
            characterCodeMappingZX81.Add(136, 137);
            characterCodeMappingZX81.Add(137, 138);
            characterCodeMappingZX81.Add(138, 139);
            characterCodeMappingZX81.Add(150, 146);
            characterCodeMappingZX81.Add(149, 147);
            characterCodeMappingZX81.Add(151, 148);
            characterCodeMappingZX81.Add(152, 149);
            characterCodeMappingZX81.Add(148, 150);
            characterCodeMappingZX81.Add(146, 151);
            characterCodeMappingZX81.Add(147, 152);
        }

        public string ErrorMessage
        {
            get
            {
                return ErrorDetails;
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy, so a held reference sees the list cleared and
        /// refilled by the next parse.
        /// </summary>
        public List<byte> ColourDataZX81
        {
            get
            {
                return colourDataZX81_;
            }
        }

        public List<byte> ColourDataZX80
        {
            get
            {
                return colourDataZX80_;
            }
        }

        // Get the XML node associated with the specified tag.
        private XmlNode GetNode(string tag, XmlElement element)
        {
            // GetElementsByTagName searches all descendants, not just direct children, so the tag
            // must appear exactly once anywhere under the element. Zero matches and several
            // matches both give null.
            XmlNodeList elements = element.GetElementsByTagName(tag);

            if (elements.Count != 1)
            {
                return null;
            }
            return elements[0];
        }

        // Load the specified colour file.
        public Status LoadFile(string filePath)
        {
            // A new document is created on every call. A missing file or missing directory gives
            // STATUS_FILE_NOT_FOUND; any other load or XML error gives STATUS_NOT_LOADED, with the
            // exception text after a blank line.
            xmlDocument_ = new XmlDocument();

            try
            {
                xmlDocument_.Load(filePath);
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                ErrorDetails = "Colour file not found.";
                return Status.STATUS_FILE_NOT_FOUND;
            }
            catch (System.IO.FileNotFoundException)
            {
                ErrorDetails = "Colour file not found.";
                return Status.STATUS_FILE_NOT_FOUND;
            }
            catch (Exception ex)
            {
                ErrorDetails = "Colour file could not be loaded." + Environment.NewLine + Environment.NewLine + ex.Message;
                return Status.STATUS_NOT_LOADED;
            }

            // Only reached when the XML was read, so ParseColourFile can rely on xmlDocument_
            // being loaded.
            return ParseColourFile();
        }

        // Parse the colourisation XML file and extract the colourisation data.
        private Status ParseColourFile()
        {
            XmlElement root = xmlDocument_.DocumentElement;
            Status status;

            // The header and border checks leave the tables and output lists untouched (only
            // Computer may change), so a file that fails here keeps the previous output.
            if (root.Name != "colourisation")
            {
                ErrorDetails = "Not a colourisation file.";
                return Status.STATUS_INVALID_FILE;
            }

            // GetNode requires exactly one version element anywhere below the root. Description is
            // checked the same way, but its text is not used.
            XmlNode versionNode = GetNode("version", root);
            if (versionNode == null)
            {
                ErrorDetails = "Colour file version not specified.";
                return Status.STATUS_INVALID_FILE;
            }
            if (versionNode.InnerText.Trim() != COLOURISATION_VERSION)
            {
                ErrorDetails = "Unsupported colour file version.";
                return Status.STATUS_INVALID_FILE;
            }

            XmlNode descriptionNode = GetNode("description", root);
            if (descriptionNode == null)
            {
                ErrorDetails = "Description of colour file not specified.";
                return Status.STATUS_INVALID_FILE;
            }

            // The computer text is upper-cased but not trimmed, so "zx80" is accepted while
            // surrounding spaces make it invalid.
            XmlNode computerNode = GetNode("computer", root);
            if (computerNode != null)
            {
                Computer = computerNode.InnerText.ToUpper();
            }
            else
            {
                Computer = "ZX81"; // Default
            }

            if (Computer != "ZX80" && Computer != "ZX81")
            {
                ErrorDetails = "Invalid computer type specified.";
                return Status.STATUS_INVALID_FILE;
            }

            byte borderColour;
            status = FetchBorderColour(root, out borderColour);
            if (status != Status.STATUS_SUCCESS)
            {
                return status;
            }

            // The reset happens only after the header and border succeed. From here on, a failure
            // leaves cleared lists.
            for (int i = 0; i < NUMBER_OF_CHARACTERS; i++)
            {
                for (int j = 0; j < NUMBER_OF_LINES; j++)
                {
                    ColourEntriesZX80[i].AttributeBytes[j] = DEFAULT_ATTRIBUTE;
                    ColourEntriesZX81[i].AttributeBytes[j] = DEFAULT_ATTRIBUTE;
                }
            }
            colourDataZX80_.Clear();
            colourDataZX81_.Clear();

            // Entry elements are collected from the whole document, wherever they are nested.
            XmlNodeList entries = xmlDocument_.GetElementsByTagName("entry");

            foreach (XmlNode entry in entries)
            {
                byte characterCode;
                byte quantity;
                string description;

                // Sets the error prefix for this entry. ParseEntry and ParseColourData append to
                // it, while GetColour replaces it with "Ink" or "Paper".
                ErrorDetails = "Entry";

                status = ParseEntry(entry, out characterCode, out quantity, out description);
                if (status != Status.STATUS_SUCCESS)
                {
                    return status;
                }

                // Pre-sized to eight zeros so ParseColourLine can store each line by index, in
                // whatever order the lines appear.
                List<byte> colourValues = new List<byte>(new byte[NUMBER_OF_LINES]);

                status = ParseColourData(entry, ref colourValues);
                if (status != Status.STATUS_SUCCESS)
                {
                    return status;
                }

                // ParseEntry guarantees code+quantity is at most 128, so every currentCharacter is
                // 0..127. Each code in the range gets the same eight bytes in both tables.
                for (int range = 0; range < quantity; range++)
                {
                    int currentCharacter = characterCode + range;

                    // Translates the file's code into the other machine's set. For a ZX80 file,
                    // the file code indexes the ZX80 table and the translation indexes the ZX81
                    // table; for a ZX81 file the roles swap. Example: ZX80 code 1 maps to 11, so
                    // ZX80 slot 1 and ZX81 slot 11 receive the colours.
                    int mappedCharacterCode = RemapCharacterCode((byte)currentCharacter, Computer);
                    int reverseCode;

                    if (Computer == "ZX80")
                    {
                        reverseCode = currentCharacter;
                    }
                    else
                    {
                        reverseCode = mappedCharacterCode;
                        mappedCharacterCode = currentCharacter;
                    }

                    // After the branch, reverseCode is always the ZX80 index and
                    // mappedCharacterCode the ZX81 index.
                    ColourEntry zx80ColourEntry = ColourEntriesZX80[reverseCode];
                    zx80ColourEntry.CharacterCode = reverseCode;
                    zx80ColourEntry.Quantity = 1;

                    for (int i = 0; i < NUMBER_OF_LINES; i++)
                    {
                        zx80ColourEntry.AttributeBytes[i] = colourValues[i];
                    }

                    ColourEntry zx81ColourEntry = ColourEntriesZX81[mappedCharacterCode];
                    zx81ColourEntry.CharacterCode = mappedCharacterCode;
                    zx81ColourEntry.Quantity = 1;

                    for (int i = 0; i < NUMBER_OF_LINES; i++)
                    {
                        zx81ColourEntry.AttributeBytes[i] = colourValues[i];
                    }
                }
            }

            // Each compressed record becomes code, quantity and eight bytes. The default record
            // has code 0 and quantity 128, and both fit in a byte.
            List<ColourEntry> compressedColourEntriesZX80 = CompressColourData(ColourEntriesZX80);

            foreach (ColourEntry colourEntry in compressedColourEntriesZX80)
            {
                colourDataZX80_.Add((byte)colourEntry.CharacterCode);
                colourDataZX80_.Add((byte)colourEntry.Quantity);
                colourDataZX80_.AddRange(colourEntry.AttributeBytes);
            }

            // Append border colour
            colourDataZX80_.Add((byte)(NUMBER_OF_CHARACTERS + borderColour));

            // The border byte is 128 plus a value 0..15, so it falls in 128..143, above any
            // character code 0..127 that starts a record. With no entries, each list is one record
            // (0, 128, eight DEFAULT_ATTRIBUTE bytes) plus the border byte, 11 bytes in all.
            List<ColourEntry> compressedColourEntriesZX81 = CompressColourData(ColourEntriesZX81);

            foreach (ColourEntry colourEntry in compressedColourEntriesZX81)
            {
                colourDataZX81_.Add((byte)colourEntry.CharacterCode);
                colourDataZX81_.Add((byte)colourEntry.Quantity);
                colourDataZX81_.AddRange(colourEntry.AttributeBytes);
            }

            // Append border colour
            colourDataZX81_.Add((byte)(NUMBER_OF_CHARACTERS + borderColour));

            return Status.STATUS_SUCCESS;
        }

        /// <summary>
        /// Converts a 0..127 table index from fromComputer's set to the other set's index in three
        /// steps: expand, look up, condense. Example from ZX81: 67 expands to 131, maps to 3, and
        /// stays 3 because it is below 128.
        /// </summary>
        public byte RemapCharacterCode(byte characterCode, string fromComputer)
        {
            byte mappedCharacterCode;
            characterCode = (byte)ExpandCharacterCode(characterCode);
            Dictionary<byte, byte> characterCodeMapping = GetCharacterCodeMapping(fromComputer);
            // A code without a mapping keeps its value; for example, 30 stays 30 in either
            // direction.
            if (!characterCodeMapping.TryGetValue(characterCode, out mappedCharacterCode))
            {
                mappedCharacterCode = characterCode;
            }
            return (byte)CondenseCharacterCode(mappedCharacterCode);
        }

        /// <summary>
        /// Any string other than "ZX80" selects the ZX81 table.
        /// </summary>
        private Dictionary<byte, byte> GetCharacterCodeMapping(string fromComputer)
        {
            Dictionary<byte, byte> characterCodeMapping;
            if (fromComputer == "ZX80")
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
        /// Inverse of ExpandCharacterCode for 128..191, so 131 becomes 67. Values 0..127 pass
        /// through unchanged.
        /// </summary>
        private int CondenseCharacterCode(int characterCode)
        {
            if (characterCode >= NUMBER_OF_CHARACTERS)
            {
                return characterCode - 64;
            }
            return characterCode;
        }

        /// <summary>
        /// Opens a 64-code gap so that indexes 64..127 become 128..191, the range the translation
        /// tables use for their upper half. For example, 67 becomes 131 and 63 stays 63.
        /// </summary>
        private int ExpandCharacterCode(int characterCode)
        {
            if (characterCode >= 64)
            {
                return characterCode + 64;
            }
            return characterCode;
        }

        // Compress the colour data by having a default attribute byte
        // represent the entire character set.
        private List<ColourEntry> CompressColourData(ColourEntry[] colourEntries)
        {
            byte[] mostFrequentAttributeBytes;
            byte[] defaultAttributeBytes = new byte[] { DEFAULT_ATTRIBUTE , DEFAULT_ATTRIBUTE , DEFAULT_ATTRIBUTE , DEFAULT_ATTRIBUTE , DEFAULT_ATTRIBUTE , DEFAULT_ATTRIBUTE , DEFAULT_ATTRIBUTE , DEFAULT_ATTRIBUTE };

            // Find most frequency occurring attribute value

            int quantity = FindMostCommonColours(colourEntries, out mostFrequentAttributeBytes);

            // Use the common value as the default if all entries are the same

            if (quantity == NUMBER_OF_CHARACTERS)
            {
                defaultAttributeBytes = mostFrequentAttributeBytes;
            }

            // Create new entry for the default range (i.e. all characters)

            ColourEntry defaultColourEntry = new ColourEntry();

            // Set start and end character code in entry
            defaultColourEntry.CharacterCode = 0;
            // The default record always spans the whole set. The records added after it cover only
            // codes whose bytes differ from it.
            defaultColourEntry.Quantity = NUMBER_OF_CHARACTERS;
            defaultColourEntry.AttributeBytes = new byte[NUMBER_OF_LINES];

            for (int i = 0; i < NUMBER_OF_LINES; i++)
            {
                defaultColourEntry.AttributeBytes[i] = defaultAttributeBytes[i];
            }

            List<ColourEntry> compressedColourEntries = new List<ColourEntry>();
            compressedColourEntries.Add(defaultColourEntry);

            // When every character matches, the single default record describes the whole table
            // and no other records follow. Otherwise the default stays DEFAULT_ATTRIBUTE even if
            // some other pattern is more frequent.
            if (quantity != NUMBER_OF_CHARACTERS)
            {
                ExtractColourData(compressedColourEntries, defaultAttributeBytes, colourEntries);
            }

            return compressedColourEntries;
        }

        // Find the most common occurring attribute byte combination..
        private int FindMostCommonColours(ColourEntry[] colourEntries, out byte[] attribute)
        {
            // Counts each distinct eight-byte pattern in a list seeded with character 0, and
            // returns the highest count, with that pattern copied to attribute. A pattern replaces
            // the current best only when its count is strictly greater, so on a tie the pattern
            // that reached the count first is kept. Example: 100 slots of one pattern and 28 of
            // another return 100.
            int quantity = 0;
            attribute = new byte[NUMBER_OF_LINES];
            List<ColourEntry> frequencyEntries = new List<ColourEntry>();
            ColourEntry frequencyEntry = new ColourEntry();
            frequencyEntry.AttributeBytes = new byte[NUMBER_OF_LINES];
            colourEntries[0].AttributeBytes.CopyTo(frequencyEntry.AttributeBytes, 0);

            frequencyEntry.Quantity = 1;
            frequencyEntries.Add(frequencyEntry);
            quantity = 1;
            colourEntries[0].AttributeBytes.CopyTo(attribute, 0);

            for (int i = 1; i < NUMBER_OF_CHARACTERS; i++)
            {
                bool found = false;

                // The patterns in the list are distinct, so at most one matches, though the loop
                // still scans the whole list. The list holds at most 128 patterns.
                for (int j = 0; j < frequencyEntries.Count; j++)
                {
                    frequencyEntry = frequencyEntries[j];
                    if (DoColoursMatch(frequencyEntry.AttributeBytes, colourEntries[i].AttributeBytes))
                    {
                        found = true;
                        frequencyEntry.Quantity++;

                        if (frequencyEntry.Quantity > quantity)
                        {
                            quantity = frequencyEntry.Quantity;
                            frequencyEntry.AttributeBytes.CopyTo(attribute, 0);
                        }
                        frequencyEntries[j] = frequencyEntry;
                    }
                }

                if (!found)
                {
                    frequencyEntry = new ColourEntry();
                    frequencyEntry.AttributeBytes = new byte[NUMBER_OF_LINES];
                    colourEntries[i].AttributeBytes.CopyTo(frequencyEntry.AttributeBytes, 0);
                    frequencyEntry.Quantity = 1;
                    frequencyEntries.Add(frequencyEntry);
                }
            }

            return quantity;
        }

        /// <summary>
        /// Compares all eight lines and stops at the first difference.
        /// </summary>
        private bool DoColoursMatch(byte[] attribute1Bytes, byte[] attribute2Bytes)
        {
            bool result = true;

            for (int i = 0; i < NUMBER_OF_LINES; i++)
            {
                if (attribute1Bytes[i] != attribute2Bytes[i])
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        // Identify all the other entries that have different attribute values to those of the
        // default.
        private void ExtractColourData(List<ColourEntry> compressedColourEntries, byte[] defaultAttributeBytes, ColourEntry[] colourEntries)
        {
            // Walks codes 0..127 once. Each code that differs from the default starts a run, and
            // the index then jumps past that run, so records never overlap and come out in
            // ascending code order. Example: if codes 10, 11 and 12 share one pattern and 13 has
            // the default, the result is one record (10, 3).
            for (int i = 0; i < NUMBER_OF_CHARACTERS; i++)
            {
                if (!DoColoursMatch(colourEntries[i].AttributeBytes, defaultAttributeBytes))
                {
                    int quantity = GetColourRun(i, colourEntries);

                    // Save non-default character colours

                    ColourEntry characterColourEntry = new ColourEntry();

                    characterColourEntry.CharacterCode = i;
                    characterColourEntry.Quantity = quantity;
                    // The record shares the table's array instead of copying it. ParseColourFile
                    // writes the records out before the next reset can change that array.
                    characterColourEntry.AttributeBytes = colourEntries[i].AttributeBytes;
                    compressedColourEntries.Add(characterColourEntry);

                    // Skip over any available run

                    i += quantity - 1;
                }
            }
        }

        /*
         * Count the number of consecutive characters using the same attribute bytes.
         * They must be next to each other in the character set.
         */

        private int GetColourRun(int code, ColourEntry[] colourEntries)
        {
            int quantity = 1;
            byte[] lineColours = colourEntries[code].AttributeBytes;

            // Stops at the first code with a different pattern, or after 127, so a run never
            // wraps. Every code in the run matches the starting code, so all of them differ from
            // the default too.
            for (int j = code + 1; j < NUMBER_OF_CHARACTERS; j++)
            {
                if (!DoColoursMatch(colourEntries[j].AttributeBytes, lineColours))
                {
                    break;
                }
                quantity++;
            }
            return quantity;
        }

        // Read the line colour values.
        private Status ParseColourData(XmlNode entry, ref List<byte> colourValues)
        {
            // Every child node counts, so an entry must contain exactly eight child nodes, each a
            // line element.
            XmlNodeList colourNodes = entry.ChildNodes;
            if (colourNodes.Count != NUMBER_OF_LINES)
            {
                AppendErrorMessage("Incorrect number of line colour values.");
                return Status.STATUS_INVALID_FILE;
            }

            // Set all line flags to false.

            bool[] lineFound = new bool[NUMBER_OF_LINES];

            // Each line writes its byte into colourValues at its own index and marks that index in
            // lineFound.
            foreach (XmlNode colourNode in colourNodes)
            {
                Status status = ParseColourLine(colourNode, ref lineFound, ref colourValues);
                if (status != Status.STATUS_SUCCESS)
                {
                    return status;
                }
            }

            // Check that each line index was used and there were no duplicates.

            for (int i = 0; i < NUMBER_OF_LINES; i++)
            {
                // With exactly eight children that all succeeded, each one set a flag. An unset
                // flag therefore means some index appeared twice.
                if (!lineFound[i])
                {
                    AppendErrorMessage("Duplicate line colour tags.");
                    return Status.STATUS_INVALID_FILE;
                }
            }

            return Status.STATUS_SUCCESS;
        }

        // Read the colour data for a specific line value.
        private Status ParseColourLine(XmlNode lineItem, ref bool[] lineFound, ref List<byte> colourValues)
        {
            // A line element must carry exactly one attribute, and it must be index.
            XmlAttributeCollection attributes = lineItem.Attributes;

            if (attributes == null || attributes.Count != 1)
            {
                return Status.STATUS_INVALID_FILE;
            }

            XmlNode indexNode = attributes.GetNamedItem("index");
            if (indexNode == null)
            {
                AppendErrorMessage("Line index attribute missing.");
                return Status.STATUS_INVALID_FILE;
            }

            byte lineIndex = 0;

            Status status = ConvertToByte(indexNode.InnerText, "Invalid line index attribute.", ref lineIndex);

            if (status != Status.STATUS_SUCCESS)
            {
                return status;
            }

            // The index must be 0..7. This message replaces the error prefix rather than appending
            // to it.
            if (lineIndex >= NUMBER_OF_LINES)
            {
                ErrorDetails = "Line index value out of range.";
                return Status.STATUS_INVALID_FILE;
            }

            byte attributeByte;

            // The line's own children are its ink and paper elements.
            status = GetAttributeColour(lineItem.ChildNodes, out attributeByte);
            if (status != Status.STATUS_SUCCESS)
            {
                return status;
            }

            // Values are stored by line index, whatever order the line elements appear in.
            colourValues[lineIndex] = attributeByte;
            lineFound[lineIndex] = true;

            return Status.STATUS_SUCCESS;
        }

        // Read the individual colourisation entries.
        private Status ParseEntry(XmlNode entry, out byte code, out byte quantity, out string description)
        {
            code = 0;
            quantity = 1; // Default
            description = "";

            XmlAttributeCollection attributes = entry.Attributes;

            // An entry must have exactly three attributes, code, quantity and description, in any
            // order.
            if (attributes.Count != 3)
            {
                AppendErrorMessage("Incorrect number of tags.");
                return Status.STATUS_INVALID_FILE;
            }

            XmlNode codeNode = attributes.GetNamedItem("code");

            if (codeNode == null)
            {
                AppendErrorMessage("Character code attribute missing.");
                return Status.STATUS_INVALID_FILE;
            }

            Status status = ConvertToByte(codeNode.InnerText, "Invalid character code number.", ref code);

            if (status != Status.STATUS_SUCCESS)
            {
                return status;
            }

            if (code > LAST_CHARACTER_INDEX)
            {
                AppendErrorMessage("Invalid character code number.");
                return Status.STATUS_INVALID_FILE;
            }

            XmlNode quantityNode = attributes.GetNamedItem("quantity");

            if (quantityNode == null)
            {
                AppendErrorMessage("Character quantity attribute missing.");
                return Status.STATUS_INVALID_FILE;
            }

            status = ConvertToByte(quantityNode.InnerText, "Invalid character quantity number.", ref quantity);

            if (status != Status.STATUS_SUCCESS)
            {
                return status;
            }

            // The range from code to code+quantity-1 must stay inside the set. Code 120 with
            // quantity 8 ends at 127 and passes; quantity 9 would reach 128 and fails. A quantity
            // of zero is rejected.
            if (quantity == 0 || code + quantity > NUMBER_OF_CHARACTERS)
            {
                AppendErrorMessage("Invalid character quantity number.");
                return Status.STATUS_INVALID_FILE;
            }

            XmlNode descriptionNode = attributes.GetNamedItem("description");

            if (descriptionNode == null)
            {
                AppendErrorMessage("Description attribute missing.");
                return Status.STATUS_INVALID_FILE;
            }

            description = descriptionNode.InnerText;

            return Status.STATUS_SUCCESS;
        }

        // Retrieve the border colour value.
        private Status FetchBorderColour(XmlElement root, out byte borderColour)
        {
            // Default colour (in case tag missing)
            borderColour = COLOUR_WHITE;

            // Exactly one border element must exist anywhere in the document, and its children are
            // the colour and bright elements.
            XmlNode node = GetNode("border", root);
            if (node == null)
            {
                ErrorDetails = "Border colour not specified.";
                return Status.STATUS_INVALID_FILE;
            }

            return GetColour(node.ChildNodes, "Border", out borderColour);
        }

        /// <summary>
        /// Expects two children, ink and paper. Only the first child's name is checked: if it is
        /// "paper" (any case) the order swaps, otherwise the first child is taken as ink whatever
        /// it is called. Paper goes in the high nibble and ink in the low, so ink 10 and paper 7
        /// give 7*16+10 = 122.
        /// </summary>
        private Status GetAttributeColour(XmlNodeList elements, out byte colourValue)
        {
            colourValue = 0;
            int inkElementIndex = 0;
            int paperElementIndex = 1;

            if (elements.Count != 2)
            {
                AppendErrorMessage("Incorrect number of ink and paper tags.");
                return Status.STATUS_INVALID_FILE;
            }

            if (elements[0].Name.ToLower().Equals("paper"))
            {
                inkElementIndex = 1;
                paperElementIndex = 0;
            }

            XmlNode inkElement = elements[inkElementIndex];
            XmlNode paperElement = elements[paperElementIndex];

            byte inkColour;
            Status status = GetColour(inkElement.ChildNodes, "Ink", out inkColour);
            if (status != Status.STATUS_SUCCESS)
            {
                return status;
            }

            byte paperColour;
            status = GetColour(paperElement.ChildNodes, "Paper", out paperColour);
            if (status != Status.STATUS_SUCCESS)
            {
                return status;
            }
            colourValue = (byte)((paperColour * 16) + inkColour);

            return Status.STATUS_SUCCESS;
        }

        /// <summary>
        /// Reads a colour element (0..7) and a bright element (0..1) and returns bright*8+colour, a
        /// value from 0 to 15. Only the first child's name decides the order. Example: colour 5
        /// with bright 1 gives 13. It sets ErrorDetails to prefix, discarding any earlier text.
        /// </summary>
        private Status GetColour(XmlNodeList elements, string prefix, out byte colourValue)
        {
            colourValue = 0;
            ErrorDetails = prefix;
            int colourIndex = 0;
            int brightIndex = 1;

            
            if (elements.Count != 2)
            {
                AppendErrorMessage("Incorrect number of colour tags.");
                return Status.STATUS_INVALID_FILE;
            }
            if (elements[0].Name.ToLower().Equals("bright"))
            {
                brightIndex = 0;
                colourIndex = 1;
            }
            XmlNode colourElement = elements[colourIndex];
            if (colourElement == null)
            {
                AppendErrorMessage("Colour tag not found.");
                return Status.STATUS_INVALID_FILE;
            }

            Status status = ConvertToByte(colourElement.InnerText, "Invalid colour element value.", ref colourValue);

            if (status != Status.STATUS_SUCCESS)
            {
                return status;
            }
            if (colourValue < COLOUR_BLACK || colourValue > COLOUR_WHITE)
            {
                AppendErrorMessage("Invalid border colour value.");
                return Status.STATUS_INVALID_FILE;
            }

            XmlNode brightElement = elements[brightIndex];
            if (brightElement == null)
            {
                AppendErrorMessage("Bright tag not found.");
                return Status.STATUS_NOT_LOADED;
            }

            byte brightItem = 0;

            status = ConvertToByte(brightElement.InnerText, "Invalid bright element value.", ref brightItem);

            if (status != Status.STATUS_SUCCESS)
            {
                return status;
            }

            if (brightItem < 0 || brightItem > COLOUR_BRIGHT)
            {
                AppendErrorMessage("Invalid border bright value.");
                return Status.STATUS_INVALID_FILE;
            }

            /* Combine the bright bit and the colour. */

            colourValue = (byte)((brightItem * 8) + colourValue);

            return Status.STATUS_SUCCESS;
        }

        /// <summary>
        /// Convert.ToByte parses trimmed decimal text in the range 0..255. Any format or overflow
        /// failure is caught and reported with errorMessage, and value is left unchanged.
        /// </summary>
        private Status ConvertToByte(string text, string errorMessage, ref byte value)
        {
            try
            {
                value = Convert.ToByte(text.Trim());
            }
            catch
            {
                AppendErrorMessage(errorMessage);
                return Status.STATUS_INVALID_FILE;
            }

            return Status.STATUS_SUCCESS;
        }

        /// <summary>
        /// Adds " - text" to the current prefix, giving for example "Border - Invalid colour
        /// element value."; repeated calls keep appending.
        /// </summary>
        private void AppendErrorMessage(string text)
        {
            ErrorDetails += " - " + text;
        }
    }
}
