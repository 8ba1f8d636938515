using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using RpgMakerSaveEdit.FileSystem;
using Microsoft.Win32;
using System.IO;

namespace RpgMakerSaveEdit
{
    [ExcludeFromCodeCoverage]
    public partial class App : Application
    {
        private void OnStartup(object sender, StartupEventArgs e)
        {
            InitializeComponent();

            // This is registered before the file is opened, so failures while the window is built
            // get logged too.
            AppDomain.CurrentDomain.UnhandledException += LogException;

            string filePath;
            var args = e.Args;
            // A path that does not exist falls back to the dialog.
            if (args.Length > 0 && File.Exists(args[0]))
            {
                filePath = args[0];
            }
            else
            {
                var dialog = new OpenFileDialog()
                {
                    Filter = "RPG Maker Save File|*.rpgsave;*.rvdata;*.rvdata2"
                };
                var result = dialog.ShowDialog();
                // ShowDialog returns bool?, so a null result counts as a cancel.
                if (result != true)
                {
                    Shutdown();
                    // Returning here stops the window from being created after shutdown.
                    return;
                }
                filePath = dialog.FileName;
            }

            var mainWindow = new MainWindow(new FileAdapter(filePath));
            mainWindow.Show();
        }

        private static void LogException(object sender, UnhandledExceptionEventArgs args)
        {
            Log.LogException(args.ExceptionObject);
        }
    }
}
