/*
 * A short example host: it does the host program's part for the two plug-ins and no more.
 *
 *   ExampleHost upload SETTINGS [--dir NAME] FILE...   sends the files with the saved action;
 *                                                      --dir puts the files after it into NAME
 *   ExampleHost settings SETTINGS                      the settings screen (WPF: Windows only)
 *
 * The upload path touches no WPF type, so it runs under Mono.
 */
using System;
using Mivolix.Action;

namespace ExampleHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length >= 3 && args[0] == "upload") {
                return Upload(args);
            }
            if (args.Length == 2 && args[0] == "settings") {
                return SettingsHost.Run(args[1]);
            }
            Console.Error.WriteLine("usage: ExampleHost upload SETTINGS [--dir NAME] FILE...\n       ExampleHost settings SETTINGS");
            return 2;
        }

        private static int Upload(string[] args)
        {
            var factory = new ActionFactory();
            if (!factory.IsSupportedType(ActionFactory.TeamsActionGuid)) {
                return 1;
            }
            IAction action = factory.Create(ActionFactory.TeamsActionGuid, args[1]);
            string relativeDir = null;
            for (int i = 2; i < args.Length; ++i) {
                if (args[i] == "--dir" && i + 1 < args.Length) {
                    relativeDir = args[++i];
                } else {
                    action.AddFile(new ScannedFile(args[i], relativeDir));
                }
            }
            action.ProgressChanged += (sender, e) => Console.WriteLine(e.ProgressPercentage + "%");
            try {
                action.DoAction();
            } catch (ActionException e) {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            return 0;
        }

        /// <summary>A file as the host queues it, with the subfolder it belongs in.</summary>
        private class ScannedFile : IFileInfo
        {
            private readonly string relativeDir;

            public ScannedFile(string fileName, string relativeDir)
            {
                FileName = fileName;
                this.relativeDir = relativeDir;
            }

            public string FileName { get; }

            public object GetProperty(string name)
            {
                return name == "RelativeDir" ? relativeDir : null;
            }
        }
    }
}
