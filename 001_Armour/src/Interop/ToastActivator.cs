/*
 * Exposes a COM class that Windows calls when a toast is activated, and hands each activation to
 * the static Parent. Start registers the class as an out-of-process server and keeps the returned
 * cookie, which Stop needs in order to unregister. All state is static, so it is shared by every
 * instance COM creates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Policy;

namespace Armour.Interop
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(INotificationActivationCallback))]
    [Guid(ID)]
    [ComVisible(true)]
    public class ToastActivator : INotificationActivationCallback
    {
        public static Toaster Parent { get; set; } = null;
        public const string ID = "09D3CC08-7AA6-42F9-8D69-6FC142773066";
        private static int cookie = -1;
        private static RegistrationServices regService = null;
        
        public static void Start()
        {
            regService = new RegistrationServices();
            cookie = regService.RegisterTypeForComClients(typeof(ToastActivator), RegistrationClassContext.LocalServer, RegistrationConnectionType.MultipleUse);
        }
        
        public static void Stop()
        {
            if (cookie != -1 && regService != null)
            {
                regService.UnregisterTypeForComClients(cookie);
            }
        }
        
        public void Activate(string appUserModelId, string invokedArgs, NOTIFICATION_USER_INPUT_DATA[] data, uint dataCount)
        {
            var dictionary = new Dictionary<string, string>();
            
            // A null or empty array, or a zero count, leaves the dictionary empty; Dictionary.Add
            // throws on a repeated key.
            if (data != null && data.Length > 0 && dataCount > 0)
            {
                foreach (var input in data)
                {
                    dictionary.Add(input.Key, input.Value);
                }
            }
            
            // When Parent is null the activation is dropped silently.
            Parent?.RaiseActivation(invokedArgs, dictionary);
        }
    }
}
