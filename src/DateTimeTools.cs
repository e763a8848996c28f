/*
 * Formats durations as short countdown text and rounds dates down to a tick resolution. The public
 * countdown methods take seconds or a TimeSpan and hand the span to one of three private
 * formatters. The formatters differ in how many units they show: the two largest, only the
 * largest, or the largest plus the next one only when that one is not zero.
 */
using System;
public static class DateTimeTools
{
   /// <summary>
   /// Subtracts the ticks left over modulo resolution and keeps Kind. With TimeSpan.TicksPerMinute,
   /// 10:42:17 becomes 10:42:00, and a resolution of zero throws DivideByZeroException.
   /// </summary>
   public static DateTime Truncate(this DateTime date, long resolution)
   {
      return new DateTime(date.Ticks - (date.Ticks % resolution), date.Kind);
   }


    //format second in to DHMS
    public static string countDownDHMS(double elapsed_time)
    {
        // Fractions of a second stay in the span, but no formatter prints them.
        TimeSpan t = TimeSpan.FromSeconds(elapsed_time);

        return printCountDown(t);

    }
    public static string countDownHigherDigit(double elapsed_time)
    {
        TimeSpan t = TimeSpan.FromSeconds(elapsed_time);

        return printHigherDigitCountDown(t);

    }

    public static string countDownDHMS(TimeSpan t)
    {

        return printCountDown(t);

    }

    public static string previewCountDown(TimeSpan t)
    {
        
        return printPreviewCountDown(t);

    }

    /// <summary>
    /// Each branch is reached only when all larger units are zero. 90061 seconds (1 day, 1 hour, 1
    /// minute, 1 second) prints as 1d 01h, while 61 seconds prints 1m 01s.
    /// </summary>
    static string printCountDown(TimeSpan t)
    {
        
 
        if(t.Days != 0)
        {
          
            return string.Format("{0:D1}d {1:D2}h", t.Days, t.Hours);
        }
        else if (t.Days == 0 && t.Hours != 0)
        {
           
            return string.Format("{0:D1}h {1:D2}m", t.Hours, t.Minutes);

        }
        else if (t.Hours == 0 && t.Minutes != 0)
        {
          
            return string.Format("{0:D1}m {1:D2}s", t.Minutes, t.Seconds);
        }
        else if (t.Minutes == 0 && t.Seconds != 0)
        {
            return string.Format("{0:D1}s", t.Seconds);
        }
        else
        {
            return "0s";
        }
              
    }
    /// <summary>
    /// Same cascade but printing only the leading unit, so 90061 seconds prints 1d.
    /// </summary>
    static string printHigherDigitCountDown(TimeSpan t)
    {


        if (t.Days != 0)
        {

            return string.Format("{0:D1}d", t.Days);
        }
        else if (t.Days == 0 && t.Hours != 0)
        {

            return string.Format("{0:D1}h", t.Hours);

        }
        else if (t.Hours == 0 && t.Minutes != 0)
        {

            return string.Format("{0:D1}m", t.Minutes);
        }
        else if (t.Minutes == 0 && t.Seconds != 0)
        {
            return string.Format("{0:D1}s", t.Seconds);
        }
        else
        {
            return "0s";
        }

    }

    /// <summary>
    /// A second unit of zero is dropped: 86400 seconds prints 1d rather than 1d 00h, and 3660
    /// seconds prints 1h 01m.
    /// </summary>
    static string printPreviewCountDown(TimeSpan t)
    {
        if (t.Days != 0 && t.Hours != 0)
        {
          
            return string.Format("{0:D1}d {1:D2}h", t.Days, t.Hours);
        }
        else if (t.Days != 0 && t.Hours == 0)
        {
            return string.Format("{0:D1}d", t.Days);
        }
        else if (t.Hours != 0 && t.Minutes != 0)
        {
            return string.Format("{0:D1}h {1:D2}m", t.Hours, t.Minutes);
        }
        else if (t.Hours != 0 && t.Minutes == 0)
        {
            return string.Format("{0:D1}h", t.Hours);
        }
        else if (t.Minutes != 0 && t.Seconds != 0)
        {
            return string.Format("{0:D1}m {1:D2}s", t.Minutes, t.Seconds);
        }
        else if (t.Minutes != 0 && t.Seconds == 0)
        {
            return string.Format("{0:D1}m", t.Minutes);
        }
        else if (t.Seconds != 0)
        {
            return string.Format("{0:D1}s", t.Seconds);
        }
        else
        {
            return "0s";
        }
    }
}
