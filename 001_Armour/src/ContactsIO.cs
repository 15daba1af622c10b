/*
 * Turns contacts into vCard 3.0 text and back, and moves that text between the contact store, a
 * chosen file, the default mail program or an upload to a chat. Import parses the file with Read,
 * drops invalid identities and the user's own, asks DuplicateContactsWindow how to treat existing
 * contacts, then adds new ones or merges with CopyFields. Export builds the text once with Write
 * and then branches on the destination. The Armour identity travels in two custom properties, and
 * Read drops any card that lacks either of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;

using Armour.Core;
using File = System.IO.File;

namespace Armour
{
    /// <summary>
    /// Imports contacts from a vCard file into the contact store and exports them as one, to a
    /// file, an email attachment or a secure message.
    /// </summary>
    public class ContactsIO
    {
        /// <summary>
        /// Each description|pattern pair is one dialog choice; the first pair is the one selected
        /// at first.
        /// </summary>
        private const string FileFilter = "Contacts (*.vcf)|*.vcf|All files (*.*)|*.*";
        /// <summary>
        /// Serves as the suggested save name, the attachment name and the name of the file uploaded
        /// to a chat.
        /// </summary>
        private const string ExportFileName = "contacts.vcf";

        // vCard properties of the Armour identity
        private const string PropertyUser = "X-ARMOUR-USER";
        /// <summary>
        /// Read upper-cases property names before matching them against these constants, so the
        /// constants must stay upper case.
        /// </summary>
        private const string PropertyCommunity = "X-ARMOUR-COMMUNITY";

        /// <summary>
        /// Parent of every dialog and message box; ExportToEmail passes its window handle to the
        /// mail program, or zero when it is null.
        /// </summary>
        private readonly Window owner;

        public ContactsIO(Window owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Asks for a file and imports its contacts. When some already exist, the user chooses how
        /// to treat them; closing that choice cancels the import. True when contacts were
        /// imported.
        /// </summary>
        public bool Import()
        {
            var dlg = new OpenFileDialog
            {
                Title = "Import contacts",
                Filter = FileFilter,
                CheckFileExists = true
            };
            // Cancelling the dialog gives false or null, and both end the import with nothing
            // changed.
            if (dlg.ShowDialog(owner) != true)
            {
                return false;
            }

            List<Contact> contacts;
            try
            {
                // An IOException is reported and the import ends before any contact is touched.
                contacts = Read(File.ReadAllText(dlg.FileName, Encoding.UTF8));
            }
            catch (IOException)
            {
                MessageBox.Show(owner, "Failed to read the contacts file!", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // Only valid Armour identities other than this user's own are imported
            contacts = contacts.Where(c => c.User.IsValid() && !Meta.Core.IsSelf(c.User)).ToList();
            // For example, a file of three cards that all lack the community property reaches this
            // point with zero contacts.
            if (contacts.Count == 0)
            {
                MessageBox.Show(owner, "No contacts found in the file!", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            // This default is only used when none of the imported contacts exists yet, and then
            // every contact takes the Add branch anyway.
            var preference = ContactsImportPreference.UpdateMissingFields;
            if (contacts.Any(c => Meta.Core.Contacts.Exists(c.User)))
            {
                var duplicates = new DuplicateContactsWindow
                {
                    Owner = owner
                };
                // Cancelling here returns before any contact is written, so an import never stops
                // halfway through the list.
                if (duplicates.ShowDialog() != true)
                {
                    return false;
                }
                preference = duplicates.Selection;
            }

            // With any other selection, existing contacts are left untouched while new ones are
            // still added.
            foreach (var imported in contacts)
            {
                var existing = Meta.Core.Contacts.GetContact(imported.User);
                if (existing == null)
                {
                    // A foreach variable cannot be passed by ref, so Add gets a local copy.
                    var contact = imported;
                    Meta.Core.Contacts.Add(ref contact);
                }
                else if (preference == ContactsImportPreference.ReplaceDuplicate)
                {
                    // Passing false overwrites every copied field, even with null. A card without
                    // NICKNAME therefore clears the stored preferred name.
                    CopyFields(imported, existing, false);
                    Meta.Core.Contacts.Update(existing);
                }
                else if (preference == ContactsImportPreference.UpdateMissingFields)
                {
                    CopyFields(imported, existing, true);
                    Meta.Core.Contacts.Update(existing);
                }
            }
            return true;
        }

        /// <summary>
        /// Exports contacts (all when null) to the destination (a file when null). A secure message
        /// goes to the given user and community.
        /// </summary>
        public void Export(IEnumerable<Contact> contacts, ExportDestination? destination, string user, string community)
        {
            // A null list exports every stored contact.
            var data = Write(contacts ?? Meta.Core.Contacts.GetContacts());

            // A null destination means a file.
            switch (destination ?? ExportDestination.File)
            {
                case ExportDestination.File:
                    ExportToFile(data);
                    break;
                case ExportDestination.EmailAttachment:
                    ExportToEmail(data);
                    break;
                case ExportDestination.SecureMessage:
                    // Without both a user and a community, nothing is sent and no message is
                    // shown.
                    if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(community))
                    {
                        Meta.Files.EnqueueUploadFromData(ExportFileName, data, user, community);
                    }
                    break;
            }
        }

        #region Destinations

        private void ExportToFile(string data)
        {
            var dlg = new SaveFileDialog
            {
                Title = "Export contacts",
                Filter = FileFilter,
                FileName = ExportFileName,
                DefaultExt = ".vcf"
            };
            if (dlg.ShowDialog(owner) == true)
            {
                try
                {
                    File.WriteAllText(dlg.FileName, data, Encoding.UTF8);
                }
                catch (IOException)
                {
                    MessageBox.Show(owner, "Failed to export contacts!", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Opens a new message of the default mail program with the contacts attached.
        /// </summary>
        private void ExportToEmail(string data)
        {
            // A fresh subfolder for each export keeps the fixed file name from colliding with an
            // earlier export.
            string path = Path.Combine(Meta.AppFolderTemp, StringHelper.GenerateUUID(), ExportFileName);
            FileHelper.ValidateFolderForFile(path);
            File.WriteAllText(path, data, Encoding.UTF8);

            int result = Mapi.SendMail(owner != null ? new WindowInteropHelper(owner).Handle : IntPtr.Zero, "Contacts", path, ExportFileName);
            // The user cancelling the mail window is not treated as an error.
            if (result != Mapi.SUCCESS_SUCCESS && result != Mapi.MAPI_USER_ABORT)
            {
                MessageBox.Show(owner, "Failed to open the email program!", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // The mail program has taken its copy once the message window closed
            FileHelper.DeleteOrEnqueueForDeletion(Path.GetDirectoryName(path));
        }

        #endregion

        #region vCard

        /// <summary>
        /// Each contact becomes one card with CRLF line endings, and long lines are not folded.
        /// Optional properties are left out when empty; when the identity is empty too, Read will
        /// drop that card.
        /// </summary>
        private static string Write(IEnumerable<Contact> contacts)
        {
            var sb = new StringBuilder();
            foreach (var contact in contacts)
            {
                sb.Append("BEGIN:VCARD\r\n");
                sb.Append("VERSION:3.0\r\n");
                // N has five components: surname, name, an empty slot for additional names, prefix
                // and suffix. For example, Surname "Smith" and Name "Ann" with no honorifics give
                // "N:Smith;Ann;;;".
                sb.Append("N:").Append(string.Join(";", Escape(contact.Surname), Escape(contact.Name), string.Empty, Escape(contact.HonorificPrefix), Escape(contact.HonorificSuffix))).Append("\r\n");
                // FN falls back to the number when there is no display name.
                sb.Append("FN:").Append(Escape(string.IsNullOrWhiteSpace(contact.DisplayName) ? contact.User.URI : contact.DisplayName)).Append("\r\n");
                AppendProperty(sb, "NICKNAME", contact.PreferredName);
                AppendProperty(sb, "ORG", contact.OrganizationName);
                AppendProperty(sb, "ROLE", contact.RoleName);
                AppendProperty(sb, PropertyUser, contact.User.URI);
                AppendProperty(sb, PropertyCommunity, contact.User.Community);
                sb.Append("END:VCARD\r\n");
            }
            return sb.ToString();
        }

        private static void AppendProperty(StringBuilder sb, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                sb.Append(name).Append(':').Append(Escape(value)).Append("\r\n");
            }
        }

        /// <summary>
        /// Reads the unfolded lines one at a time. BEGIN starts a contact and clears the identity,
        /// the properties fill it in, and END keeps the contact only when both identity values were
        /// set. Unknown properties and lines without a colon are skipped.
        /// </summary>
        private static List<Contact> Read(string text)
        {
            var contacts = new List<Contact>();
            Contact contact = null;
            string uri = null;
            string community = null;

            // Folded lines continue with a space or a tab
            var lines = text.Replace("\r\n", "\n").Replace("\n ", string.Empty).Replace("\n\t", string.Empty).Split('\n');
            foreach (var line in lines)
            {
                int colon = line.IndexOf(':');
                if (colon < 0)
                {
                    continue;
                }

                // Parameters such as "N;CHARSET=UTF-8" are ignored
                string name = line.Substring(0, colon).Split(';')[0].Trim().ToUpperInvariant();
                string value = line.Substring(colon + 1);

                switch (name)
                {
                    case "BEGIN":
                        contact = new Contact();
                        uri = null;
                        community = null;
                        break;
                    case "END":
                        if (contact != null && uri != null && community != null)
                        {
                            contact.User = new UserData(uri, community);
                            contacts.Add(contact);
                        }
                        contact = null;
                        break;
                    case "N":
                        if (contact != null)
                        {
                            var parts = SplitComponents(value);
                            // Component 2, the additional names, is skipped, matching the empty
                            // slot that Write puts there.
                            contact.Surname = NullIfEmpty(parts.ElementAtOrDefault(0));
                            contact.Name = NullIfEmpty(parts.ElementAtOrDefault(1));
                            contact.HonorificPrefix = NullIfEmpty(parts.ElementAtOrDefault(3));
                            contact.HonorificSuffix = NullIfEmpty(parts.ElementAtOrDefault(4));
                        }
                        break;
                    case "NICKNAME":
                        if (contact != null) contact.PreferredName = NullIfEmpty(Unescape(value));
                        break;
                    case "ORG":
                        // Only the first ORG component, the organisation name, is kept; any unit
                        // components are dropped.
                        if (contact != null) contact.OrganizationName = NullIfEmpty(SplitComponents(value).FirstOrDefault());
                        break;
                    case "ROLE":
                        if (contact != null) contact.RoleName = NullIfEmpty(Unescape(value));
                        break;
                    case PropertyUser:
                        // The identity values are trimmed, unlike the other fields.
                        uri = NullIfEmpty(Unescape(value).Trim());
                        break;
                    case PropertyCommunity:
                        community = NullIfEmpty(Unescape(value).Trim());
                        break;
                }
            }
            return contacts;
        }

        /// <summary>
        /// Fills the target's fields from the source: all of them, or only the empty ones.
        /// </summary>
        private static void CopyFields(Contact source, Contact target, bool onlyMissing)
        {
            // With onlyMissing, a current "Ann" stays "Ann" against an imported "Anna", while a
            // current null becomes "Anna". The User identity is never copied.
            string Pick(string current, string imported) => (onlyMissing && !string.IsNullOrEmpty(current)) ? current : imported;

            target.Name = Pick(target.Name, source.Name);
            target.Surname = Pick(target.Surname, source.Surname);
            target.PreferredName = Pick(target.PreferredName, source.PreferredName);
            target.HonorificPrefix = Pick(target.HonorificPrefix, source.HonorificPrefix);
            target.HonorificSuffix = Pick(target.HonorificSuffix, source.HonorificSuffix);
            target.OrganizationName = Pick(target.OrganizationName, source.OrganizationName);
            target.RoleName = Pick(target.RoleName, source.RoleName);
        }

        // Splits a structured value at unescaped semicolons and unescapes the parts
        private static List<string> SplitComponents(string value)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                // An escape pair is kept whole so that "\;" is not a split point; Unescape turns
                // it into ";" later. For example, "A\;B;C" gives ["A;B", "C"].
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    current.Append(value[i]).Append(value[i + 1]);
                    i++;
                }
                else if (value[i] == ';')
                {
                    parts.Add(Unescape(current.ToString()));
                    current.Clear();
                }
                else
                {
                    current.Append(value[i]);
                }
            }
            // The last part is always added, so an empty value gives one empty string and "a;"
            // gives ["a", ""].
            parts.Add(Unescape(current.ToString()));
            return parts;
        }

        private static string Escape(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            // Backslashes are doubled first, or the ones added for the other characters would be
            // doubled too. CRLF is replaced before LF so it becomes a single \n.
            return value.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }

        private static string Unescape(string value)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    i++;
                    // Any other escaped character stands for itself, and a lone trailing backslash
                    // is kept as it is.
                    sb.Append(value[i] == 'n' || value[i] == 'N' ? '\n' : value[i]);
                }
                else
                {
                    sb.Append(value[i]);
                }
            }
            return sb.ToString();
        }

        private static string NullIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        #endregion

        #region Simple MAPI

        /// <summary>
        /// Simple MAPI: hands a new message with one attachment to the default mail program.
        /// </summary>
        private static class Mapi
        {
            /// <summary>
            /// Return codes of MAPISendMail that SendMail's callers test for.
            /// </summary>
            public const int SUCCESS_SUCCESS = 0;
            public const int MAPI_USER_ABORT = 1;

            /// <summary>
            /// LOGON_UI lets the mail program ask for a logon. DIALOG shows the message to the user
            /// instead of sending it at once.
            /// </summary>
            private const int MAPI_LOGON_UI = 0x00000001;
            private const int MAPI_DIALOG = 0x00000008;

            /// <summary>
            /// The sequential layout and ANSI strings follow the Simple MAPI C structures. Being a
            /// class, the message is marshalled as a pointer to the structure.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
            private class MapiMessage
            {
                public int Reserved;
                public string Subject;
                public string NoteText;
                public string MessageType;
                public string DateReceived;
                public string ConversationID;
                public int Flags;
                public IntPtr Originator;
                public int RecipCount;
                public IntPtr Recips;
                public int FileCount;
                public IntPtr Files;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
            private class MapiFileDesc
            {
                public int Reserved;
                public int Flags;
                public int Position;
                public string PathName;
                public string FileName;
                public IntPtr FileType;
            }

            [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
            private static extern int MAPISendMail(IntPtr session, IntPtr uiParam, MapiMessage message, int flags, int reserved);

            public static int SendMail(IntPtr parent, string subject, string path, string fileName)
            {
                // Position -1 means the attachment is not placed at any point in the body text.
                var file = new MapiFileDesc
                {
                    Position = -1,
                    PathName = path,
                    FileName = fileName
                };
                // The file description needs unmanaged memory because the message refers to it by
                // pointer.
                IntPtr files = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MapiFileDesc)));
                try
                {
                    Marshal.StructureToPtr(file, files, false);
                    var message = new MapiMessage
                    {
                        Subject = subject,
                        FileCount = 1,
                        Files = files
                    };
                    return MAPISendMail(IntPtr.Zero, parent, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
                }
                finally
                {
                    // DestroyStructure frees the ANSI strings that StructureToPtr allocated, and
                    // then the buffer is released. The finally runs even when the send throws.
                    Marshal.DestroyStructure(files, typeof(MapiFileDesc));
                    Marshal.FreeHGlobal(files);
                }
            }
        }

        #endregion
    }
}
