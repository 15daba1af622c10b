/*
 * Handles "armour" scheme URIs of version 1 and routes them by host. "provision" hands the server,
 * activation ID and optional credentials to the connection manager. "encrypted" asks for a
 * password, decrypts an embedded URI and feeds it back into Execute. Any other host dials, opens a
 * chat or calls a user in a community. Each step is logged with secrets masked, and rejected input
 * is dropped silently except for a failed decryption, which shows an error box.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Armour
{
    public static class DeepLinkHelper
    {
        /// <summary>
        /// host owns the password dialog and the error box; when it is null, the application's main
        /// window is used instead.
        /// </summary>
        public static void Execute(Uri input, Window host = null)
        {
            // Logs only the URI up to its path, or the text before the first '?' for relative
            // input, so query values such as PINs or ciphertext never reach the log.
            Meta.Log($">> Deep link >> {(input != null && input.IsAbsoluteUri ? input.GetLeftPart(UriPartial.Path) : input?.OriginalString?.Split('?')[0])} <<");

            // The scheme check ignores case; null input or any other scheme does nothing.
            if (input != null && string.Equals(input.Scheme, "armour", StringComparison.InvariantCultureIgnoreCase))
            {
                // Version marker: the path must be "1", with or without a leading slash, or the
                // link is ignored.
                if (input.AbsolutePath == "/1" || input.AbsolutePath == "1")
                {
                    Meta.Log($">> Deep link >> versioning verified <<");

                    var query = StringHelper.ParseQueryString(input.Query);

                    if (input.Host == "provision")
                    {
                        Meta.Log($">> Deep link >> unencrypted <<");

                        string bss_server, activation_id;

                        // Both bss_server and activation_id are required; if either is missing,
                        // nothing is sent.
                        if (query.TryGetValue("bss_server", out bss_server) && query.TryGetValue("activation_id", out activation_id))
                        {
                            string service_auth = null;
                            string pin = null;

                            // service_auth and pin are optional and stay null when absent.
                            query.TryGetValue("service_auth", out service_auth);
                            query.TryGetValue("pin", out pin);

                            // Credentials appear in the log only as "***" or empty, which shows
                            // whether they were supplied.
                            Meta.Log($">> Deep link >> passing on extracted data >> {bss_server} - {activation_id} - {(string.IsNullOrEmpty(service_auth) ? "" : "***")} - {(string.IsNullOrEmpty(pin) ? "" : "***")} <<");

                            Meta.Connect.ProvideProvisioningData(new ConnectionManager.ProvisioningData
                            {
                                BSSServer = bss_server,
                                ActivationID = activation_id,
                                ServiceAuth = service_auth,
                                PIN = pin
                            });
                        }
                    }
                    else if (input.Host == "encrypted")
                    {
                        Meta.Log($">> Deep link >> encrypted <<");

                        string cipher, iv, ciphertext;

                        // cipher, iv and ciphertext are required; salt is optional.
                        if (query.TryGetValue("cipher", out cipher) && query.TryGetValue("iv", out iv) && query.TryGetValue("ciphertext", out ciphertext))
                        {
                            Meta.Log($">> Deep link >> extracting encryption data <<");

                            string salt = null;
                            string iterationsRaw = null;
                            // Key-derivation iteration count used when the link carries no
                            // iterations parameter.
                            int iterations = 500_000;

                            query.TryGetValue("salt", out salt);

                            if (query.TryGetValue("iterations", out iterationsRaw))
                            {
                                // Unparsable text makes TryParse set iterations to 0, which the
                                // range check below rejects; for example, iterations=abc ends
                                // handling silently.
                                int.TryParse(iterationsRaw, out iterations);
                            }

                            // Only the exact, case-sensitive name "aes-256-gcm" is accepted, with
                            // iterations from 1 to 2,000,000; for example, iterations=3000000 is
                            // dropped before any dialog opens.
                            if (!string.IsNullOrEmpty(cipher) && cipher == "aes-256-gcm" &&
                                !string.IsNullOrEmpty(iv) && !string.IsNullOrEmpty(ciphertext) &&
                                iterations > 0 && iterations <= 2_000_000)
                            {
                                Meta.Log($">> Deep link >> asking for password <<");

                                var dialog = new PasswordQueryWindow
                                {
                                    Title = "Encrypted Link",
                                    Prompt = "Please enter the password for the encrypted link:",
                                    ValidationEnabled = true,
                                    Owner = host ?? App.Self.MainWindow,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                    ShowInTaskbar = false
                                };

                                // A cancelled or closed dialog yields false and ends handling
                                // without a message.
                                if (dialog.ShowDialog().GetValueOrDefault())
                                {
                                    Meta.Log($">> Deep link >> trying provided password <<");

                                    // The password, salt, iv and iteration count go to the
                                    // mediator, whose string result must hold the inner URI.
                                    var decryptedString = Meta.Core.Mediator.DecryptAESGCMfromBASE64(ciphertext, dialog.Password, null, salt, iv, iterations);

                                    Meta.Log($">> Deep link >> decryption result >> {(string.IsNullOrWhiteSpace(decryptedString) ? "empty" : "obtained")} <<");

                                    // The plaintext is trimmed and must parse as an absolute URI;
                                    // empty output or anything else shows the error box.
                                    if (!string.IsNullOrWhiteSpace(decryptedString) && Uri.TryCreate(decryptedString.Trim(), UriKind.Absolute, out var uri))
                                    {
                                        Meta.Log($">> Deep link >> recursively calling itself with decrypted URI <<");

                                        // The inner URI passes through every check again and may
                                        // itself be encrypted; host is not passed on, so any
                                        // dialog it opens is owned by the main window.
                                        Execute(uri);
                                    }
                                    else
                                    {
                                        MessageBox.Show(host ?? App.Self.MainWindow, "Failed to process the link!", Meta.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Meta.Log($">> Deep link >> user automation <<");

                        string user, community;

                        // Exactly two parameters, user and community, are required, so any extra
                        // parameter makes the link do nothing; an unknown host also falls through
                        // the switch with no effect.
                        if (query.Count == 2 &&
                            query.TryGetValue("user", out user) &&
                            query.TryGetValue("community", out community))
                        {
                            switch (input.Host)
                            {
                                case "dial":

                                    Meta.Windows.LaunchDialer(user, community);

                                    break;

                                case "chat":
                                case "message":

                                    Meta.Windows.OpenChat(user, community);

                                    break;

                                case "call":

                                    // With SIP connected the call starts at once; otherwise it is
                                    // queued through Meta.Calls.
                                    if (Meta.Connect.IsSIPConnected)
                                    {
                                        CallHelper.Call(user, community);
                                    }
                                    else
                                    {
                                        Meta.Calls.QueueCall(user, community);
                                    }

                                    break;

                                case "videocall":

                                    // Follows the same connect-or-queue rule as "call", passing
                                    // true as the extra argument in both branches.
                                    if (Meta.Connect.IsSIPConnected)
                                    {
                                        CallHelper.Call(user, community, true);
                                    }
                                    else
                                    {
                                        Meta.Calls.QueueCall(user, community, true);
                                    }

                                    break;
                            }
                        }
                    }
                }
            }
        }
    }
}
