/*
 * Sends a message to the console when the app runs with the NoWindow argument; otherwise it adds
 * the message to the given errors collection for display.
 */
using System;
using System.Collections.ObjectModel;
using BrisaNia_Infrastructure;
using GalbeLia.Constants;

namespace GalbeLia.Helper
{
    public static class MessageHelper
    {
        public static void ShowMessage(string message, ref ObservableCollection<string> errors)
        {
            if (MainArgs.HasKey(MainArgKey.NoWindow))
            {
                Console.WriteLine(message);
                return;
            }

            errors.Add(message);
        }
    }
}
