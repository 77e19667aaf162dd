/*
 * Rejects any edit to a text field whose resulting text would not match Pattern. It rebuilds the
 * full text the edit would produce and tests that against the regex.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System.Text.RegularExpressions;

namespace AndroidRemote.Controls.SoftkeyMenu
{
    class TextEntryFilter : Java.Lang.Object, IInputFilter
    {
        public ICharSequence FilterFormatted(ICharSequence source, int start, int end, Android.Text.ISpanned dest,
            int dstart, int dend)
        {
            // Deletions (end equal to start) and a null Pattern pass unchecked. Example: with dest
            // "12", inserting "a" at position 2 tests "12a".
            if ((this.Pattern != null) && (end > start))
            {
                string destination = dest.ToString();

                string result = destination.Substring(0, dstart) + source.SubSequenceFormatted(start, end)
                   + destination.Substring(dend);

                if (!this.Pattern.IsMatch(result))
                {
                    // An empty replacement tells Android to drop the incoming characters, leaving
                    // dest unchanged.
                    return new Java.Lang.String(string.Empty);
                }
            }

            // return null, accepting the original input
            return null;
        }

        public Regex Pattern { get; set; }
    }
}
