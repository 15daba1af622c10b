using System;

namespace Armour
{
    // Start of the desktop client
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Meta.Init(args);

            // Hand the launch over to the running instance, if any
            if (!Meta.AssertSingleInstance())
            {
                Meta.NotifyPreviousInstance();
                return;
            }

            Meta.Start();

            var app = new App();
            app.InitializeComponent();
            app.Run();

            Meta.Stop();
        }
    }
}
