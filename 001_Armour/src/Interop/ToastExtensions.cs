/*
 * Reads the launch attribute from a toast's first XML node, returning the empty string when the
 * toast, its content, that node or the attribute is missing.
 */
namespace Armour.Interop
{
    public static class ToastExtensions
    {
        public static string ExtractLaunchString(this Windows.UI.Notifications.ToastNotification toast)
        {
            if (toast != null && 
                toast.Content != null && 
                toast.Content.ChildNodes.Count > 0)
            {
                // Only the first child node of the document is inspected for a launch attribute.
                var topElement = toast.Content.ChildNodes[0];
                if (topElement != null && topElement.Attributes.Count > 0)
                {
                    var toastLaunchAttribute = topElement.Attributes.GetNamedItem("launch");
                    if (toastLaunchAttribute != null)
                    {
                        // InnerText returns the unescaped value, so "&amp;" in the template comes
                        // back as "&".
                        return toastLaunchAttribute.InnerText;
                    }
                }
            }
            return string.Empty;
        }
    }
}
