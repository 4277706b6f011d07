using System;
using System.Collections.Specialized;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace  CartridgeCreator
{
    /// <summary>
    /// Keeps up to MRU_SIZE file paths in an INI section and mirrors them as menu entries placed
    /// after the menu's existing items.
    /// </summary>
    public class MostRecent
    {
   const int MRU_SIZE = 20;                                // No. of files to list on Most Recent

   [DllImport("kernel32.dll")]
   private static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, 
                                                      string lpString, string lpFileName);

   [DllImport("kernel32.dll")]
   private static extern int GetPrivateProfileString( string lpAppName, 
                                                     string lpKeyName, 
                                                     string lpDefault,
                                                     StringBuilder lpReturnedString,
                                                     int nSize,
                                                     string lpFileName);

   private ToolStripMenuItem ClientMnu;                    // to be Initialised as Client's relevant Menu
   private FileToLoad Callback;                            // ditto Callback
   private int FirstFilePos;                               // ditto Initialised position (after blank separator) for Recently Used Files
   private int mxCount;                                    // Populated with MRU_SIZE
   private StringCollection FileList;                      // Populated by Create

   private string m_filePath;
   private string m_section;

   public MostRecent(string filePath, string section, ToolStripMenuItem mnu, FileToLoad cb)
   {                                                       // Constructor: Called by Client on form_Load
      ClientMnu = mnu;                                     // Store Client-passed Menu Item
      Callback = cb;                                       // Store Client-passed Callback
      m_filePath = filePath;                               // Store Client-passed INI File Path
      m_section = section;                                 // Store Client-passed INI Section

      mxCount = MRU_SIZE;                                  // list length (pre initialised to 20 within class)
      // Every item already on the menu now is left alone; everything from this index on belongs to
      // this class and is rebuilt by UpdateMenu. With 3 fixed items, files start at index 3, so
      // fixed items must be added before construction.
      FirstFilePos = ClientMnu.DropDownItems.Count;        // Calculate Item array position after protective blank
      FileList = new StringCollection();                   // Initialise empty list

      int i;                                               // Read File names from INI file into FileList
      // Values longer than the buffer come back truncated by GetPrivateProfileString.
      int n = 1024;                                        // buffer length
      StringBuilder sb = new StringBuilder(n);             // call buffer allocation
      for (i = 1; i <= mxCount; i++)
      {                                                    // Read INI entries sequentially
         GetPrivateProfileString(section, "Item" + i.ToString(), "", sb, n, filePath);
         // A blank value ends the read, so any entries after a gap in ItemN keys are ignored.
         if (sb.ToString().Length <= 0) break;             // terminate on first empty entry
         FileList.Add(sb.ToString());                      // build local stringCollection
      }
      UpdateMenu();                                        // Display Initial List
   } // MostRecent

   public void SaveList()
   {                                                       // _Call on Application Unload
      for (int i = 1; i <= mxCount; i++)                   // write sequential FileList entries back to INI
      {
         // Slots past the list are written blank so older entries do not come back on the next
         // load.
         if (i <= FileList.Count)
            WritePrivateProfileString(m_section, "Item" + i.ToString(), FileList[i-1], m_filePath);
         else
            WritePrivateProfileString(m_section, "Item" + i.ToString(), "", m_filePath);
      }
   } // SaveList

   public bool Exists(string filePath)
   {                                                       // Duplication Check
      for (int i = 0; i < FileList.Count; i++)             // walk list
      {
         if (String.Compare(FileList[i], filePath, true) == 0) 
            return true;                                   // filePath duplicatioon
      }
      return false;
   } // Exists

   public void Remove(string filePath)
   {                                                       // Remove Entry from list: _Call if file cannot be opened
      // Only the last matching entry is removed; Add keeps the list free of case-insensitive
      // duplicates, so there is at most one.
      for (int i = FileList.Count - 1; i >= 0; i--)        // walk list
      {
         if (String.Compare(FileList[i], filePath, true) == 0)
         {
            FileList.RemoveAt(i);                          // remove entry
            break;
         }
      }
      TrimList();                                          // Remove excess Entries
      UpdateMenu();                                        // update display
   } // Remove

   public void Add(string filePath)
   {                                                       // Add Entry to list: _Call after successful Open
      FileList.Insert(0, filePath);                        // insert at 0 shuffling down existing (which it was just opened)
      // Walking backwards keeps lower indices valid after RemoveAt. Each entry is compared with
      // those above it, so the new path at index 0 stays and its older copy goes. Comparison
      // ignores case.
      for (int i = FileList.Count - 1; i > 0; i--)
      {                                                    // check for duplication
         for (int j = 0; j < i; j++)
         {                                                 // walk list
            if (String.Compare(FileList[i], FileList[j], true) == 0)
            {                                              // duplication encountered: old entry to be removed
               FileList.RemoveAt(i);
               break;
            }
         }
      }
      TrimList();                                          // Remove excess Entries
      UpdateMenu();                                        // update display
   } // Add

   private void UpdateMenu()
   {                                                       // (1) Display on Menu Item
      int i;                                               // loop counter
      // Removing from the end keeps the remaining indices stable during the loop.
      for (i = ClientMnu.DropDownItems.Count - 1; i >= FirstFilePos; i--)
      {                                                    // remove previous file entries
         ClientMnu.DropDownItems.RemoveAt(i);
      }
      for (i = 0; i < FileList.Count; i++)
      {                                                    // build MRU item list
         ToolStripMenuItem mi = new ToolStripMenuItem();   // create ToolStripMenuItem 
         mi.Text = FileList[i];                            // set menu to FilePath
         mi.Click += new EventHandler(mnuItm_Click);       // set Click Handler
         ClientMnu.DropDownItems.Add(mi);                  // add to Bottom edit Menu
      }
      // The whole menu is disabled while the list is empty, fixed items included.
      ClientMnu.Enabled = FileList.Count > 0;              // disbale if no MRE File
   } // UpdateMenu

   private void TrimList()
   {                                                       // (2) Remove anything over limit
      // Drops entries from the end until Count is mxCount; with 21 entries only index 20 is
      // removed.
      for (int i = FileList.Count - 1; i > mxCount - 1; i--)
      {
         FileList.RemoveAt(i);
      }
   } // TrimList

   private void mnuItm_Click(Object sender, EventArgs e)
   {                                                       // Selection, clientMnu callback
      ToolStripMenuItem mi = (ToolStripMenuItem) sender;   // originator
      // The menu index minus FirstFilePos gives the list index: the item at index 5 with
      // FirstFilePos 3 opens FileList[2]. The range check skips items outside the managed block.
      int pos = ClientMnu.DropDownItems.IndexOf(mi) - FirstFilePos;
      if (pos >= 0 && pos < FileList.Count)
      {
         Callback(FileList[pos]);                          // open
      }      
   } // mnuItm_Click
   } // MostRecent Class
} // namespace
