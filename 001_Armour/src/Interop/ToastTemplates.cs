/*
 * Builds the XML payloads for Windows toast notifications using the ToastGeneric layout. Every
 * public method escapes its text arguments with EscapeXml and interpolates them into a fixed
 * template. Each launch attribute and each action's arguments value is an ampersand-joined list of
 * key=value pairs starting with type, written as &amp; because it sits inside XML. That string is
 * what comes back when the toast body or a button is clicked. Optional avatars go through
 * GenerateUserPreview, which emits an image element only when a path is given.
 */
using System;
using System.Security;

namespace Armour.Interop
{
    public static class ToastTemplates
    {
        /// <summary>
        /// A toast that responds only to a click on its body: two text lines, an optional avatar,
        /// and launch arguments type=text plus the escaped data.
        /// </summary>
        public static string Text(string title, string message, string data, string avatar)
        {
            // Escaping before interpolation keeps user text from breaking the markup; a title of
            // A<B becomes A&lt;B and still displays as A<B.
            title = EscapeXml(title);
            message = EscapeXml(message);
            data = EscapeXml(data);
            // The "&amp;" between fields is the XML-escaped form of "&".
            var res = $@"
<toast launch=""type=text&amp;data={data}"">
  <visual>
    <binding template=""ToastGeneric"">
      <text>{title}</text>
      <text>{message}</text>
      {GenerateUserPreview(avatar)}
    </binding>
  </visual>
</toast>
";
            return res;
        }

        /// <summary>
        /// Adds a text box with id replyInput and a Reply button whose hint-inputId ties it to that
        /// box; the typed text comes back in the user input data under the replyInput key.
        /// </summary>
        public static string TextWithReply(string title, string message, string data, string avatar)
        {
            title = EscapeXml(title);
            message = EscapeXml(message);
            data = EscapeXml(data);
            var res = $@"
<toast launch=""type=textWithReply&amp;data={data}"">
  <visual>
    <binding template=""ToastGeneric"">
      <text>{title}</text>
      <text>{message}</text>
      {GenerateUserPreview(avatar)}
    </binding>
  </visual>
  <actions>
    <input id=""replyInput"" type=""text"" placeHolderContent=""Type a reply""/>
    <action content=""Reply"" arguments=""type=textWithReply&amp;data={data}"" activationType=""foreground"" hint-inputId=""replyInput""/>
  </actions>
</toast>
";
            return res;
        }

        /// <summary>
        /// Same layout as Text; only the type value in launch differs.
        /// </summary>
        public static string Group(string title, string message, string data, string avatar)
        {
            title = EscapeXml(title);
            message = EscapeXml(message);
            data = EscapeXml(data);
            var res = $@"
<toast launch=""type=group&amp;data={data}"">
  <visual>
    <binding template=""ToastGeneric"">
      <text>{title}</text>
      <text>{message}</text>
      {GenerateUserPreview(avatar)}
    </binding>
  </visual>
</toast>
";
            return res;
        }

        /// <summary>
        /// Same layout as TextWithReply, with type=groupWithReply in both launch and the Reply
        /// button's arguments.
        /// </summary>
        public static string GroupWithReply(string title, string message, string data, string avatar)
        {
            title = EscapeXml(title);
            message = EscapeXml(message);
            data = EscapeXml(data);
            var res = $@"
<toast launch=""type=groupWithReply&amp;data={data}"">
  <visual>
    <binding template=""ToastGeneric"">
      <text>{title}</text>
      <text>{message}</text>
      {GenerateUserPreview(avatar)}
    </binding>
  </visual>
  <actions>
    <input id=""replyInput"" type=""text"" placeHolderContent=""Type a reply""/>
    <action content=""Reply"" arguments=""type=groupWithReply&amp;data={data}"" activationType=""foreground"" hint-inputId=""replyInput""/>
  </actions>
</toast>
";
            return res;
        }

        /// <summary>
        /// Takes no avatar. The buttons put action before data, while the call templates put data
        /// before action, so arguments must be read by key rather than by position.
        /// </summary>
        public static string GroupInvite(string title, string message, string data)
        {
            title = EscapeXml(title);
            message = EscapeXml(message);
            data = EscapeXml(data);
            var res = $@"
<toast launch=""type=groupInvite&amp;data={data}"">
  <visual>
    <binding template=""ToastGeneric"">
      <text>{title}</text>
      <text>{message}</text>
    </binding>
  </visual>
  <actions>
    <action content=""Accept"" arguments=""type=groupInvite&amp;action=accept&amp;data={data}"" activationType=""foreground"" />
    <action content=""Decline"" arguments=""type=groupInvite&amp;action=decline&amp;data={data}"" activationType=""foreground"" />
    <action content=""Decide Later"" arguments=""type=groupInvite&amp;action=postpone&amp;data={data}"" activationType=""foreground"" />
  </actions>
</toast>
";
            return res;
        }
        
        
        
        
        /// <summary>
        /// The incomingCall scenario asks Windows to present the toast as a call. userPreview is
        /// placed straight into a circular image rather than through GenerateUserPreview, so the
        /// image element is emitted even when the value is empty.
        /// </summary>
        public static string AudioCall(string title,string message,string data,string resourceURI,string userPreview)
        {
            title = EscapeXml(title);
            message = EscapeXml(message);
            data = EscapeXml(data);
            // resourceURI is a prefix joined directly to file names, so it needs its own trailing
            // separator; a prefix of icons/ gives icons/reject.png.
            resourceURI = EscapeXml(resourceURI);
            userPreview = EscapeXml(userPreview);
            var res = $@"
<toast launch=""type=audioCall&amp;data={data}"" scenario=""incomingCall"">
  <visual>
    <binding template=""ToastGeneric"">
      <text>{title}</text>
      <text>{message}</text>
      <image hint-crop=""circle"" src=""{userPreview}""/>
    </binding>
  </visual>
  <actions>
    <action content=""Reject"" arguments=""type=audioCall&amp;data={data}&amp;action=reject"" activationType=""foreground"" imageUri=""{resourceURI}reject.png""/>
    <action content=""Answer"" arguments=""type=audioCall&amp;data={data}&amp;action=answer"" activationType=""foreground"" imageUri=""{resourceURI}answer.png""/>
  </actions>
</toast>
";
            return res;
        }
        
        
        
        
        /// <summary>
        /// Adds an Audio Only button between Reject and Answer; it reuses answer.png as its icon.
        /// </summary>
        public static string VideoCall(string title,string message,string data,string resourceURI,string userPreview)
        {
            title = EscapeXml(title);
            message = EscapeXml(message);
            data = EscapeXml(data);
            resourceURI = EscapeXml(resourceURI);
            userPreview = EscapeXml(userPreview);
            var res = $@"
<toast launch=""type=videoCall&amp;data={data}"" scenario=""incomingCall"">
  <visual>
    <binding template=""ToastGeneric"">
      <text>{title}</text>
      <text>{message}</text>
      <image hint-crop=""circle"" src=""{userPreview}""/>
    </binding>
  </visual>
  <actions>
    <action content=""Reject"" arguments=""type=videoCall&amp;data={data}&amp;action=reject"" activationType=""foreground"" imageUri=""{resourceURI}reject.png""/>
    <action content=""Audio Only"" arguments=""type=videoCall&amp;data={data}&amp;action=audioOnly"" activationType=""foreground"" imageUri=""{resourceURI}answer.png""/>
    <action content=""Answer"" arguments=""type=videoCall&amp;data={data}&amp;action=answer"" activationType=""foreground"" imageUri=""{resourceURI}answer.png""/>
  </actions>
</toast>
";
            return res;
        }

        /// <summary>
        /// Carries no data; version appears as attribution text under the body, and the buttons
        /// send action=update or action=postpone.
        /// </summary>
        public static string Update(string title, string message, string version)
        {
            title = EscapeXml(title);
            message = EscapeXml(message);
            version = EscapeXml(version);
            var res = $@"
<toast launch=""type=update"">
  <visual>
    <binding template=""ToastGeneric"">
      <text>{title}</text>
      <text>{message}</text>
      <text placement=""attribution"">{version}</text>
    </binding>
  </visual>
  <actions>
    <action content=""Update"" arguments=""type=update&amp;action=update"" activationType=""foreground"" />
    <action content=""Postpone"" arguments=""type=update&amp;action=postpone"" activationType=""foreground"" />
  </actions>
</toast>
";
            return res;
        }
        
        /// <summary>
        /// Plain toast with no data and no buttons; launch is just type=message.
        /// </summary>
        public static string Message(string title, string message)
        {
            title = EscapeXml(title);
            message = EscapeXml(message);
            var res = $@"
<toast launch=""type=message"">
  <visual>
    <binding template=""ToastGeneric"">
      <text>{title}</text>
      <text>{message}</text>
    </binding>
  </visual>
</toast>
";
            return res;
        }
        
        /// <summary>
        /// Launch uses type=summary. The doubled braces escape interpolation, so the second text
        /// element holds the literal {txmsg} rather than a C# value.
        /// </summary>
        public static string DynamicMessage(string title)
        {
            title = EscapeXml(title);
            var res = $@"
<toast launch=""type=summary"">
  <visual>
    <binding template=""ToastGeneric"">
      <text>{title}</text>
      <text>{{txmsg}}</text>
    </binding>
  </visual>
</toast>
";
            return res;
        }

        /// <summary>
        /// A click on the body arrives as "connfail" with no action, and a click on Reconnect with
        /// the "reconnect" action.
        /// </summary>
        public static string ConnectionFailure(string title, string message)
        {
            title = EscapeXml(title);
            message = EscapeXml(message);
            var res = $@"
<toast launch=""type=connfail"">
  <visual>
    <binding template=""ToastGeneric"">
      <text>{title}</text>
      <text>{message}</text>
    </binding>
  </visual>
  <actions>
    <action content=""Reconnect"" arguments=""type=connfail&amp;action=reconnect"" activationType=""foreground"" />
  </actions>
</toast>
";
            return res;
        }
        
        
        
        
        /// <summary>
        /// allowReply chooses between four buttons (view, callback, voicemail, textback) and only
        /// the first two; title, text, avatar and launch are the same in both branches.
        /// </summary>
        public static string MissedCall(string title, string message,string data,string resourceURI,string avatar,bool allowReply)
        {
            title = EscapeXml(title);
            message = EscapeXml(message);
            data = EscapeXml(data);
            // avatar is not escaped here because GenerateUserPreview escapes it, so it is escaped
            // exactly once.
            resourceURI = EscapeXml(resourceURI);
            if (allowReply)
            {
                // The two branch templates are full copies, so a change to a shared part such as
                // the launch attribute must be made in both.
                var res = $@"
<toast launch=""type=missedCall&amp;data={data}"">
  <visual>
    <binding template=""ToastGeneric"">
      <text>{title}</text>
      <text>{message}</text>
      {GenerateUserPreview(avatar)}
    </binding>
  </visual>
  <actions>
    <action content=""View"" arguments=""type=missedCall&amp;data={data}&amp;action=view"" activationType=""foreground"" imageUri=""{resourceURI}view.png""/>
    <action content=""Call back"" arguments=""type=missedCall&amp;data={data}&amp;action=callback"" activationType=""foreground"" imageUri=""{resourceURI}answer.png""/>
    <action content=""Voicemail"" arguments=""type=missedCall&amp;data={data}&amp;action=voicemail"" activationType=""foreground"" imageUri=""{resourceURI}voicemail.png""/>
    <action content=""Text back"" arguments=""type=missedCall&amp;data={data}&amp;action=textback"" activationType=""foreground"" imageUri=""{resourceURI}text.png""/>
  </actions>
</toast>
";
                return res;                
            }
            else
            {
                var res = $@"
<toast launch=""type=missedCall&amp;data={data}"">
  <visual>
    <binding template=""ToastGeneric"">
      <text>{title}</text>
      <text>{message}</text>
      {GenerateUserPreview(avatar)}
    </binding>
  </visual>
  <actions>
    <action content=""View"" arguments=""type=missedCall&amp;data={data}&amp;action=view"" activationType=""foreground"" imageUri=""{resourceURI}view.png""/>
    <action content=""Call back"" arguments=""type=missedCall&amp;data={data}&amp;action=callback"" activationType=""foreground"" imageUri=""{resourceURI}answer.png""/>
  </actions>
</toast>
";
                return res;
            }
        }
        
        
        /// <summary>
        /// A null or empty avatar gives an empty string, leaving only blank space in the binding;
        /// otherwise it produces a circular appLogoOverride image with an escaped src.
        /// </summary>
        private static string GenerateUserPreview(string avatar)
        {
            return !string.IsNullOrEmpty(avatar) ? $@"<image placement=""appLogoOverride"" hint-crop=""circle"" src=""{EscapeXml(avatar)}"" />" : string.Empty;
        }

        /// <summary>
        /// Null stays null and then interpolates as empty text. SecurityElement.Escape replaces
        /// &lt;, &gt;, &amp;, " and ' with entities, which matters because values also land in
        /// double-quoted attributes; O'Neil becomes O&amp;apos;Neil.
        /// </summary>
        private static string EscapeXml(string value)
        {
            return value == null ? null : SecurityElement.Escape(value);
        }
    }
}
