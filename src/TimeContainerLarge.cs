using UnityEngine;

/// <summary>
/// Represents a structure to encapsulate and manipulate time values, including years, months, days, hours, minutes, seconds, and milliseconds.
/// </summary>
[System.Serializable]
public struct TimeContainerLarge
{
    public int Years;
    
    public int Months;
    
    public int Days;
    
    public int Hours;
    
    public int Minutes;
    
    public int Seconds;
    
    public int Milliseconds;

    public TimeContainerLarge(int _years, int _months, int _days, int _hours, int _minutes, int _seconds, int _milliseconds)
    {
        Years = _years;
        Months = _months;
        Days = _days;
        Hours = _hours;
        Minutes = _minutes;
        Seconds = _seconds;
        Milliseconds = _milliseconds;
    }
    
    /// <summary>
    /// Converts the stored time into a formatted string representation.
    /// The string can include years, months, days, hours, minutes, seconds,
    /// and milliseconds, with optional prefixes and a custom delimiter.
    /// </summary>
    /// <param name="usePrefix">Indicates whether to include prefixes (e.g., 'ms:', 's:', 'm:', 'h:', 'D:', 'M:', 'Y:') for each time component.</param>
    /// <param name="delimiterChar">Specifies the character to separate the time components in the output string.</param>
    /// <returns>A string representing the time, formatted based on the optional prefixes and provided delimiter.</returns>
    public string GetTimeAsString(bool usePrefix = false, char delimiterChar = '-')
    {
        // Years are padded to four digits and milliseconds to four, and the rest to two, so 2024y
        // 3M 9D with a zero time gives "2024-03-09-00-00-00-0000".
        return 
            GetPrefix(6, usePrefix) + BasicFunctions.SetFixedStringLength(Years.ToString(),   4, c: "0") + delimiterChar.ToString() +
            GetPrefix(5, usePrefix) + BasicFunctions.SetFixedStringLength(Months.ToString(),  2, c: "0") + delimiterChar.ToString() + 
            GetPrefix(4, usePrefix) + BasicFunctions.SetFixedStringLength(Days.ToString(),    2, c: "0") + delimiterChar.ToString() +
            GetPrefix(3, usePrefix) + BasicFunctions.SetFixedStringLength(Hours.ToString(),   2, c: "0") + delimiterChar.ToString() +
            GetPrefix(2, usePrefix) + BasicFunctions.SetFixedStringLength(Minutes.ToString(), 2, c: "0") + delimiterChar.ToString() + 
            GetPrefix(1, usePrefix) + BasicFunctions.SetFixedStringLength(Seconds.ToString(), 2, c: "0") + delimiterChar.ToString() +
            GetPrefix(0, usePrefix) + BasicFunctions.SetFixedStringLength(Milliseconds.ToString(), 4, c: "0");
    }

    // Suport for GetTimeAsString
    private static readonly string[] TimeStringPrefixes = new[] { "ms:", "s:", "m:", "h:", "D:", "M:", "Y:" };

    /// <summary>
    /// prefixIndex runs from 0 for milliseconds up to 6 for years, in the same order as
    /// TimeStringPrefixes.
    /// </summary>
    private string GetPrefix(byte prefixIndex, bool usePrefix)
    {
        if (!usePrefix)
        {
            return string.Empty;
        }

        // A byte is never negative, so the upper bound is the only check that can fail here.
        if (prefixIndex < 0 || prefixIndex >= TimeStringPrefixes.Length)
        {
            Debug.LogError("GetPrefix was called with an incorrect prefixIndex: " + prefixIndex);
            return string.Empty;
        }

        return TimeStringPrefixes[prefixIndex];
    }
}
