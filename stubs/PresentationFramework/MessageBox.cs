// Stand-in for WPF's message box, which does not run under Mono.
using System;

namespace System.Windows {
    public enum MessageBoxButton { OK }

    public enum MessageBoxImage { Error }

    public static class MessageBox {
        /// <summary>
        /// Writes to standard error and returns nothing; WPF shows a blocking dialog returning
        /// MessageBoxResult.
        /// </summary>
        public static void Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon) {
            Console.Error.WriteLine(caption + ": " + messageBoxText);
        }
    }
}
