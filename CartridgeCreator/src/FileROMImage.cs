/*
 * Describes a ROM image file to be placed in cartridge banks, and rewrites its bytes so the
 * sub-images inside it can page one another. Load reads the file through the base class.
 * IdentifyROMImage then matches the exact file name against a fixed table and fills in title,
 * publisher, year, reference, RAM size and paging locks. When the name is not listed, it falls
 * back to a 64-byte info block at the end of the first 16K bank. Names that need relocation also
 * record a ROMType, IF1/uSource flags and sometimes a fixed bank, and PatchBankReferences later
 * uses these to write bank numbers into fixed offsets. The RAMSize override keeps m_specMode in
 * step with the size string, so each setter assigns RAMSize before m_specMode.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace CartridgeCreator
{
    /// <summary>
    /// Load must run before PatchBankReferences, BanksRequired or the identity properties are used,
    /// because they all read m_fileBytes, m_fileName and m_romType as Load leaves them.
    /// </summary>
    internal class FileROMImage : FileProgram
    {
        public const int ANY_BANK = -1; // Identifies a ROM image file that may be assigned to any bank

        /// <summary>
        /// Selects which relocation routine PatchBankReferences applies; only the helpers that set
        /// m_romType opt an image into patching.
        /// </summary>
        enum ROMType
        {
            /// <summary>
            /// Stays in place for many images that are identified but need no relocation
            /// (fixed-metadata programs, ZX80/ZX81 emulators without graphics, Jupiter Ace, RAM
            /// tester, unit tests), so Known is false for them even though Load identified them.
            /// </summary>
            ROM_UNKNOWN,
            ROM_SPECTRUM,
            ROM_SPECTRUM128,
            ROM_SPECTRUM128_BUG_FIXED,
            ROM_SPANISH128,
            ROM_ZX81_GRAPHICS,
            ROM_TESTER,
            ROM_RS232_SHADOW,
            ROM_IF1_ED1_SHADOW,
            ROM_IF1_ED2_SHADOW
        }

        /// <summary>
        /// Written only by the SetType helpers for relocatable images, and read by Known and
        /// PatchBankReferences.
        /// </summary>
        ROMType m_romType;
        /// <summary>
        /// Remains ANY_BANK unless a shadow ROM helper pins it: 2 for the RS232 shadow ROM and 1
        /// for both IF1 shadow editions.
        /// </summary>
        int m_bankNumber;
        /// <summary>
        /// When true, the image holds an IF1 ROM straight after the Spectrum ROM, which moves the
        /// uSource image one bank further on and enables the Spectrum/IF1 cross-patches.
        /// </summary>
        bool m_includesIF1;
        /// <summary>
        /// When true, the uSource image sits after the Spectrum ROM (or after IF1, if present) and
        /// the Spectrum/uSource cross-patches run.
        /// </summary>
        bool m_includesMicroSource;

        /// <summary>
        /// Set only by SetTypeSpectrum, SetTypeZX81 and SetTypeZX80 (and through
        /// SetTypeZX81Graphics); for every other image Description stays null.
        /// </summary>
        string m_description;

        bool m_isEmulator;	// Indicates that the ROM is an Emulator to simplify reporting
        /// <summary>
        /// True when DetermineIgnorePagingArea finds the signature in any whole bank, or when
        /// CheckForInfoBlock accepts the header; false otherwise.
        /// </summary>
        bool m_ignorePagingArea;

        //==========================================================================================
        public FileROMImage(string filePath, uint menuTableEntryLength)
            : base(filePath, menuTableEntryLength)
        {
            // These defaults describe an unidentified, unpatched image that may go in any bank;
            // Load overwrites whatever the file identifies.
            Type = FileType.TYPE_ROM;
            m_romType = ROMType.ROM_UNKNOWN;
            m_includesIF1 = false;
            m_includesMicroSource = false;
            m_isEmulator = false;
            m_ignorePagingArea = false;
            m_bankNumber = ANY_BANK;
        }

        //==========================================================================================
        public override Status Load(bool menuUsed, ref string reason)
        {
            // LoadFile's status is passed straight back, so identification, which reads
            // m_fileBytes and m_fileName, is skipped when loading fails.
            Status result = LoadFile();
            if (result != Status.STATUS_OK)
            {
                return result;
            }

            // True for a listed file name or for an accepted info block; the RAM size list and
            // paging defaults below depend on it.
            m_identified = IdentifyROMImage();
            // Cleared first so a repeated Load rebuilds the size choices rather than adding to the
            // previous ones.
            m_RAMSizes.Clear();

            // The choices nest by minimum RAM: a "16K" program lists 16K, 48K and 128K, a "48K"
            // one lists 48K and 128K, a "128K" one lists only 128K, and any other string lists
            // nothing.
            if (RAMSize == "16K")
            {
                m_RAMSizes.Add("16K", FileProgram.SIZE_16K);
            }

            if ((RAMSize == "16K") || (RAMSize == "48K"))
            {
                m_RAMSizes.Add("48K", FileProgram.SIZE_48K);
            }

            if ((RAMSize == "16K") || (RAMSize == "48K") || (RAMSize == "128K"))
            {
                m_RAMSizes.Add("128K", FileProgram.SIZE_128K);
            }
            
            // Only unidentified images get these defaults; identified ones keep the locks their
            // SetType helper or info block chose.
            if (!m_identified)
            {
                // By default the paging needs to be free so that we can search through all RAM banks
                // in the 128K for the app to patch up
                m_Spectrum128PagingLocked = false;

                // An image no bigger than one SIZE_16K bank has cartridge paging locked; exactly
                // SIZE_16K bytes locks it, and one byte more leaves it unlocked.
                m_cartridgePagingLocked = (m_fileSize <= FileProgram.SIZE_16K) ? true : false;
            }

            // Returns OK even for an unidentified image; m_identified and Known carry that
            // distinction to callers.
            return Status.STATUS_OK;
        }

        //==========================================================================================
        public bool IgnorePagingAreaData
        {
            get { return m_ignorePagingArea; }
        }

        //==========================================================================================
        public bool IsEmulator
        {
            get { return m_isEmulator; }
        }

        //==========================================================================================
        public string Description
        {
            get { return m_description; }
        }

        //==========================================================================================
        bool IdentifyROMImage()
        {
            // Starts true so every matched case succeeds; only the default branch clears it.
            bool result = true;

            // C# string switches compare exactly and case-sensitively, so a name differing in case
            // or suffix falls to default and the info-block check.
            switch (m_fileName)
            {
                // In the 128 family, the two booleans are includesIF1 and includesMicroSource, and
                // they decide which sub-images PatchSpectrum128 expects and cross-patches.
                case "128_ROM.BIN":
                    SetTypeSpectrum128("Spectrum 128 Emulator", false, false);
                    break;

                // Names with "+" in the 128 family go through SetTypeSpectrum128BugFixed, which
                // differs only in skipping one ROM0 patch offset.
                case "128+_ROM.BIN":
                    SetTypeSpectrum128BugFixed("Spectrum 128+ Emulator", false, false);
                    break;

                case "128_IF1_ED1_ROM.BIN":
                    SetTypeSpectrum128("Spectrum 128 & IF1 Ed1 Emulator", true, false);
                    break;

                case "128_IF1_ED2_ROM.BIN":
                    SetTypeSpectrum128("Spectrum 128 & IF1 Ed2 Emulator", true, false);
                    break;

                case "128+_IF1_ED1_ROM.BIN":
                    SetTypeSpectrum128BugFixed("Spectrum 128+ & IF1 Ed1 Emulator", true, false);
                    break;

                case "128+_IF1_ED2_ROM.BIN":
                    SetTypeSpectrum128BugFixed("Spectrum 128+ & IF1 Ed2 Emulator", true, false);
                    break;

                case "128M_IF1_ED1_ROM.BIN":
                    SetTypeSpectrum128("Spectrum 128M & IF1 Ed1 Emulator", true, false);
                    break;

                case "128M_IF1_ED2_ROM.BIN":
                    SetTypeSpectrum128("Spectrum 128M & IF1 Ed2 Emulator", true, false);
                    break;

                case "128M+_IF1_ED1_ROM.BIN":
                    SetTypeSpectrum128BugFixed("Spectrum 128M+ IF1 Ed1 Emulator", true, false);
                    break;

                case "128M+_IF1_ED2_ROM.BIN":
                    SetTypeSpectrum128BugFixed("Spectrum 128M+ IF1 Ed2 Emulator", true, false);
                    break;

                case "128_MS_ROM.BIN":
                    SetTypeSpectrum128("Spectrum 128 & uSource Emulator", false, true);
                    break;

                case "128+_MS_ROM.BIN":
                    SetTypeSpectrum128BugFixed("Spectrum 128+ & uSource Emulator", false, true);
                    break;

                case "128_IF1_ED1_MS_ROM.BIN":
                    SetTypeSpectrum128("Spectrum 128 & IF1 Ed1 & uSource", true, true);
                    break;

                case "128_IF1_ED2_MS_ROM.BIN":
                    SetTypeSpectrum128("Spectrum 128 & IF1 Ed2 & uSource", true, true);
                    break;

                case "128+_IF1_ED1_MS_ROM.BIN":
                    SetTypeSpectrum128BugFixed("Spectrum 128+, IF1 Ed1, uSource", true, true);
                    break;

                case "128+_IF1_ED2_MS_ROM.BIN":
                    SetTypeSpectrum128BugFixed("Spectrum 128+, IF1 Ed2, uSource", true, true);
                    break;

                case "128M_MS_ROM.BIN":
                    SetTypeSpectrum128("Spectrum 128M & uSource Emulator", false, true);
                    break;

                case "128M+_MS_ROM.BIN":
                    SetTypeSpectrum128BugFixed("Spectrum 128M+ & uSource", false, true);
                    break;

                case "128M_IF1_ED1_MS_ROM.BIN":
                    SetTypeSpectrum128("Spectrum 128M, IF1 Ed1, uSource", true, true);
                    break;

                case "128M_IF1_ED2_MS_ROM.BIN":
                    SetTypeSpectrum128("Spectrum 128M, IF1 Ed2, uSource", true, true);
                    break;

                case "128M+_IF1_ED1_MS_ROM.BIN":
                    SetTypeSpectrum128BugFixed("Spectrum 128M+, IF1 Ed1, uSource", true, true);
                    break;

                case "128M+_IF1_ED2_MS_ROM.BIN":
                    SetTypeSpectrum128BugFixed("Spectrum 128M+, IF1 Ed2, uSource", true, true);
                    break;

                // Every SE and SS name, including the "+" ones, goes through SetTypeSpanish128, so
                // all of them share ROM_SPANISH128 and the same ROM0 patch offsets.
                case "SE128_ROM.BIN":
                    SetTypeSpanish128("Spanish 128 Emulator", false, false);
                    break;

                case "SE128+_ROM.BIN":
                    SetTypeSpanish128("Spanish 128+ Emulator", false, false);
                    break;

                case "SE128_IF1_ED1_ROM.BIN":
                    SetTypeSpanish128("Spanish 128 & IF1 Ed1 Emulator", true, false);
                    break;

                case "SE128_IF1_ED2_ROM.BIN":
                    SetTypeSpanish128("Spanish 128 & IF1 Ed2 Emulator", true, false);
                    break;

                case "SE128+_IF1_ED1_ROM.BIN":
                    SetTypeSpanish128("Spanish 128+ & IF1 Ed1 Emulator", true, false);
                    break;

                case "SE128+_IF1_ED2_ROM.BIN":
                    SetTypeSpanish128("Spanish 128+ & IF1 Ed2 Emulator", true, false);
                    break;

                case "SE128M_IF1_ED1_ROM.BIN":
                    SetTypeSpanish128("Spanish 128M & IF1 Ed1 Emulator", true, false);
                    break;

                case "SE128M_IF1_ED2_ROM.BIN":
                    SetTypeSpanish128("Spanish 128M & IF1 Ed2 Emulator", true, false);
                    break;

                case "SE128M+_IF1_ED1_ROM.BIN":
                    SetTypeSpanish128("Spanish 128M+ & IF1 Ed1 Emulator", true, false);
                    break;

                case "SE128M+_IF1_ED2_ROM.BIN":
                    SetTypeSpanish128("Spanish 128M+ & IF1 Ed2 Emulator", true, false);
                    break;

                case "SE128_MS_ROM.BIN":
                    SetTypeSpanish128("Spanish 128 & uSource Emulator", false, true);
                    break;

                case "SE128+_MS_ROM.BIN":
                    SetTypeSpanish128("Spanish 128+ & uSource Emulator", false, true);
                    break;

                case "SE128_IF1_ED1_MS_ROM.BIN":
                    SetTypeSpanish128("Spanish 128 & IF1 Ed1 & uSource", true, true);
                    break;

                case "SE128_IF1_ED2_MS_ROM.BIN":
                    SetTypeSpanish128("Spanish 128 & IF1 Ed2 & uSource", true, true);
                    break;

                case "SE128+_IF1_ED1_MS_ROM.BIN":
                    SetTypeSpanish128("Spanish 128+ & IF1 Ed1 & uSource", true, true);
                    break;

                case "SE128+_IF1_ED2_MS_ROM.BIN":
                    SetTypeSpanish128("Spanish 128+ & IF1 Ed2 & uSource", true, true);
                    break;

                case "SE128M_MS_ROM.BIN":
                    SetTypeSpanish128("Spanish 128M & uSource Emulator", false, true);
                    break;

                case "SE128M+_MS_ROM.BIN":
                    SetTypeSpanish128("Spanish 128M+ & uSource Emulator", false, true);
                    break;

                case "SE128M_IF1_ED1_MS_ROM.BIN":
                    SetTypeSpanish128("Spanish 128M & IF1 Ed1 & uSource", true, true);
                    break;

                case "SE128M_IF1_ED2_MS_ROM.BIN":
                    SetTypeSpanish128("Spanish 128M & IF1 Ed2 & uSource", true, true);
                    break;
               
                case "SE128M+_IF1_ED1_MS_ROM.BIN":
                    SetTypeSpanish128("Spanish 128M+, IF1 Ed1, uSource", true, true);
                    break;

                case "SE128M+_IF1_ED2_MS_ROM.BIN":
                    SetTypeSpanish128("Spanish 128M+, IF1 Ed2, uSource", true, true);
                    break;

                case "SS128_ROM.BIN":
                    SetTypeSpanish128("SPANISH 128 Emulator", false, false);
                    break;

                case "SS128+_ROM.BIN":
                    SetTypeSpanish128("SPANISH 128+ Emulator", false, false);
                    break;

                case "SS128_IF1_ED1_ROM.BIN":
                    SetTypeSpanish128("SPANISH 128 & IF1 Ed1 Emulator", true, false);
                    break;

                case "SS128_IF1_ED2_ROM.BIN":
                    SetTypeSpanish128("SPANISH 128 & IF1 Ed2 Emulator", true, false);
                    break;

                case "SS128+_IF1_ED1_ROM.BIN":
                    SetTypeSpanish128("SPANISH 128+ & IF1 Ed1 Emulator", true, false);
                    break;

                case "SS128+_IF1_ED2_ROM.BIN":
                    SetTypeSpanish128("SPANISH 128+ & IF1 Ed2 Emulator", true, false);
                    break;

                case "SS128M_IF1_ED1_ROM.BIN":
                    SetTypeSpanish128("SPANISH 128M & IF1 Ed1 Emulator", true, false);
                    break;

                case "SS128M_IF1_ED2_ROM.BIN":
                    SetTypeSpanish128("SPANISH 128M & IF1 Ed2 Emulator", true, false);
                    break;

                case "SS128M+_IF1_ED1_ROM.BIN":
                    SetTypeSpanish128("SPANISH 128M+ & IF1 Ed1 Emulator", true, false);
                    break;

                case "SS128M+_IF1_ED2_ROM.BIN":
                    SetTypeSpanish128("SPANISH 128M+ & IF1 Ed2 Emulator", true, false);
                    break;

                case "SS128_MS_ROM.BIN":
                    SetTypeSpanish128("SPANISH 128 & uSource Emulator", false, true);
                    break;

                case "SS128+_MS_ROM.BIN":
                    SetTypeSpanish128("SPANISH 128+ & uSource Emulator", false, true);
                    break;

                case "SS128_IF1_ED1_MS_ROM.BIN":
                    SetTypeSpanish128("SPANISH 128 & IF1 Ed1 & uSource", true, true);
                    break;

                case "SS128_IF1_ED2_MS_ROM.BIN":
                    SetTypeSpanish128("SPANISH 128 & IF1 Ed2 & uSource", true, true);
                    break;

                case "SS128+_IF1_ED1_MS_ROM.BIN":
                    SetTypeSpanish128("SPANISH 128+ & IF1 Ed1 & uSource", true, true);
                    break;

                case "SS128+_IF1_ED2_MS_ROM.BIN":
                    SetTypeSpanish128("SPANISH 128+ & IF1 Ed2 & uSource", true, true);
                    break;

                case "SS128M_MS_ROM.BIN":
                    SetTypeSpanish128("SPANISH 128M & uSource Emulator", false, true);
                    break;

                case "SS128M+_MS_ROM.BIN":
                    SetTypeSpanish128("SPANISH 128M+ & uSource Emulator", false, true);
                    break;

                case "SS128M_IF1_ED1_MS_ROM.BIN":
                    SetTypeSpanish128("SPANISH 128M & IF1 Ed1 & uSource", true, true);
                    break;

                case "SS128M_IF1_ED2_MS_ROM.BIN":
                    SetTypeSpanish128("SPANISH 128M & IF1 Ed2 & uSource", true, true);
                    break;

                case "SS128M+_IF1_ED1_MS_ROM.BIN":
                    SetTypeSpanish128("SPANISH 128M+, IF1 Ed1, uSource", true, true);
                    break;

                case "SS128M+_IF1_ED2_MS_ROM.BIN":
                    SetTypeSpanish128("SPANISH 128M+, IF1 Ed2, uSource", true, true);
                    break;

                // ZX80/ZX81 emulator images are 128K, menu-only entries with cartridge paging
                // locked; only the two graphics variants below get a ROMType and therefore bank
                // patching.
                case "S128_ZX80_8K_ROM.BIN":
                    SetTypeZX81("ZX80 with 8K Upgrade Emulator", "ZX80 + 8K Upgrade ROM");
                    break;

                case "S128_ZX81_ED1_ROM.BIN":
                    SetTypeZX81("ZX81 Ed1 Emulator", "ZX81 Edition 1");
                    break;

                case "S128_ZX81_ED2_ROM.BIN":
                    SetTypeZX81("ZX81 Ed2 Emulator", "ZX81 Edition 2");
                    break;

                case "S128_ZX81+_ROM.BIN":
                    SetTypeZX81("ZX81+ Emulator", "ZX81 Bug Fixed");
                    break;

                case "S128_ZX81_ED2_QS_ROM.BIN":
                    SetTypeZX81("ZX81 Ed2 & QS Chr Board Emulator", "ZX81 Ed2 + QS Chr$ Board");
                    break;

                case "S128_ZX81_ED2_DK_ROM.BIN":
                    SetTypeZX81Graphics("ZX81 Ed2 & dk Graphics Emulator", "ZX81 Ed2 + dk'tronics ROM");
                    break;

                case "S128_ZX81_ED2_KA_ROM.BIN":
                    SetTypeZX81Graphics("ZX81 Ed2 & Kayde Grphcs Emulator", "ZX81 Ed2 + Kayde ROM");
                    break;

                case "S128_TS1500_ROM.BIN":
                    SetTypeZX81("TS1500 Emulator", "Timex TS1500");
                    break;

                case "S128_ZX80_ROM.BIN":
                    SetTypeZX80("ZX80 Emulator", "ZX80 Standard");
                    break;

                case "S128_ZX80+_ROM.BIN":
                    SetTypeZX80("ZX80+ Emulator", "ZX80 Bug Fixed");
                    break;

                // The Jupiter Ace helper reads the reference from the embedded marker but fixes
                // the year itself.
                case "ACE_ROM.BIN":
                    SetTypeJupiterAce();
                    break;

                // SPECTRUM_ROM.BIN passes extractVersion false, so its Reference is empty; the
                // IF1/uSource 48 images read the version and have an empty description.
                case "SPECTRUM_ROM.BIN":
                    SetTypeSpectrum("Spectrum", false, false, false, "Spectrum Standard");
                    break;

                case "48_IF1_ED1_ROM.BIN":
                    SetTypeSpectrum("Spectrum & Interface 1 Ed1", true, false, true, "");
                    break;

                case "48_IF1_ED2_ROM.BIN":
                    SetTypeSpectrum("Spectrum & Interface 1 Ed2", true, false, true, "");
                    break;

                case "48_MS_ROM.BIN":
                    SetTypeSpectrum("Spectrum & uSource Emulator", false, true, true, "");
                    break;

                case "48_IF1_ED1_MS_ROM.BIN":
                    SetTypeSpectrum("Spectrum & IF1 Ed1 & uSource", true, true, true, "");
                    break;

                case "48_IF1_ED2_MS_ROM.BIN":
                    SetTypeSpectrum("Spectrum & IF1 Ed2 & uSource", true, true, true, "");
                    break;

                case "RAM_TESTER_ROM.BIN":
                    SetTypeRAMTester();
                    break;

                case "ROM_TESTER_ROM.BIN":
                    SetTypeROMTester();
                    break;

                // SetType fills every field from its arguments and leaves m_romType at
                // ROM_UNKNOWN, so these images are used without any bank patching.
                case "SYSTEM_TEST_ROM.BIN":
                    SetType("Spectrum System Test", "Sinclair Research Ltd", "1983", "16K", "", true, true, SpecMode.SPEC_16K);
                    break;

                case "TEST_PROGRAM_ROM.BIN":
                    SetType("Spectrum Test Program", "Sinclair Research Ltd", "1985", "16K", "V1.04a", true, true, SpecMode.SPEC_16K);
                    break;

                case "PLUS2_TEST_PROGRAM_ROM.BIN":
                    SetType("Spectrum +2 Test Program", "Amstrad plc", "1986", "128K", "V1.0", false, true, SpecMode.SPEC_128K);
                    break;

                case "G9R_ROM.BIN":
                    SetType("Space Raiders", "Psion Ltd", "1982", "16K", "G9/R", true, true, SpecMode.SPEC_16K);
                    break;

                case "G10R_ROM.BIN":
                    SetType("Chess", "Psion Ltd/Micro Gen", "1982", "16K", "G10/R", true, true, SpecMode.SPEC_16K);
                    break;

                case "G12R_ROM.BIN":
                    SetType("Planetoids", "Psion Ltd", "1982", "16K", "G12/R", true, true, SpecMode.SPEC_16K);
                    break;

                case "G13R_ROM.BIN":
                    SetType("Hungry Horace", "Psion Ltd/Melbourne House", "1983", "16K", "G13/R", true, true, SpecMode.SPEC_16K);
                    break;

                case "G22R_ROM.BIN":
                    SetType("Backgammon", "Psion Ltd", "1983", "16K", "G22/R", true, true, SpecMode.SPEC_16K);
                    break;

                case "G24R_ROM.BIN":
                    SetType("Horace & The Spiders", "Psion Ltd/Melbourne House", "1983", "16K", "G24/R", true, true, SpecMode.SPEC_16K);
                    break;

                case "G24R_ROM_ZXC3.BIN":
                    SetType("Horace & The Spiders (Patched)", "Psion Ltd/Melbourne House", "1983", "16K", "G24/R", true, true, SpecMode.SPEC_16K);
                    break;

                case "G27R_ROM.BIN":
                    SetType("Jetpac", "Ultimate Play The Game", "1983", "16K", "G27/R", true, true, SpecMode.SPEC_16K);
                    break;

                case "G28R_ROM.BIN":
                    SetType("Pssst", "Ultimate Play The Game", "1983", "16K", "G28/R", true, true, SpecMode.SPEC_16K);
                    break;

                case "G29R_ROM.BIN":
                    SetType("Tranz Am", "Ultimate Play The Game", "1983", "16K", "G29/R", true, true, SpecMode.SPEC_16K);
                    break;

                case "G30R_ROM.BIN":
                    SetType("Cookie", "Ultimate Play The Game", "1983", "16K", "G30/R", true, true, SpecMode.SPEC_16K);
                    break;

                // Unit-test images take their year and reference from the embedded marker through
                // ExtractInfo rather than from the arguments.
                case "ZXC3_UNITTEST_ROM.BIN":
                    SetTypeUnitTest("ZXC3 Unit Test", "Paul Dorredex", "16K", false, false, SpecMode.SPEC_16K);
                    break;

                case "ZXC4_UNITTEST_ROM.BIN":
                    SetTypeUnitTest("ZXC4 Unit Test", "Paul Dorredex", "16K", false, false, SpecMode.SPEC_16K);
                    break;

                case "SPECTRA_TESTUTILITY.BIN":
                    SetTypeUnitTest("SPECTRA Test Utility", "Paul Dorredex", "16K", false, true, SpecMode.SPEC_16K);
                    break;

                // Both RS232 names produce identical metadata; the year is supplied and only the
                // reference is read from the image.
                case "RS232_ROM.BIN":
                    SetTypeWithReference("Spectrum & RS232 Load/Save", "Sinclair Research Ltd/PF", "1982", "16K", true, true, SpecMode.SPEC_16K);
                    break;

                case "RS232M_ROM.BIN":
                    SetTypeWithReference("Spectrum & RS232 Load/Save", "Sinclair Research Ltd/PF", "1982", "16K", true, true, SpecMode.SPEC_16K);
                    break;

                // The three shadow ROMs pin a bank number and are patched with a 16-bit word built
                // from the bank set, not with bank-low bytes.
                case "ZXC4_RS232_ROM.BIN":
                    SetTypeRS232ShadowRom();
                    break;

                case "ZXC4_IF1_ED1_ROM.BIN":
                    SetTypeIF1Ed1ShadowRom();
                    break;

                case "ZXC4_IF1_ED2_ROM.BIN":
                    SetTypeIF1Ed2ShadowRom();
                    break;

                // Prototype images are fixed 48K entries with both paging locks set and no
                // patching.
                case "PROTOTYPE_GYRUSS_ROM.BIN":
                    SetType("Gyruss",	"Parker Software", "1984", "48K", "Unreleased", true, true, SpecMode.SPEC_48K);
                    break;

                case "PROTOTYPE_LOCOMOTION_ROM.BIN":
                    SetType("Loco Motion",	"Parker Software", "1984", "48K", "Unreleased", true, true, SpecMode.SPEC_48K);
                    break;

                case "PROTOTYPE_MONTEZUMA1_ROM.BIN":
                    SetType("Montezuma's Revenge (#1)",	"Parker Software", "1984", "48K", "Unreleased", true, true, SpecMode.SPEC_48K);
                    break;

                case "PROTOTYPE_MONTEZUMA2_ROM.BIN":
                    SetType("Montezuma's Revenge (#2)",	"Parker Software", "1984", "48K", "Unreleased", true, true, SpecMode.SPEC_48K);
                    break;

                case "PROTOTYPE_POPEYE_ROM.BIN":
                    SetType("Popeye", "Parker Software", "1984", "48K", "Unreleased", true, true, SpecMode.SPEC_48K);
                    break;

                case "PROTOTYPE_QBERT_ROM.BIN":
                    SetType("Q*Bert", "Parker Software", "1984", "48K", "Unreleased", true, true, SpecMode.SPEC_48K);
                    break;

                case "PROTOTYPE_RETURNOFTHEJEDI_ROM.BIN":
                    SetType("Return of the Jedi",	"Parker Software", "1984", "48K", "Unreleased", true, true, SpecMode.SPEC_48K);
                    break;

                case "PROTOTYPE_STARWARS_ROM.BIN":
                    SetType("Star Wars - The Arcade Game",	"Parker Software", "1984", "48K", "Unreleased", true, true, SpecMode.SPEC_48K);
                    break;

                // Unlisted names are not yet failures; the info-block check below gets a chance
                // first.
                default:
                    result = false;
                    break;
            }

            // Only name-matched images are scanned for the signature; an accepted info block sets
            // m_ignorePagingArea itself.
            if (result)
            {
                DetermineIgnorePagingArea();
            }
            else
            {
                // If we failed to find the ROM dump filename, try extracting the mini header to see if it's 
                // one of the X.ROM.BIN images
                result = CheckForInfoBlock();
            }
            // True when either the name table or the info block identified the image.
            return result;
        }

        //==========================================================================================
        void DetermineIgnorePagingArea()
        {
            // Determine whether the program is allowed to use all the paging area memory
            m_ignorePagingArea = false;

            // An image shorter than one bank has no complete last 64 bytes to scan, so the flag
            // stays false.
            if (m_fileBytes.GetLength(0) >= FileProgram.SIZE_16K)
            {
                const uint infoBlockIndex = FileProgram.SIZE_16K - 64; // 16K - 64 bytes

                // Every whole 16K bank of the image is checked; a partial last one has no last 64
                // bytes to check.
                for (uint bankIndex = 0, banksRequired = (uint)m_fileBytes.GetLength(0) / FileProgram.SIZE_16K; bankIndex < banksRequired; bankIndex++)
                {
                    // Offset of the current bank; with infoBlockIndex it addresses that bank's
                    // last 64 bytes.
                    uint bankBase = bankIndex * FileProgram.SIZE_16K;

                    // Check for start of reserved paging area of bank...
                    StringBuilder sb = new StringBuilder();
                    // Walks the 64 bytes from infoBlockIndex up to the end of the bank.
                    for (uint charIndex = infoBlockIndex; charIndex < FileProgram.SIZE_16K; charIndex++)
                    {
                        // Convert.ToChar on a byte maps each value 0-255 to the same code point,
                        // so binary bytes become characters instead of failing.
                        sb.Append(Convert.ToChar(m_fileBytes[bankBase + charIndex]));
                    }

                    // The |= means one matching bank is enough, but all three strings must appear
                    // within that same 64-byte window; in a three-bank image where only the second
                    // bank matches, the result is still true.
                    m_ignorePagingArea |= (
                        (sb.ToString().IndexOf("Paul Dorredex") >= 0) && 
                        (sb.ToString().IndexOf("ZXC") >= 0) && 
                        (sb.ToString().IndexOf("Port") >= 0));
                }
            }
        }

        //==========================================================================================
        bool CheckForInfoBlock()
        {
            // Reset before any check so that every early return leaves the flag false.
            m_ignorePagingArea = false; // wait and see!

            // The header sits at infoBlockIndex inside the first bank, so an image shorter than a
            // bank cannot hold one.
            if (m_fileBytes.GetLength(0) < FileProgram.SIZE_16K)
            {
                return false;
            }

            const uint infoBlockIndex = FileProgram.SIZE_16K - 64; // 16K - 64 bytes

            // Any mismatch in the three marker bytes rejects the block before any property is
            // changed.
            if ((m_fileBytes[infoBlockIndex] != 0x5A)
                || (m_fileBytes[infoBlockIndex + 1] != 0x58) // Letters ZXC for a patched ROM
                || (m_fileBytes[infoBlockIndex + 2] != 0x43))
            {
                return false;
            }

            // Stored little-endian: low byte 0x10 and high byte 0x02 give 0x0210, so Year becomes
            // "528".
            uint year = m_fileBytes[infoBlockIndex + 3] + ((uint)m_fileBytes[infoBlockIndex + 4] << 8);
            Year = year.ToString();

            // Pull in the info mini-header
            uint ramSize = (uint)(m_fileBytes[infoBlockIndex + 5]);
            
            // bit 7 Cartridge Paging locked
            CartridgePagingLocked = ((ramSize & 0x80) == 0x80);

            // bit 6 128K Paging locked
            Spectrum128PagingLocked = ((ramSize & 0x40) == 0x40);

            // bits 1 and 0 determine RAM size
            switch (ramSize & 0x03)
            {
                // Bits 0 and 1 of the flags byte pick the size, and values 0 and 1 both mean 16K;
                // for example 0xC2 sets both paging locks and selects 48K.
                case 0:
                case 1: RAMSize = "16K"; m_specMode = FileProgram.SpecMode.SPEC_16K; break;
                case 2: RAMSize = "48K"; m_specMode = FileProgram.SpecMode.SPEC_48K; break;
                case 3: RAMSize = "128K"; m_specMode = FileProgram.SpecMode.SPEC_128K; break;
            }

            // Three NUL-terminated strings follow the six header bytes: title, publisher, then
            // reference.
            StringBuilder title = new StringBuilder();

            uint index = infoBlockIndex + 6;

            // Each string stops at a NUL, at its length cap, or at the end of the first bank,
            // whichever comes first.
            while ((index < FileProgram.SIZE_16K) && (title.Length < MAX_TITLE_LENGTH) && (m_fileBytes[index] != 0))
            {
                title.Append(Convert.ToChar(m_fileBytes[index]));
                index++;
            }

            // Stored upper-case; the increment below steps past the terminator to the next string.
            Title = title.ToString().ToUpper();
            index++;

            StringBuilder publisher = new StringBuilder();

            // Same scan for the publisher, capped at MaxPublisherLength.
            while ((index < FileProgram.SIZE_16K) && (publisher.Length < MaxPublisherLength) && (m_fileBytes[index] != 0))
            {
                publisher.Append(Convert.ToChar(m_fileBytes[index]));
                index++;
            }

            Publisher = publisher.ToString().ToUpper();
            index++;

            StringBuilder reference = new StringBuilder();

            // Same scan for the reference, capped at MaxReferenceLength; nothing after it is read.
            while ((index < FileProgram.SIZE_16K) && (reference.Length < MaxReferenceLength) && (m_fileBytes[index] != 0))
            {
                reference.Append(Convert.ToChar(m_fileBytes[index]));
                index++;
            }

            Reference = reference.ToString().ToUpper();

            // Any image with an accepted header is treated as allowed to use its paging area, with
            // no signature scan.
            m_ignorePagingArea = true; // we're declared ok now with the patch header!

            return true;
        }

        //==========================================================================================
        void SetType(string title, string publisher, string year, string ram, string reference, bool lock128Paging, bool lockCartridgePaging, SpecMode specMode)
        {
            // RAMSize is assigned before m_specMode because the RAMSize setter derives m_specMode;
            // the explicit assignment at the end therefore wins.
            Title = title;
            Publisher = publisher;
            RAMSize = ram;
            Reference = reference;
            Year = year;
            Spectrum128PagingLocked = lock128Paging;
            CartridgePagingLocked = lockCartridgePaging;
            m_specMode = specMode;
        }

        //==========================================================================================
        void SetTypeUnitTest(string title, string publisher, string ram, bool lock128Paging, bool lockCartridgePaging, SpecMode specMode)
        {
            Title = title;
            Publisher = publisher;
            RAMSize = ram;

            string year;
            string reference;
            // Year and reference both come back empty when the image lacks the marker ExtractInfo
            // searches for.
            ExtractInfo(out year, out reference);
            Reference = reference;
            Year = year;

            Spectrum128PagingLocked = lock128Paging;
            CartridgePagingLocked = lockCartridgePaging;
            m_specMode = specMode;
        }

        //==========================================================================================
        void SetTypeWithReference(string title, string publisher, string year, string ram, bool lock128Paging, bool lockCartridgePaging, SpecMode specMode)
        {
            Title = title;
            Publisher = publisher;
            RAMSize = ram;

            // ExtractInfo's year is discarded here; only its reference is kept, and the caller's
            // year is used.
            string dummyYear;
            string reference;
            ExtractInfo(out dummyYear, out reference);
            Reference = reference;
            Year = year;

            Spectrum128PagingLocked = lock128Paging;
            CartridgePagingLocked = lockCartridgePaging;
            m_specMode = specMode;
        }

        //==========================================================================================
        void SetTypeJupiterAce()
        {
            Title = "Jupiter Ace Emulator";
            Publisher = "Jupiter Cantab Ltd/PF";
            RAMSize = "48K";

            string year;
            string reference;
            ExtractInfo(out year, out reference);
            // The extracted year is overwritten, so only the extracted reference survives.
            year = "1982";
            Reference = reference;
            Year = year;

            Spectrum128PagingLocked = false;
            CartridgePagingLocked = true;
            m_specMode = SpecMode.SPEC_48K;
        }

        //==========================================================================================
        void SetTypeRAMTester()
        {
            Title = "128 RAM Tester";
            Publisher = "Paul Dorredex";
            RAMSize = "16K";

            string year;
            string reference;
            ExtractInfo(out year, out reference);
            Reference = reference;
            Year = year;

            Spectrum128PagingLocked = false;
            CartridgePagingLocked = true;
            m_specMode = SpecMode.SPEC_16K;
            // The only helper that sets m_directRunProgram.
            m_directRunProgram = DirectRunProgram.DIRECT_RAM_TEST;
        }

        //==========================================================================================
        void SetTypeROMTester()
        {
            // Makes PatchBankReferences write the bank-low byte at one fixed offset of this image.
            m_romType = ROMType.ROM_TESTER;

            Title = "ROM Tester";
            Publisher = "Paul Dorredex";
            RAMSize = "16K";

            string year;
            string reference;
            ExtractInfo(out year, out reference);
            Reference = reference;
            Year = year;

            Spectrum128PagingLocked = false;
            CartridgePagingLocked = false;
            m_specMode = SpecMode.SPEC_16K;
        }

        //==========================================================================================
        void SetTypeRS232ShadowRom()
        {
            m_romType = ROMType.ROM_RS232_SHADOW;

            Title = "ZXC4 RS232 Load/Save";
            Publisher = "Paul Dorredex";
            RAMSize = "16K";

            string year;
            string reference;
            ExtractInfo(out year, out reference);
            Reference = reference;
            Year = year;

            Spectrum128PagingLocked = false;
            CartridgePagingLocked = false;

			// Pins the RS232 shadow ROM to bank 2, which BankNumber then reports instead of
			// ANY_BANK.
			m_bankNumber = 2;
            m_specMode = SpecMode.SPEC_16K;
        }

        //==========================================================================================
        void SetTypeIF1Ed1ShadowRom()
        {
            m_romType = ROMType.ROM_IF1_ED1_SHADOW;

            Title = "ZXC4 Interface 1 Edition 1";
            Publisher = "Paul Dorredex";
            RAMSize = "16K";

            string year;
            string reference;
            ExtractInfo(out year, out reference);
            Reference = reference;
            Year = year;

            Spectrum128PagingLocked = false;
            CartridgePagingLocked = false;

			// Both IF1 shadow editions are pinned to bank 1.
			m_bankNumber = 1;
			m_specMode = SpecMode.SPEC_16K;
        }

        //==========================================================================================
        void SetTypeIF1Ed2ShadowRom()
        {
            m_romType = ROMType.ROM_IF1_ED2_SHADOW;

            Title = "ZXC4 Interface 1 Edition 2";
            Publisher = "Paul Dorredex";
            RAMSize = "16K";

            string year;
            string reference;
            ExtractInfo(out year, out reference);
            Reference = reference;
            Year = year;

            Spectrum128PagingLocked = false;
            CartridgePagingLocked = false;

			m_bankNumber = 1;
            m_specMode = SpecMode.SPEC_16K;
        }

        //==========================================================================================
        void SetTypeSpectrum128(string title, bool includesIF1, bool includesMicroSource)
        {
            // The bug-fixed variant calls this method and then replaces the type, so the two share
            // everything except one ROM0 patch.
            m_romType = ROMType.ROM_SPECTRUM128;

            m_includesIF1 = includesIF1;
            m_includesMicroSource = includesMicroSource;

            Title = title;
            Publisher = "Sinclair Research Ltd";
            RAMSize = "48K";

            // Reads the six bytes that end at 0x7FFF, the last six of the second 16K bank, with
            // bit 7 cleared on each.
            Reference = ExtractVersion(0x7FFA, 6);

            Year = "1986";

            Spectrum128PagingLocked = false;
            CartridgePagingLocked = false;
            m_specMode = SpecMode.SPEC_48K;
        }

        //==========================================================================================
        void SetTypeSpectrum128BugFixed(string title, bool includesIF1, bool includesMicroSource)
        {
            // The type must be set after the call, since SetTypeSpectrum128 assigns
            // ROM_SPECTRUM128 itself.
            SetTypeSpectrum128(title, includesIF1, includesMicroSource);
            m_romType = ROMType.ROM_SPECTRUM128_BUG_FIXED;
        }

        //==========================================================================================
        void SetTypeSpanish128(string title, bool includesIF1, bool includesMicroSource)
        {
            m_romType = ROMType.ROM_SPANISH128;

            m_includesIF1 = includesIF1;
            m_includesMicroSource = includesMicroSource;

            Title = title;
            Publisher = "Sinclair Research Ltd";
            RAMSize = "48K";

            // Same version location as the 128 family: the last six bytes of the second bank.
            Reference = ExtractVersion(0x7FFA, 6);

            Year = "1985";

            Spectrum128PagingLocked = false;
            CartridgePagingLocked = false;
            m_specMode = SpecMode.SPEC_48K;
        }

        //==========================================================================================
        void SetTypeSpectrum(string title, bool includesIF1, bool includesMicroSource, bool extractVersion, string description)
        {
            m_romType = ROMType.ROM_SPECTRUM;

            m_includesIF1 = includesIF1;
            m_includesMicroSource = includesMicroSource;
            m_description = description;

            Title = title;
            Publisher = "Sinclair Research Ltd";
            RAMSize = "16K";

			if (extractVersion)
			{
				// Reads the five bytes that end at 0x3FFF, the last five of the first 16K bank.
				Reference = ExtractVersion(0x3FFB, 5);
			}
			else
			{
				Reference = "";
			}

            Year = "1982";

            // The only relocatable type that locks 128K paging while leaving cartridge paging
            // free.
            Spectrum128PagingLocked = true;
            CartridgePagingLocked = false;
            m_specMode = SpecMode.SPEC_16K;
        }

        //==========================================================================================
        void SetTypeZX81(string title, string description)
        {
            m_description = description;

            Title = title;
            Publisher = "Sinclair Research Ltd/PF";
            // A "128K" RAMSize makes the setter choose SPEC_128K, and the explicit assignment
            // below repeats it.
            RAMSize = "128K";

            Reference = ExtractZX80_81Version();

            Year = "1981";

            Spectrum128PagingLocked = false;
            CartridgePagingLocked = true;
            m_specMode = SpecMode.SPEC_128K;
            // Marks the entry as an emulator, which IsEmulator exposes to reporting.
            m_visibleInMenuEnabled = true; // Emulators are only enabled in the menu
            m_isEmulator = true;
        }

        //==========================================================================================
        void SetTypeZX81Graphics(string title, string description)
        {
            // Reuses all the ZX81 settings, then unlocks both paging controls and sets a ROMType
            // so PatchZX81Graphics runs.
            SetTypeZX81(title, description);
            Spectrum128PagingLocked = false;
            CartridgePagingLocked = false;
            m_romType = ROMType.ROM_ZX81_GRAPHICS;
        }

        //==========================================================================================
        void SetTypeZX80(string title, string description)
        {
            m_description = description;

            Title = title;
            Publisher = "Sinclair Research Ltd/PF";
            RAMSize = "128K";
            
            Reference = ExtractZX80_81Version();
            
            Year = "1980";
            
            Spectrum128PagingLocked = false;
            CartridgePagingLocked = true;
            m_specMode = SpecMode.SPEC_128K;
			m_visibleInMenuEnabled = true; // Emulators are only enabled in the menu
			m_isEmulator = true;
        }

        //==========================================================================================
        string ExtractVersion(uint address, uint length)
        {
            // Builds the string one byte per character from address onwards; the & 127 strips bit
            // 7, so 0xB2 becomes 0x32, the character '2'.
            StringBuilder reference = new StringBuilder();

            for (uint index = 0; index < length; index++)
            {
                reference.Append(Convert.ToChar(m_fileBytes[address + index] & 127));
            }

            return reference.ToString();
        }

        //==========================================================================================
        void ExtractInfo(out string year, out string reference)
        {
            // Zero stands for "marker not found" for both pointers.
            uint pointerToVersion = 0;
            uint pointerToDate = 0;

            StringBuilder yearText = new StringBuilder();
            StringBuilder versionText = new StringBuilder();

            // Stopping seven bytes short keeps index + 7 inside the array for the eight-byte
            // comparison.
            uint limit = (uint)m_fileBytes.Length;
            limit -= 7;

            // Look for the author's surname followed by a comma and a space in the ROM image
            for (uint index = 0; index < limit; index++)
            {
                // Matches an eight-byte marker made of a surname followed by a comma and a space.
                if ((m_fileBytes[index] == 'F') && (m_fileBytes[index + 1] == 'a') && (m_fileBytes[index + 2] == 'r')
                   && (m_fileBytes[index + 3] == 'r') && (m_fileBytes[index + 4] == 'o') && (m_fileBytes[index + 5] == 'w')
                   && (m_fileBytes[index + 6] == ',') && (m_fileBytes[index + 7] == ' '))
                {
                    // The version starts one byte after the marker's trailing space, and the four
                    // year characters start ten bytes before the marker.
                    pointerToVersion = index + 9;
                    pointerToDate = index - 10;
                    break;
                }
            }

            if (pointerToVersion != 0)
            {
                // The output is "V", then the bytes at p, p+2 and p+3 (skipping p+1); the last one
                // has bit 7 stripped, so bytes '1', '.', '0', 0xB4 give "V1.04".
                versionText.Append("V");
                versionText.Append(Convert.ToChar(m_fileBytes[pointerToVersion]));
                versionText.Append(".");
                versionText.Append(Convert.ToChar(m_fileBytes[pointerToVersion + 2]));
                versionText.Append(Convert.ToChar(m_fileBytes[pointerToVersion + 3] & 127));
            }

            reference = versionText.ToString();

            if (pointerToDate != 0)
            {
                // The four bytes are copied as characters without validation.
                yearText.Append(Convert.ToChar(m_fileBytes[pointerToDate]));
                yearText.Append(Convert.ToChar(m_fileBytes[pointerToDate + 1]));
                yearText.Append(Convert.ToChar(m_fileBytes[pointerToDate + 2]));
                yearText.Append(Convert.ToChar(m_fileBytes[pointerToDate + 3]));
            }

            year = yearText.ToString();
        }

        //==========================================================================================
        string ExtractZX80_81Version()
        {
            uint pointerToVersion = 0;

            StringBuilder sb = new StringBuilder();

            // Only the first SIZE_16K bytes are searched, minus seven so that index + 7 stays
            // within them.
            uint limit = FileProgram.SIZE_16K;
            limit -= 7;

            // Look for this byte sequence in the ROM image
            for (uint index = 0; index < limit; index++)
            {
                // The eight bytes must match exactly; the version bytes start nine bytes after the
                // first of them.
                if ((m_fileBytes[index] == '+') && (m_fileBytes[index + 1] == '&') && (m_fileBytes[index + 2] == '7')
                   && (m_fileBytes[index + 3] == '7') && (m_fileBytes[index + 4] == '4') && (m_fileBytes[index + 5] == '<')
                   && (m_fileBytes[index + 6] == 0x1A) && (m_fileBytes[index + 7] == 0x00))
                {
                    pointerToVersion = index + 9;
                    break;
                }
            }

            if (pointerToVersion != 0)
            {
                sb.Append("V");
                // Each digit byte is mapped by adding 48 and subtracting 28, so a byte of 29
                // becomes the character '1'.
                sb.Append(Convert.ToChar(48 + m_fileBytes[pointerToVersion] - 28));
                sb.Append(".");
                sb.Append(Convert.ToChar(48 + m_fileBytes[pointerToVersion + 2] - 28));
                // The last byte also has 128 subtracted, so 0x9C (156) gives 48 + 156 - 28 - 128 =
                // 48, the character '0'.
                sb.Append(Convert.ToChar(48 + m_fileBytes[pointerToVersion + 3] - 28 - 128));
            }

            return sb.ToString();
        }

        //==========================================================================================
        public bool Known
        {
            // False for ROM_UNKNOWN even when Load identified the image by name, so it tells
            // whether patching applies, not whether identification succeeded.
            get { return (m_romType != ROMType.ROM_UNKNOWN); }
        }

        //==========================================================================================
        public int BankNumber
        {
            // Either ANY_BANK or a bank pinned by a shadow ROM helper.
            get { return m_bankNumber; }
        }

        //==========================================================================================
        public uint BanksRequired
        {
            // Rounds up to whole 16K banks: an image of exactly two banks needs 2, and one of two
            // and a half banks needs 3.
            get { return ((uint)(m_fileBytes.GetLength(0) + FileProgram.SIZE_16K - 1) / FileProgram.SIZE_16K);  }
        }

        //==========================================================================================
        public void PatchBankReferences(uint bank)
        {
            // The low three bits of the bank number, plus 192, give the byte written into
            // bank-switch code: bank 10 gives 2 + 192 = 194, and bank 7 gives 199.
            byte bankLow = (byte)((((bank & 007) + 192) & 255));
            // The remaining high bits select the bank set; bank 10 gives 1, and any bank below 8
            // gives 0.
            uint bankSet = bank >> 3;

            // Types with no case here, including ROM_UNKNOWN, leave the bytes unchanged.
            switch (m_romType)
            {
                case ROMType.ROM_SPECTRUM:
                    PatchSpectrum(bankLow, m_includesIF1, m_includesMicroSource);
                    break;

                case ROMType.ROM_SPECTRUM128:
                    PatchSpectrum128(bankLow, m_includesIF1, m_includesMicroSource, false);
                    break;

                case ROMType.ROM_SPECTRUM128_BUG_FIXED:
                    PatchSpectrum128(bankLow, m_includesIF1, m_includesMicroSource, true);
                    break;

                case ROMType.ROM_SPANISH128:
                    PatchSpanish128(bankLow, m_includesIF1, m_includesMicroSource);
                    break;

                case ROMType.ROM_ZX81_GRAPHICS:
                    PatchZX81Graphics(bankLow);
                    break;

                case ROMType.ROM_TESTER:
                    PatchROMTester(bankLow);
                    break;

                case ROMType.ROM_IF1_ED1_SHADOW:
                case ROMType.ROM_IF1_ED2_SHADOW:
                    PatchInterface1ShadowRom(bankSet);
                    break;
                
                case ROMType.ROM_RS232_SHADOW:
                    PatchCassetteShadowRom(bankSet);
                    break;

                default:
                    break;
            }
        }

        //==========================================================================================
        void PatchSpectrum128(byte bankLow, bool includeIF1, bool includeMicroSource, bool rom0BugFixed)
        {
            // Sub-images occupy consecutive banks from the chosen one: with bankLow 196, ROM0 is
            // 196, the 48 ROM 197, IF1 198 and uSource 199.
            byte zeroBank = bankLow;
            byte spec48Bank = (byte)(bankLow + 1);
            byte if1Bank = (byte)(bankLow + 2);
            byte uSourceBank = (byte)(bankLow + 3);

            // The matching byte offsets within the image, one 0x4000 step per bank.
            int rom0Index = 0;
            int spec48Index = 0x4000;
            int if1Index = 0x8000;
            int uSourceIndex = 0xC000;

            // Without IF1, the uSource image moves into the slot IF1 would have used, with bankLow
            // 196 giving 198 at 0x8000.
            if (!includeIF1)
            {
                uSourceBank = if1Bank;
                uSourceIndex = if1Index;
            }

            // ROM0 is patched unconditionally; the bug-fixed flag only drops one offset.
            PatchSpectrum128ROM0(rom0Index, zeroBank, rom0BugFixed);

            // Each ROM of the pair is given the bank of the other: the Spectrum ROM gets the IF1
            // bank and the IF1 ROM gets the 48 ROM bank.
            if (includeIF1)
            {
                PatchSpectrumROM(spec48Index, if1Bank);
                PatchInterface1ROM(if1Index, spec48Bank);
            }

            // Same pairing for uSource, using whichever slot the no-IF1 adjustment above selected.
            if (includeMicroSource)
            {
                PatchSpectrumMicroSource(spec48Index, uSourceBank);
                PatchMicroSource(uSourceIndex, spec48Bank);
            }
        }

        //==========================================================================================
        void PatchSpanish128(byte bankLow, bool includeIF1, bool includeMicroSource)
        {
            // Same bank and offset layout as PatchSpectrum128; only the ROM0 patch offsets differ.
            byte zeroBank = bankLow;
            byte spec48Bank = (byte)(bankLow + 1);
            byte if1Bank = (byte)(bankLow + 2);
            byte uSourceBank = (byte)(bankLow + 3);

            int rom0Index = 0;
            int spec48Index = 0x4000;
            int if1Index = 0x8000;
            int uSourceIndex = 0xC000;

            if (!includeIF1)
            {
                uSourceBank = if1Bank;
                uSourceIndex = if1Index;
            }
            // ROM0 is patched unconditionally, as in PatchSpectrum128.
            PatchSpanish128ROM0(rom0Index, zeroBank);
            
            if (includeIF1)
            {
                PatchSpectrumROM(spec48Index, if1Bank);
                PatchInterface1ROM(if1Index, spec48Bank);
            }

            if (includeMicroSource)
            {
                PatchSpectrumMicroSource(spec48Index, uSourceBank);
                PatchMicroSource(uSourceIndex, spec48Bank);
            }
        }

        //==========================================================================================
        void PatchSpectrum(byte bankLow, bool includeIF1, bool includeMicroSource)
        {
            // No ROM0 here: the Spectrum ROM sits at offset 0 in the chosen bank, and the add-ons
            // follow it.
            byte mainBank = bankLow;
            byte if1Bank = (byte)(bankLow + 1);
            byte uSourceBank = (byte)(bankLow + 2);

            int mainIndex = 0x0000;
            int if1Index = 0x4000;
            int mSourceIndex = 0x8000;

            // Without IF1 the uSource image moves up to 0x4000; with IF1, the Spectrum ROM and the
            // IF1 ROM are cross-patched with each other's bank.
            if (!includeIF1)
            {
                uSourceBank = if1Bank;
                mSourceIndex = if1Index;
            }
            else
            {
                PatchSpectrumROM(mainIndex, if1Bank);
                PatchInterface1ROM(if1Index, mainBank);
            }

            // Runs after the slot choice above, so the uSource bank and offset already reflect
            // whether IF1 is present.
            if (includeMicroSource)
            {
                PatchSpectrumMicroSource(mainIndex, uSourceBank);
                PatchMicroSource(mSourceIndex, mainBank);
            }
        }

        //==========================================================================================
        void PatchMicroSource(int uSourceBankAddr, byte specBankLow)
        {
            // Two bytes inside the uSource image receive the Spectrum ROM's bank byte.
            m_fileBytes[uSourceBankAddr + 0x04A8] = specBankLow;
            m_fileBytes[uSourceBankAddr + 0x04AD] = specBankLow;
        }

        //==========================================================================================
        void PatchSpectrumMicroSource(int specBankAddr, byte uSourceBankLow)
        {
            // One byte inside the Spectrum ROM receives the uSource bank byte; it is the same
            // relative offset as the second write in PatchMicroSource, but in the other image.
            m_fileBytes[specBankAddr + 0x04AD] = uSourceBankLow;
        }

        //==========================================================================================
        void PatchSpanish128ROM0(int rom0BankAddr, byte rom0BankLow)
        {
            // All four writes receive the ROM0 bank itself.
            m_fileBytes[rom0BankAddr + 0x0078] = rom0BankLow;
            m_fileBytes[rom0BankAddr + 0x009C] = rom0BankLow;
            m_fileBytes[rom0BankAddr + 0x00B5] = rom0BankLow;
            m_fileBytes[rom0BankAddr + 0x30AF] = rom0BankLow;
        }

        //==========================================================================================
        void PatchSpectrum128ROM0(int rom0BankAddr, byte rom0BankLow, bool bugFixed)
        {
            // These offsets receive the ROM0 bank itself.
            m_fileBytes[rom0BankAddr + 0x0078] = rom0BankLow;
            m_fileBytes[rom0BankAddr + 0x009C] = rom0BankLow;
            m_fileBytes[rom0BankAddr + 0x00B5] = rom0BankLow;
            m_fileBytes[rom0BankAddr + 0x33EE] = rom0BankLow;
            m_fileBytes[rom0BankAddr + 0x342A] = rom0BankLow;

            if (!bugFixed)
            {
                m_fileBytes[rom0BankAddr + 0x245F] = rom0BankLow; // Only on unfixed ROM
            }

            // These two offsets receive bankLow + 1, which is the bank PatchSpectrum128 gives the
            // 48 ROM.
            m_fileBytes[rom0BankAddr + 0x3377] = (byte)(rom0BankLow + 1);
            m_fileBytes[rom0BankAddr + 0x33F7] = (byte)(rom0BankLow + 1);
        }

        //==========================================================================================
        void PatchSpectrumROM(int specBankAddr, byte if1BankLow)
        {
            // Two offsets in the Spectrum ROM receive the IF1 bank byte.
            m_fileBytes[specBankAddr + 0x1703] = if1BankLow;
            m_fileBytes[specBankAddr + 0x3BE8] = if1BankLow;
        }

        //==========================================================================================
        void PatchInterface1ROM(int if1BankAddr, byte specBankLow)
        {
            // One offset in the IF1 ROM receives the bank of the Spectrum ROM it returns to.
            m_fileBytes[if1BankAddr + 0x0063] = specBankLow;
        }

        //==========================================================================================
        void PatchROMTester(byte bankLow)
        {
            // A single absolute offset, since this image sits alone from offset 0.
            m_fileBytes[0x0702] = bankLow;
        }

        //==========================================================================================
        void PatchCassetteShadowRom(uint bankSet)
        {
            // Bank set 1 gives (1 << 6) + 0x800 = 0x840, and bank set 2 gives 0x880.
            int bc = (int)(bankSet << 6) + 0x800;

            // Stored little-endian at offsets 0x18 and 0x19: 0x840 is written as 0x40, 0x08.
            m_fileBytes[0x0018] = (byte)(bc & 0xFF);
            m_fileBytes[0x0019] = (byte)(bc >> 8);
        }

        //==========================================================================================
        void PatchInterface1ShadowRom(uint bankSet)
        {
            // Same shape as the RS232 patch with a 0x1000 base: bank set 1 gives 0x1040, written
            // as 0x40, 0x10.
            int bc = (int)(bankSet << 6) + 0x1000;

            m_fileBytes[0x0018] = (byte)(bc & 0xFF);
            m_fileBytes[0x0019] = (byte)(bc >> 8);
        }

        //==========================================================================================
        void PatchZX81Graphics(byte bankLow)
        {
            // Insert bank numbers into code branches
            byte graphicsBank = (byte)(bankLow + 1);

            // The graphics image's bank (bankLow + 1) goes into nine offsets near 0x2E81; with
            // bankLow 194, each receives 195.
            m_fileBytes[0x2E81] = graphicsBank;
            m_fileBytes[0x2E86] = graphicsBank;
            m_fileBytes[0x2E8B] = graphicsBank;
            m_fileBytes[0x2E90] = graphicsBank;
            m_fileBytes[0x2E95] = graphicsBank;

            m_fileBytes[0x2E9A] = graphicsBank;
            m_fileBytes[0x2E9F] = graphicsBank;
            m_fileBytes[0x2EA4] = graphicsBank;

            m_fileBytes[0x2EA8] = graphicsBank;

            // These two offsets, beyond the first 0x4000 bytes, receive bankLow itself rather than
            // the graphics bank.
            m_fileBytes[0x402D] = bankLow;
            m_fileBytes[0x6041] = bankLow;
        }

        //==========================================================================================
        public override string RAMSize
        {
            // The stored string lives in the base class; this override only adds the spec-mode
            // mapping on set.
            get { return base.RAMSize; }
            set
            {
                // Stores the string first, then derives m_specMode from it.
                base.RAMSize = value;

                // "16K" and "48K" map to their own modes; "128K" and any other string fall to
                // SPEC_128K.
                switch (value)
                {
                    case "16K":
                        m_specMode = SpecMode.SPEC_16K;
                        break;

                    case "48K":
                        m_specMode = SpecMode.SPEC_48K;
                        break;

                    default:
                        m_specMode = SpecMode.SPEC_128K;
                        break;
                }
            }
        }
    }
}
