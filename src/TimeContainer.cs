using UnityEngine;

/// <summary>
/// A data structure designed to store and manipulate time values in hours, minutes, seconds, and milliseconds.
/// Provides functionality to convert time into string format, incorporating optional prefixes and custom delimiters.
/// </summary>
[System.Serializable]
public struct TimeContainer
{
    public int Hours;

    public int Minutes;

    public int Seconds;

    public int Milliseconds;

    public TimeContainer(int _hours, int _minutes, int _seconds, int _milliseconds)
    {
        Hours = _hours;

        Minutes = _minutes;

        Seconds = _seconds;

        Milliseconds = _milliseconds;
    }

    /// <summary>
    /// Builds the text from whichever parts are selected, with no padding; for 1h 5m 7s 30ms and
    /// all flags true the result is "1:5:7:30".
    /// </summary>
    public string GetTimeAsString(bool _hours, bool _minutes, bool _seconds, bool _milliseconds)
    {
        string _timeString = "";

        if (_hours)
        {
            _timeString = (_timeString + Hours.ToString());

            _timeString += ":";
        }

        if (_minutes)
        {
            _timeString = (_timeString + Minutes.ToString());

            _timeString += ":";
        }

        if (_seconds)
        {
            _timeString += Seconds.ToString();

            _timeString += ":";
        }

        if (_milliseconds)
        {
            _timeString += Milliseconds.ToString();
        }

        // Only the separators between selected parts stay
        return _timeString.TrimEnd(':');
    }
    

    /// <summary>
    /// Converts the stored time into a formatted string representation.
    /// The string can include hours, minutes, seconds, and milliseconds,
    /// with optional prefixes and a custom delimiter.
    /// </summary>
    /// <param name="usePrefix">Indicates whether to include prefixes (e.g., 'ms:', 's:', 'm:', 'h:') for each time component.</param>
    /// <param name="delimiterChar">Specifies the character to separate the time components in the output string.</param>
    /// <returns>A string representing the time, formatted based on the provided options.</returns>
    public string GetTimeAsString(bool usePrefix = false, char delimiterChar = '-')
    {
        // Pads every part with zeros to a fixed width, two digits and four for milliseconds, so 1h
        // 5m 7s 30ms gives "01-05-07-0030", or "h:01-m:05-s:07-ms:0030" with prefixes.
        return 
            GetPrefix(3, usePrefix) + BasicFunctions.SetFixedStringLength(Hours.ToString(),   2, c: "0") + delimiterChar.ToString() +
            GetPrefix(2, usePrefix) + BasicFunctions.SetFixedStringLength(Minutes.ToString(), 2, c: "0") + delimiterChar.ToString() + 
            GetPrefix(1, usePrefix) + BasicFunctions.SetFixedStringLength(Seconds.ToString(), 2, c: "0") + delimiterChar.ToString() +
            GetPrefix(0, usePrefix) + BasicFunctions.SetFixedStringLength(Milliseconds.ToString(), 4, c: "0");
    }

    // Suport for GetTimeAsString
    private static readonly string[] TimeStringPrefixes = new[] { "ms:", "s:", "m:", "h:" };
    
    /// <summary>
    /// prefixIndex counts from the smallest unit up: 0 is milliseconds and 3 is hours, matching the
    /// order of TimeStringPrefixes.
    /// </summary>
    private string GetPrefix(byte prefixIndex, bool usePrefix)
    {
        if (!usePrefix)
        {
            return string.Empty;
        }

        // A byte can never be below zero, so only the upper bound can actually reject an index.
        if (prefixIndex < 0 || prefixIndex >= TimeStringPrefixes.Length)
        {
            Debug.LogError("GetPrefix was called with an incorrect prefixIndex: " + prefixIndex);
            return string.Empty;
        }

        return TimeStringPrefixes[prefixIndex];
    }
}
