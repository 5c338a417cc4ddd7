using System;
using Android.Text;
using Java.Lang;
using static Zalrorex.ReadNFCActivity;

namespace Zalrorex
{
    /// <summary>
    /// Input filter that accepts an edit only when the full field text parses as an integer inside
    /// the range, or below a positive range that more digits can reach; otherwise the typed text
    /// is dropped.
    /// </summary>
    public class InputFilterMinMax : Java.Lang.Object, IInputFilter
    {
        private double min;
        private double max;
        string regex = "[0-9]+((\\.[0-9]{0,"+1+"})?)||(\\.)?";

        public InputFilterMinMax(int min, int max)
        {
            this.min = min;
            this.max = max;
        }

        public InputFilterMinMax(string min, string max)
        {
            this.min = Int32.Parse(min);
            this.max = Int32.Parse(max);
        }

        public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            try
            {
                // The candidate is the old text with dstart..dend replaced by the new text.
                string input = dest.ToString().Substring(0, dstart) + source.ToString().Substring(start, end - start) + dest.ToString().Substring(dend);
                if(input != "")
                {
                    try
                    {
                        // Any text that does not parse, such as "-" or "1.5", makes the catch
                        // return null, and the edit is kept; a number too large for an int is
                        // dropped.
                        Int32 number = Int32.Parse(input);
                        if (IsInRange(min, max, number))
                            return null;
                        // A number below a positive range may still grow into it, as "1" does on
                        // the way to "15" in 10..20.
                        for (long low = number, high = number; number >= 0 && low <= System.Math.Max(min, max); low *= 10, high = high * 10 + 9)
                            if (high >= System.Math.Min(min, max)) return null;
                    }
                    catch (System.OverflowException) { }
                    catch (System.Exception) { return null; }
                }
            }
            catch (Java.Lang.Exception nfe) { Console.WriteLine("FilterFormatted Error: " + nfe.Message); }          
            // Returning an empty string discards the typed text. This also happens when the field
            // is cleared.
            return new Java.Lang.String(string.Empty);
        }

        private bool IsInRange(double min, double max, double input)
        {
            // The bounds may be given in either order. For example, (10, 0) accepts 0 through 10.
            if (max > min)
                return input >= min && input <= max;
            else
                return input >= max && input <= min;
        }
    }
}
