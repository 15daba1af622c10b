namespace Armour
{
    /// <summary>
    /// Fixed display texts shown in place of message content or missing values.
    /// </summary>
    public static class ArmourStrings
    {
        /// <summary>
        /// Text that will appear in chat list if last message is an attachment.
        /// (Remains in "Core-new")
        /// </summary>
        public const string Attachment = "File attachment";

        /// <summary>
        /// Time sensitive message text (to hide contents).
        /// (Remains in "Core-new")
        /// </summary>
        public const string TimeSensitive = "Time sensitive contents hidden. Open to view.";

        /// <summary>
        /// Charred message text.
        /// Used for displaying messages that have been burnt.
        /// </summary>
        public const string CharredMessage = "Burned message.";

        /// <summary>
        /// "New Message" text that notifications show when message previews are off.
        /// </summary>
        public const string NewMessage = "You have a new message";

        /// <summary>
        /// Fallback text where a name or value is not available.
        /// </summary>
        public const string Unknown = "Unknown";
    }
}
