/*
 * Loads a cartridge compilation XML file into the ZXC4 editor and handles the editor's menu,
 * start-up, Programmer and sorting commands. LoadConfiguration checks the root, version, target
 * computer and PCB, then the title, start-up mode and Programmer option, and passes the document
 * to LoadPrograms. LoadPrograms sends each <program> element through ProcessProgramTags, which
 * resolves the file path (VerifyFilePath, PromptUser and m_remapper), checks the type, inserts the
 * file, applies its optional tags and recomputes PROM space. m_files, lstFiles and m_prom are
 * shared by all of these, and the combo and sort handlers put back the previous setting whenever
 * UpdatePromDetails reports the PROM full.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using System.IO;
using System.Xml.XPath;
using System.Media;
using CartridgeCreator.Common;

namespace CartridgeCreator.ZXC4 {
    public partial class ZXC4CartridgeCreator : UserControl, TargetPCB{
        /// <summary>
        /// errorDetails starts as the generic corrupt-file text, and each specific reason is
        /// appended to it after " - ". When the target or PCB differs and the user agrees to
        /// switch, the main form reloads the same file for the other type. This call then returns
        /// STATUS_OTHER_COMPUTER or STATUS_OTHER_PCB so the caller stops working on the current
        /// load.
        /// </summary>
        private Status LoadConfiguration(String filePath, out String errorDetails){
            errorDetails = "Compilation file is corrupt.";

            XmlNode node;
            String text;

            // load the XML file
            XmlDocument doc = new XmlDocument();
            // A missing directory or a missing file gives STATUS_FILE_NOT_FOUND with its own
            // message. Any other load exception, including malformed XML, gives
            // STATUS_INVALID_FILE and keeps the corrupt-file message.
            try{
                doc.Load(filePath);
            }catch(DirectoryNotFoundException){
                errorDetails = "Compilation file not found:";
                return Status.STATUS_FILE_NOT_FOUND;
            }catch(FileNotFoundException){
                errorDetails = "Compilation file not found:";
                return Status.STATUS_FILE_NOT_FOUND;
            }catch(Exception){
                return Status.STATUS_INVALID_FILE;
            }

            XmlElement root = doc.DocumentElement;

            if(root.Name != "cartridge"){
                errorDetails += " - <cartridge> tag not found.";
                return Status.STATUS_INVALID_FILE;
            }

            // GetNode returns null both when the tag is absent and when it occurs more than once,
            // so a duplicated <version> is also reported as not found.
            node = GetNode("version", root);
            if(node == null){
                errorDetails += " - <version> tag not found.";
                return Status.STATUS_INVALID_FILE;
            }

            // Only the value "1" is accepted, compared after trimming whitespace.
            if(node.InnerText.Trim() != "1"){
                errorDetails = "Compilation version not supported.";
                return Status.STATUS_UNSUPPORTED_VERSION;
            }

            node = GetNode("target", root);
            // A file without a <target> tag is treated as a "Spectrum" compilation.
            text = (node == null) ? "Spectrum" : node.InnerText.Trim();

            if (text != m_computer){
                // unsupported computer
                String target = text;

                // For example, a target of "16K" is shown as "16K ROM" in the prompt, while
                // "Spectrum" is shown unchanged.
                if(target.EndsWith("K")){
                    target += " ROM";
                }

                DialogResult result = MessageBox.Show("The compilation file is for the " + target + ".\n\nDo you wish to switch to that computer type?", "Cartridge Creator", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if(result == DialogResult.Yes){
                    // The target is set before the reload so that LoadConfigFileForPCB runs for
                    // the new computer, with the current m_pcb kept.
                    m_mainForm.Target = text;
                    m_mainForm.LoadConfigFileForPCB(filePath, m_pcb);
                    return Status.STATUS_OTHER_COMPUTER;
                }else{
                    return Status.STATUS_CANCEL;
                }
            }

            m_mainForm.Target = text;

            node = GetNode("pcb", root);
            if(node == null){
                errorDetails += " - <pcb> tag not found.";
                return Status.STATUS_INVALID_FILE;
            }

            text = node.InnerText.Trim();

            if (text != m_pcb){
                // unsupported cartridge
                DialogResult result = MessageBox.Show("The compilation file is for the " + text + ".\n\nDo you wish to switch to that ROM cartridge type?", "Cartridge Creator", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if(result == DialogResult.Yes){
                    // For a PCB mismatch the target is left as it is, and the file is reloaded for
                    // the PCB named in the file.
                    m_mainForm.LoadConfigFileForPCB(filePath, text);
                    return Status.STATUS_OTHER_PCB;
                }else{
                    return Status.STATUS_CANCEL;
                }
            }

            node = GetNode("cartridgeTitle", root);
            if(node == null){
                errorDetails += " - <cartridgeTitle> tag not found.";
                return Status.STATUS_INVALID_FILE;
            }

            text = node.InnerText.Trim();
            // The title must be 1 to 32 characters after trimming. A 33-character title or one
            // made only of spaces is rejected.
            if(text.Length == 0 || text.Length > 32){
                errorDetails += " - Invalid cartridge title length.";
                return Status.STATUS_INVALID_FILE;
            }

            tbxCartridgeTitle.Text = text;

            node = GetNode("startup", root);
            if(node == null){
                errorDetails += " - <startup> tag not found.";
                return Status.STATUS_INVALID_FILE;
            }

            text = node.InnerText.Trim();
            // The comparison is case-sensitive, so "auto" or "menu" is rejected.
            if(text != "Auto" && text != "Menu"){
                errorDetails += " - Invalid start-up type.";
                return Status.STATUS_INVALID_FILE;
            }

            cbxStartup.Text = text;

            node = GetNode("includeProgrammer", root);
            if(node == null){
                errorDetails += " - <includeProgrammer> tag not found.";
                return Status.STATUS_INVALID_FILE;
            }

            text = node.InnerText.Trim();
            // Four values are accepted, and "Yes" is stored as "Hidden". The combo is therefore
            // only ever given "No", "Hidden" or "In Menu".
            if(text != "Yes" && text != "No" && text != "Hidden" && text != "In Menu"){
                errorDetails += " - Invalid Programmer option.";
                return Status.STATUS_INVALID_FILE;
            }else{
                // ensure we can handle an old compilation file
                if(text == "Yes"){
                    text = "Hidden";
                }
            }

            // If setting Text raises SelectedIndexChanged, cbxIncludeFlash_SelectedIndexChanged
            // sees Enabled as false and skips its warning prompt. The combo is re-enabled only
            // when m_flashAvailable is true.
            cbxIncludeFlash.Enabled = false;
            cbxIncludeFlash.Text = text;
            cbxIncludeFlash.Enabled = m_flashAvailable;

            // Program entries are read only after every header setting has been accepted.
            // errorDetails is passed by reference so program errors extend the same message.
            return LoadPrograms(doc, filePath, ref errorDetails);
        }

        /// <summary>
        /// The remapper and both missing-file flags are reset first, so folder replacements and a
        /// "skip all" choice from an earlier load do not carry over. Programs are handled in
        /// document order. STATUS_OK and STATUS_IGNORE move on to the next program, and any other
        /// status ends the load at once and is returned.
        /// </summary>
        private Status LoadPrograms(XmlDocument xmlDocument, String filePath, ref String errorDetails){
            m_remapper.Clear();

            m_searchSelectedFolderForOtherMissingFiles = false;
            m_skipAllMissingFiles = false;

            XmlNodeList nodeList;
            // GetElementsByTagName searches the whole document, so <program> elements are found at
            // any depth.
            nodeList = xmlDocument.GetElementsByTagName("program");

            foreach(XmlNode programNode in nodeList){
                XmlNodeList programNodes = programNode.ChildNodes;
                XmlAttributeCollection attributes = programNode.Attributes;

                // verify the id is present
                if(attributes.Count != 1 || attributes[0].Name != "id"){
                    errorDetails = "Compilation file not found - Invalid ID.";
                    return Status.STATUS_INVALID_FILE;
                }

                // verify the id is as expected
                try{
                    // The value is only checked, never stored. It must parse as an unsigned 16-bit
                    // number, 0 to 65535. "70000" overflows and "abc" fails to parse, and both
                    // reject the file.
                    Convert.ToUInt16(attributes[0].Value);
                }catch{
                    errorDetails = "Compilation file not found - Invalid ID.";
                    return Status.STATUS_INVALID_FILE;
                }

                // Relative program paths are resolved against the folder that holds the
                // compilation file.
                Status status = ProcessProgramTags(programNodes, Path.GetDirectoryName(filePath), ref errorDetails);
                if(status == Status.STATUS_OK || status == Status.STATUS_IGNORE){
                    continue;
                }

                return status;
            }

            // program can fit on the PROM, so we now generate it
            foreach(FileProgram file in m_files){
                if(file.Type == FileProgram.FileType.TYPE_ZX80){
                    ((FileZX80)file).GenerateFile(m_prom.CountVisibleFiles(m_files) > 1);
                }else if(file.Type == FileProgram.FileType.TYPE_ZX81){
                    ((FileZX81)file).GenerateFile(m_prom.CountVisibleFiles(m_files) > 1);
                }
            }

            UpdatePromDetails();

            UpdateProgramCount();

            // On the Spectrum, a ZX80 or ZX81 entry whose recorded EmulatorRequired differs from
            // its emulator's Description is removed and inserted again with the recorded
            // requirement. RemoveFile works on the list selection, which is why the item is
            // selected first. Any failure on reinsertion is reported as STATUS_INVALID_FILE.
            for(int count = 0; count < lstFiles.Items.Count; count++){
                FileProgram file = (FileProgram)lstFiles.Items[count].Tag;

                if(m_computer == "Spectrum" && ((file.Type == FileProgram.FileType.TYPE_ZX80 && file.EmulatorRequired != ((FileZX80)file).Emulator.Description)
                   || (file.Type == FileProgram.FileType.TYPE_ZX81 && file.EmulatorRequired != ((FileZX81)file).Emulator.Description))){

                    FileProgram newFile;
                    // refresh files with unnecessary emulator requirements
                    lstFiles.SelectedItems.Clear();
                    lstFiles.Items[count].Selected = true;
                    RemoveFile(false);
                    Status status = InsertFileIntoMenu(file.FilePath, false, out newFile, file, file.EmulatorRequired, true);

                    if(status != Status.STATUS_OK){
                        return Status.STATUS_INVALID_FILE;
                    }
                }
            }

            return Status.STATUS_OK;
        }

        /// <summary>
        /// The first two child elements must be &lt;filePath&gt; and then &lt;type&gt;, in that
        /// order. Any children after them are optional, may come in any order and are applied to
        /// the inserted file.
        /// </summary>
        private Status ProcessProgramTags(XmlNodeList programNodes, String compilationDirectory, ref String errorDetails){
            // An element with fewer than two children cannot hold both required tags.
            if(programNodes.Count < 2){
                errorDetails += " - Insufficient tags found.";
                return Status.STATUS_INVALID_FILE;
            }

            String type;
            
            String tag = programNodes[0].Name;
            if(tag != "filePath"){
                errorDetails += " - <filePath> tag not found.";
                return Status.STATUS_INVALID_FILE;
            }
            string filePath = programNodes[0].InnerText.Trim();

            // VerifyFilePath may rewrite filePath to a full, remapped or browsed path. Its non-OK
            // statuses are passed up unchanged, so a skipped file (STATUS_IGNORE) lets
            // LoadPrograms carry on, while STATUS_ABORT stops it.
            Status status = VerifyFilePath(ref filePath, compilationDirectory);
            if(status != Status.STATUS_OK){
                return status;
            }

            tag = programNodes[1].Name;
            if(tag != "type"){
                errorDetails += " - <type> tag not found.";
                return Status.STATUS_INVALID_FILE;
            }

            type = programNodes[1].InnerText.Trim();
            // The user can skip an unsupported file (STATUS_IGNORE) or stop the whole load
            // (STATUS_ABORT).
            if(TypeMismatch(type, filePath)){
                String fileName = Path.GetFileName(filePath);

                DialogResult result = MessageBox.Show("The following file is not supported by this computer: " + fileName + "\n\nContinue with remaining files?", "Cartridge Creator", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);

                if(result == DialogResult.No){
                    return Status.STATUS_ABORT;
                }
                
                return Status.STATUS_IGNORE;
            }

            lstFiles.SelectedItems.Clear();
            // This count is compared after insertion. A growth of two entries means something was
            // added together with the program, and that extra entry must also be removed if the
            // PROM turns out to be full.
            int initialEntries = m_files.Count;
            FileProgram file;
            status = InsertFile(filePath, true, out file, false, true, null, "", false, false);
            // STATUS_ABORT and STATUS_FULL are passed up unchanged. Every other failure from
            // InsertFile is reported as an invalid compilation file.
            if(status == Status.STATUS_ABORT || status == Status.STATUS_FULL){
                return status;
            }else if(status != Status.STATUS_OK){
                return Status.STATUS_INVALID_FILE;
            }

            // The loop does nothing when InsertFile returned no file. Any tag not listed below
            // rejects the whole compilation file.
            for(int count = 2; file != null && count < programNodes.Count; count++){
                tag = programNodes[count].Name;
                string value = programNodes[count].InnerText.Trim();

                switch(tag){
                    case "title":
                        file.Title = value;
                        break;

                    case "publisher":
                        file.Publisher = value;
                        break;

                    case "year":
                        file.Year = value;
                        break;

                    case "reference":
                        file.Reference = value;
                        break;

                    case "ram":
                        file.RAMSize = value;
                        break;

                    // Convert.ToBoolean accepts "true" or "false" in any letter case and throws on
                    // any other text, which rejects the file.
                    case "spectrum128PagingLocked":
                        try{
                            file.Spectrum128PagingLocked = Convert.ToBoolean(value);
                        }catch{
                            return Status.STATUS_INVALID_FILE;
                        }

                        break;

                    case "cartridgePagingLocked":
                        try{
                            file.CartridgePagingLocked = Convert.ToBoolean(value);
                        }catch{
                            errorDetails += " - Invalid cartridge paging setting.";
                            return Status.STATUS_INVALID_FILE;
                        }

                        break;

                    case "autorunLineNumber":
                        file.AutoRunLineNumber = value;
                        break;

                    case "emulatorRequired":
                        file.EmulatorRequired = value;
                        break;

                    // The value is passed through as text. An exception from the VisibleInMenu
                    // setter is turned into an invalid-file result.
                    case "visibleInMenu":
                        try{
                            file.VisibleInMenu = value;
                        }catch{
                            errorDetails += " - Invalid visibility setting.";
                            return Status.STATUS_INVALID_FILE;
                        }

                        break;

                    case "pause":
                        try{
                            file.Pause = Convert.ToBoolean(value);
                        }catch{
                            errorDetails += " - Invalid pause value.";
                            return Status.STATUS_INVALID_FILE;
                        }

                        break;

                    case "colourFile":
                    case "charactersFile":
                        string loadError;
                        // An empty value means no data file. A non-empty path is resolved against
                        // the compilation folder, and the tag name selects colour data (true) or
                        // character data (false).
                        if(value != "" && !LoadDataFile(file, tag == "colourFile", FilePathHelper.GetFullFilePath(value, compilationDirectory), out loadError)){
                            errorDetails += " - " + loadError;
                            return Status.STATUS_INVALID_FILE;
                        }

                        break;

                    default:
                        errorDetails += " - Unsupported tag found: " + tag;
                        return Status.STATUS_INVALID_FILE;
                }
            }

            // PROM space is recomputed only after the optional tags are applied, because settings
            // such as the data files are set on the file at that point.
            PROM.Status promStatus = UpdatePromDetails();

            // For ZX80 and ZX81 programs, the emulator entry is passed to RevertFile so it can be
            // dealt with together with the program. For other types it stays null.
            if(promStatus == PROM.Status.STATUS_FULL){
                // the file is still in the list so fix the prom status
                FileROMImage emulator = null;
                if(file.Type == FileProgram.FileType.TYPE_ZX80){
                    emulator = ((FileZX80)file).Emulator;
                }else if(file.Type == FileProgram.FileType.TYPE_ZX81){
                    emulator = ((FileZX81)file).Emulator;
                }

                bool extraToRemove = (m_files.Count == initialEntries + 2);

                return RevertFile(promStatus, true, file, extraToRemove, emulator);
            }else{
                UpdateProgramEntry();

                // check for maximum file count
                // not visible in the menu are treated as one
                uint visibleFiles = m_prom.CountVisibleFiles(m_files);
                // Programs that are not visible in the menu count as one entry toward
                // m_maxPrograms. The error message depends on m_menuAvailable, and STATUS_FULL
                // ends the load in LoadPrograms.
                if(visibleFiles > m_maxPrograms){
                    // too many files
                    if(m_menuAvailable){
                        MessageBox.Show("The cartridge menu can support a maximum of " + m_maxPrograms.ToString() + " programs.", "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }else{
                        MessageBox.Show("There is no menu code available and therefore the cartridge can only support a single program.", "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    return Status.STATUS_FULL;
                }
            }

            return Status.STATUS_OK;
        }

        /// <summary>
        /// An empty path gives STATUS_FILE_NOT_FOUND straight away. Otherwise the path is resolved,
        /// and a missing file is either skipped silently when "skip all" was chosen earlier, or
        /// tried through m_remapper and then offered to the user. Each branch where the stored path
        /// cannot be used as written clears m_ignoreDirtyFlag and calls ConfigurationChanged.
        /// </summary>
        private Status VerifyFilePath(ref string filePath, string compilationDirectory){
            Status status = Status.STATUS_OK;

            if(filePath.Equals("")){
                m_ignoreDirtyFlag = false;
                ConfigurationChanged();

                status = Status.STATUS_FILE_NOT_FOUND;
            }else{
                string originalFilePath = filePath;

                filePath = FilePathHelper.GetFullFilePath(filePath, compilationDirectory);

                if(!File.Exists(filePath) && m_skipAllMissingFiles){
                    m_ignoreDirtyFlag = false;
                    ConfigurationChanged();
                    status = Status.STATUS_IGNORE;
                }else{
                    if(!File.Exists(filePath)){
                        m_ignoreDirtyFlag = false;
                        ConfigurationChanged();
                        // Remap applies the folder replacements that PromptUser records when the
                        // user asks to search the chosen folder for other missing files.
                        filePath = m_remapper.Remap(filePath);
                    }

                    if(!File.Exists(filePath)){
                        m_ignoreDirtyFlag = false;
                        ConfigurationChanged();
                        // The prompt shows the path as written in the compilation file, not the
                        // resolved one. The loop repeats while PromptUser returns
                        // STATUS_FILE_NOT_FOUND, which happens when the browse dialog is
                        // cancelled, so the missing-file dialog is shown again.
                        filePath = originalFilePath;

                        do{
                            status = PromptUser(ref filePath);
                        } while(status == Status.STATUS_FILE_NOT_FOUND);
                    }
                }
            }

            // The selection is cleared on any failure, and the selection handler is then called
            // directly with null arguments to update the details shown.
            if(status != Status.STATUS_OK){
                lstFiles.SelectedIndices.Clear();
            }

            // if there are any active programs, focus (hence highlight) the first one before reporting the error
            lstFiles_SelectedIndexChanged(null, null);

            if(status != Status.STATUS_OK){
                // The control is repainted before the caller reports the problem.
                Refresh();
            }

            return status;
        }

        /// <summary>
        /// Abort stops the load, and Ignore skips only this file. No skips this file and sets
        /// m_skipAllMissingFiles so later missing files are skipped without a prompt. Retry opens
        /// the browse dialog. Any other result returns STATUS_OK with filePath unchanged.
        /// </summary>
        private Status PromptUser(ref string filePath){
            using FileNotFoundDialog dialog = new FileNotFoundDialog();
            dialog.Filename = filePath;
            dialog.SkipEnabled = true;
            dialog.SearchSelectedFolderForOtherMissingFiles = m_searchSelectedFolderForOtherMissingFiles;

            DialogResult result = dialog.ShowDialog();

            switch(result){
                case DialogResult.Abort:
                    return Status.STATUS_ABORT;

                case DialogResult.Ignore:
                    return Status.STATUS_IGNORE;

                case DialogResult.No:
                    m_skipAllMissingFiles = true;
                    return Status.STATUS_IGNORE;

                case DialogResult.Retry:
                    // The browser opens in the missing file's folder with its name and extension
                    // filled in.
                    browseFileDialog.InitialDirectory = Path.GetDirectoryName(filePath);
                    browseFileDialog.FileName = Path.GetFileName(filePath);
                    browseFileDialog.DefaultExt = Path.GetExtension(filePath);
                    browseFileDialog.CheckPathExists = true;
                    browseFileDialog.CheckFileExists = true;

                    bool match = false;

                    do{
                        DialogResult userResult = browseFileDialog.ShowDialog();

                        // The dialog's "search selected folder" choice is read after each browse,
                        // so its latest state is kept for the next missing file.
                        m_searchSelectedFolderForOtherMissingFiles = dialog.SearchSelectedFolderForOtherMissingFiles;

                        if(userResult != DialogResult.OK){
                            return Status.STATUS_FILE_NOT_FOUND;
                        }

                        // The chosen file must have the same name, ignoring letter case. For
                        // example, GAME.P matches game.p, while game2.p is refused and the browser
                        // opens again. Cancelling returns STATUS_FILE_NOT_FOUND, which sends
                        // VerifyFilePath back to the missing-file dialog.
                        match = Path.GetFileName(filePath).ToLower() == Path.GetFileName(browseFileDialog.FileName).ToLower();

                        if(!match){
                            MessageBox.Show("The selected file does not have the required file name.", "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }

                    } while(!match);

                    // A replacement is recorded only when the search option is on. Later missing
                    // files are then resolved through Remap before any prompt appears.
                    if(m_searchSelectedFolderForOtherMissingFiles){
                        m_remapper.AddReplacement(filePath, browseFileDialog.FileName);
                    }

                    filePath = browseFileDialog.FileName;

                    break;
            }

            return Status.STATUS_OK;
        }

        /// <summary>
        /// The search covers all descendants of the element, not just its direct children. Zero
        /// matches and several matches both give null.
        /// </summary>
        private XmlNode GetNode(String tag, XmlElement element){
            XmlNodeList list = element.GetElementsByTagName(tag);

            if(list.Count != 1){
                return null;
            }

            return list[0];
        }

        /// <summary>
        /// Returns true for an unknown type name, an extension that does not fit the type, or a
        /// type this computer does not take. Extensions are compared without regard to case.
        /// </summary>
        private bool TypeMismatch(String type, String filePath){
            // A file with no extension gives an empty string, which matches none of the cases and
            // so counts as a mismatch.
            String ext = Path.GetExtension(filePath).ToUpper();

            switch(type){
                case "TYPE_ROM":
                    if(ext != ".ROM" && ext != ".BIN"){
                        return true;
                    }

                    break;

                case "TYPE_SNAPSHOT_SNA":
                    if(ext != ".SNA"){
                        return true;
                    }

                    break;

                case "TYPE_SNAPSHOT_Z80":
                    if(ext != ".Z80"){
                        return true;
                    }

                    break;

                case "TYPE_SNAPSHOT_SZX":
                    if(ext != ".SZX"){
                        return true;
                    }

                    break;

                case "TYPE_ZX80":
                    if(ext != ".O" && ext != ".P80" && ext != ".80"){
                        return true;
                    }

                    break;

                case "TYPE_ZX81":
                    if(ext != ".P" && ext != ".P81" && ext != ".81"){
                        return true;
                    }

                    break;

                default:
                    return true;
            }

            // Only the six names handled above reach this line, and each is parsed by name into
            // the FileType member it spells. ComputerTakes then decides whether the current
            // computer accepts that type.
            return !ComputerTakes((FileProgram.FileType)Enum.Parse(typeof(FileProgram.FileType), type));
        }

        private void lstFiles_KeyDown(Object sender, KeyEventArgs e){
            // F2 moves to the title box and places the caret after the existing text, ready for
            // editing.
            if(e.KeyCode == Keys.F2){
                tbxTitle.Focus();
                tbxTitle.SelectionStart = tbxTitle.Text.Length;
            }
        }

        public void aboutToolStripMenuItem_Click(){
            // move focus to prevent text from being highlighted when hovering over text boxes
            lstFiles.Select();

            using CartridgeCreator.Resources.AboutBox box = new CartridgeCreator.Resources.AboutBox();
            box.ShowDialog();
        }

        public void helpToolStripButton_Click(){
            // move focus to prevent text from being highlighted when hovering over text boxes
            lstFiles.Select();
        }

        /// <summary>
        /// The control that opened the menu is looked up through SourceControl on the menu passed
        /// as sender.
        /// </summary>
        public void contextMenuStrip_Opening(Object sender){
            // change highlight colour to match the textbox
            ((ContextMenuStrip)sender).SourceControl.BackColor = SystemColors.Info;
        }

        public void contextMenuStrip_Closing(Object sender){
            // reset highlight colour to match the form background
            ((ContextMenuStrip)sender).SourceControl.BackColor = SystemColors.Window;

            // focus prevents disabled context menu items being highlighted
            ((ContextMenuStrip)sender).SourceControl.Focus();
        }

        public void cutTextContextMenuItem_Click(){
            // ActiveControl is cast directly to TextBox. With no selection, the whole text is
            // selected first, so Cut then takes the entire content. The toolbar and context
            // versions behave the same way.
            TextBox textBox = (TextBox)ActiveControl;

            if(textBox.SelectionLength == 0){
                textBox.SelectionStart = 0;
                textBox.SelectionLength = textBox.Text.Length;
            }

            textBox.Cut();
        }

        public void cutTextToolStripMenuItem_Click(){
            TextBox textBox = (TextBox)ActiveControl;

            if(textBox.SelectionLength == 0){
                textBox.SelectionStart = 0;
                textBox.SelectionLength = textBox.Text.Length;
            }

            textBox.Cut();
        }

        public void copyTextContextMenuItem_Click(){
            // As with cut, an empty selection is widened to the whole text before copying.
            TextBox textBox = (TextBox)ActiveControl;

            if(textBox.SelectionLength == 0){
                textBox.SelectionStart = 0;
                textBox.SelectionLength = textBox.Text.Length;
            }

            textBox.Copy();
        }

        public void copyTextToolStripMenuItem_Click(){
            TextBox textBox = (TextBox)ActiveControl;

            if(textBox.SelectionLength == 0){
                textBox.SelectionStart = 0;
                textBox.SelectionLength = textBox.Text.Length;
            }

            textBox.Copy();
        }

        public void pasteTextContextMenuItem_Click(){
            TextBox textBox = (TextBox)ActiveControl;

            textBox.Paste();
        }

        public void pasteTextToolStripMenuItem_Click(){
            TextBox textBox = (TextBox)ActiveControl;

            textBox.Paste();
        }

        public void deleteTextContextMenuItem_Click(){
            TextBox textBox = (TextBox)ActiveControl;

            // Delete clears the whole text, whatever the selection.
            textBox.Text = "";
        }

        public void deleteTextToolStripMenuItem_Click(){
            TextBox textBox = (TextBox)ActiveControl;

            textBox.Text = "";
        }

        public void undoTextContextMenuItem_Click(){
            TextBox textBox = (TextBox)ActiveControl;

            textBox.Undo();
        }

        public void undoTextToolStripMenuItem_Click(){
            TextBox textBox = (TextBox)ActiveControl;

            textBox.Undo();
        }

        #region Startup

        private void cbxMemoryType_Enter(object sender, EventArgs e){

        }

        private void cbxMemoryType_Leave(object sender, EventArgs e){
            
        }

        private void cbxMemoryType_SelectedIndexChanged(object sender, EventArgs e){
            
        }

        private void cbxIncludeFlash_Enter(object sender, EventArgs e){
            // The current value is saved when the combo gains focus, so a declined or oversized
            // change can be rolled back to it.
            m_editedIncludeFlashText = cbxIncludeFlash.Text;
            cbxIncludeFlash.BackColor = SystemColors.Info;
        }

        private void cbxIncludeFlash_Leave(object sender, EventArgs e){
            cbxIncludeFlash.BackColor = SystemColors.Window;
        }

        /// <summary>
        /// Any value other than "No" includes the Programmer. The warning appears only when the
        /// combo is enabled and the utility is currently included. Declining restores the saved
        /// text, which may raise this event again, but with that text no warning is shown. If the
        /// PROM is then full, both PROM flags are rebuilt from the restored text and space is
        /// recomputed. The saved text is updated at the end so the next rollback uses the value
        /// just accepted.
        /// </summary>
        private void cbxIncludeFlash_SelectedIndexChanged(object sender, EventArgs e){
            bool included = cbxIncludeFlash.Text != "No";

            if(cbxIncludeFlash.Enabled && !included && m_prom.IncludeFlashUtility){
                DialogResult result = MessageBox.Show("It is recommended to include the Programmer utility so that it can quickly and easily accessed in the future in order to reprogram the cartridge. You should only exclude it if you really need the space it would free up.\n\nAre you sure you wish to exclude the Programmer utility?", "Cartridge Creator", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if(result == DialogResult.No){
                    cbxIncludeFlash.Text = m_editedIncludeFlashText;
                    return;
                }
            }

            m_prom.IncludeFlashUtility = included;
            // "Hidden" includes the utility without showing it in the menu, while "In Menu" also
            // lists it.
            m_prom.ShowFlashUtilityInMenu = (cbxIncludeFlash.Text == "In Menu");

            PROM.Status status = UpdatePromDetails();

            if(status == PROM.Status.STATUS_FULL){
                MessageBox.Show("Not enough free space to include the Programmer utility.", "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                cbxIncludeFlash.Text = m_editedIncludeFlashText;

                m_prom.IncludeFlashUtility = (cbxIncludeFlash.Text != "No");
                m_prom.ShowFlashUtilityInMenu = (cbxIncludeFlash.Text == "In Menu");

                UpdatePromDetails();
            }else{
                ConfigurationChanged();
            }

            UpdateDisplay();
            UpdateOptions();

            m_editedIncludeFlashText = cbxIncludeFlash.Text;
        }

        private void cbxStartup_SelectedIndexChanged(object sender, EventArgs e){
            // The PROM is recomputed for the new start-up choice. When it no longer fits, the text
            // saved on entry is restored and space is recomputed again. Only a change that fits
            // marks the configuration changed.
            PROM.Status status = UpdatePromDetails();

            if(status == PROM.Status.STATUS_FULL){
                MessageBox.Show("Not enough free space to insert a menu." + FreeUpSpaceMsg(), "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);
                cbxStartup.Text = m_editedText;
                UpdatePromDetails();
            }else{
                ConfigurationChanged();
            }

            UpdateDisplay();
        }

        private void cbxStartup_Enter(object sender, EventArgs e){
            m_editedText = cbxStartup.Text;
            cbxStartup.BackColor = SystemColors.Info;
        }

        private void cbxStartup_Leave(object sender, EventArgs e){
            cbxStartup.BackColor = SystemColors.Window;
        }

        #endregion

        #region files

        /// <summary>
        /// The details shown are for the first selected item only, or for none when nothing is
        /// selected. Both UpdateProgramDetails and HighlightFiles receive null in that case.
        /// </summary>
        private void UpdateDisplay(){
            FileProgram file = null;

            // ensure sizes shown relate to current net size (e.g., zipping an emulator or adding a Programmer does not re-pack it)
            RefreshProgramSizes();

            ListView.SelectedIndexCollection selected = lstFiles.SelectedIndices;

            if(selected.Count != 0){
                int index = selected[0];
                ListViewItem item = lstFiles.Items[index];
                file = (FileProgram)item.Tag;
            }

            UpdateProgramDetails(file);
            HighlightFiles(file);
        }

        /// <summary>
        /// Only the sorter's column and order are saved, not the item order itself. After the list
        /// is sorted, m_files is rebuilt to match it, and the PROM layout is checked. If the layout
        /// does not fit, the saved settings are applied and the list is sorted again, with a second
        /// check.
        /// </summary>
        private void SortEntries(SortOrder sortOrder, int columnIndex){
            // backup original settings
            ListViewColumnSorter oldSettings = new ListViewColumnSorter();
            oldSettings.SortColumn = lvwColumnSorter.SortColumn;
            oldSettings.Order = lvwColumnSorter.Order;

            // sort ListView based on chosen criteria
            lvwColumnSorter.Order = sortOrder;
            lvwColumnSorter.SortColumn = columnIndex;
            lstFiles.Sort();
            EnsureSelectedItemVisible();
            // m_files has to follow the displayed order before UpdatePromDetails runs, because the
            // PROM check works from m_files.
            ReOrderFilesList();

            // check the resulting Master PROM for size issues
            PROM.Status status = UpdatePromDetails();

            // sorting failed due to size?
            if(status == PROM.Status.STATUS_FULL){
                MessageBox.Show("Not enough space to order the files based on ascending title.", "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);

                // restore previous settings
                lvwColumnSorter.Order = oldSettings.Order;
                lvwColumnSorter.SortColumn = oldSettings.SortColumn;
                lstFiles.Sort();
                EnsureSelectedItemVisible();
                ReOrderFilesList();

                // check PROM still fits to make sure these settings fit in memory (as would be the case if these settings were generated using this app)
                status = UpdatePromDetails();

                if(status == PROM.Status.STATUS_FULL){
                    // should never get here
                    MessageBox.Show("Unable to restore the previous ordering. There is not enough space for the current ordering. Try to re-sort using a different field.", "Cartridge Creator", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return;
                }
            }

            // The sorter is left with no order once the sort is done. Any further ordering comes
            // only from another explicit sort command.
            lvwColumnSorter.Order = SortOrder.None;

            // rest of data has been updated in the sorting methods
            ConfigurationChanged();

            UpdateDisplay();
        }

        /// <summary>
        /// m_files is emptied and refilled from each list item's Tag, so its order matches the
        /// displayed rows one for one.
        /// </summary>
        private void ReOrderFilesList(){
            m_files.Clear();

            for(int count = 0; count < lstFiles.Items.Count; count++){
                FileProgram file = (FileProgram)lstFiles.Items[count].Tag;
                m_files.Add(file);
            }
        }

        /// <summary>
        /// Each toolbar sort command passes a fixed direction and column to SortEntries. The
        /// Descending variants follow the same pattern below.
        /// </summary>
        public void ascTitleToolStripMenuItem_Click(){
            SortEntries(SortOrder.Ascending, COLUMN_TITLE);
        }

        public void ascProgramTypeToolStripMenuItem_Click(){
            SortEntries(SortOrder.Ascending, COLUMN_TYPE);
        }

        public void ascRAMToolStripMenuItem_Click(){
            SortEntries(SortOrder.Ascending, COLUMN_RAM);
        }

        public void ascPublisherToolStripMenuItem_Click(){
            SortEntries(SortOrder.Ascending, COLUMN_PUBLISHER);
        }

        public void ascYearToolStripMenuItem_Click(){
            SortEntries(SortOrder.Ascending, COLUMN_YEAR);
        }

        public void ascReferenceToolStripMenuItem_Click(){
            SortEntries(SortOrder.Ascending, COLUMN_REFERENCE);
        }

        public void dscTitleToolStripMenuItem_Click(){
            SortEntries(SortOrder.Descending, COLUMN_TITLE);
        }

        public void dscProgramTypeToolStripMenuItem_Click(){
            SortEntries(SortOrder.Descending, COLUMN_TYPE);
        }

        public void dscRAMToolStripMenuItem_Click(){
            SortEntries(SortOrder.Descending, COLUMN_RAM);
        }

        public void dscPublisherToolStripMenuItem_Click(){
            SortEntries(SortOrder.Descending, COLUMN_PUBLISHER);
        }

        public void dscYearToolStripMenuItem_Click(){
            SortEntries(SortOrder.Descending, COLUMN_YEAR);
        }

        public void dscReferenceToolStripMenuItem_Click(){
            SortEntries(SortOrder.Descending, COLUMN_REFERENCE);
        }

        // moving focus to the ListView prevents the sorting not working when selected via the context menu
        public void titleToolStripMenuItem_Click(){
            // The context-menu sort commands focus the list before sorting. The "1" variants sort
            // in descending order.
            lstFiles.Focus();
            SortEntries(SortOrder.Ascending, COLUMN_TITLE);
        }

        public void programTypeToolStripMenuItem_Click(){
            lstFiles.Focus();
            SortEntries(SortOrder.Ascending, COLUMN_TYPE);
        }

        public void RAMToolStripMenuItem_Click(){
            lstFiles.Focus();
            SortEntries(SortOrder.Ascending, COLUMN_RAM);
        }

        public void publisherToolStripMenuItem_Click(){
            lstFiles.Focus();
            SortEntries(SortOrder.Ascending, COLUMN_PUBLISHER);
        }

        public void referenceToolStripMenuItem_Click(){
            lstFiles.Focus();
            SortEntries(SortOrder.Ascending, COLUMN_REFERENCE);
        }

        public void yearToolStripMenuItem_Click(){
            lstFiles.Focus();
            SortEntries(SortOrder.Ascending, COLUMN_YEAR);
        }

        public void titleToolStripMenuItem1_Click(){
            lstFiles.Focus();
            SortEntries(SortOrder.Descending, COLUMN_TITLE);
        }

        public void programTypeToolStripMenuItem1_Click(){
            lstFiles.Focus();
            SortEntries(SortOrder.Descending, COLUMN_TYPE);
        }

        public void RAMToolStripMenuItem1_Click(){
            lstFiles.Focus();
            SortEntries(SortOrder.Descending, COLUMN_RAM);
        }

        #endregion
    }
}
