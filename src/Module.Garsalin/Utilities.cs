using System;

namespace Module.Garsalin
{
    /// <summary>
    /// Detects if a value has changed from its previous value if a certain threshold is met.
    /// </summary>
    public class ValueChangeDetector
    {
        private double _previousValue;
        private double _debounceThreshold;

        /// <summary>
        /// Detects if a value has changed from its previous value if a certain threshold is met.
        /// </summary>
        /// <param name="initial">The initial value</param>
        /// <param name="threshold">The value threshold</param>
        public ValueChangeDetector(double initial, double threshold)
        {
            _previousValue = initial;
            _debounceThreshold = threshold;
        }

        /// <summary>
        /// Check if value has changed.
        /// </summary>
        /// <param name="newValue">The new value</param>
        /// <returns>Returns true is value change is detected</returns>
        public bool HasValueChanged(double newValue)
        {
            // A difference exactly equal to the threshold is not a change. The stored value moves
            // only on a change, so slow drift adds up: start 0, threshold 1, readings 0.6 then 1.2
            // return false then true.
            if (Math.Abs(newValue - _previousValue) > _debounceThreshold)
            {
                _previousValue = newValue; // update previous value
                return true;
            }
            else
            {
                return false;
            }
        }
    }


    /// <summary>
    /// Static class to build UI names
    /// </summary>
    public static class UiNameBuilder
    {
        /// <summary>
        /// Build the speaker route label.
        /// </summary>
        /// <param name="inputArray">The array of speaker primary routings.</param>
        /// <param name="index">The current channel being iterated.</param>
        /// <returns>The built string</returns>
        public static string BuildSpeakerNameText(string[] inputArray, int index)
        {
            char startLetter = 'A';
            string defaultString = "SPK " + startLetter;

            for (int i = 0; i < inputArray.Length; i++)
            {
                // An entry equal to its own index marks a primary channel, and its letter becomes
                // the label for the channels after it. For example, ["0","0","2","2"] with index 3
                // gives "SPK C".
                if (inputArray[i] == i.ToString())
                {
                    defaultString = "SPK " + ((char)(startLetter + i));
                }

                // An index at or past the array length falls through and returns the last primary
                // label, or "SPK A".
                if (i == index)
                {
                    if (inputArray[i] == index.ToString())
                    {
                        return "SPK " + ((char)(startLetter + index));
                    }
                    else
                    {
                        return defaultString;
                    }
                }
            }

            return defaultString;
        }

        /// <summary>
        /// Build the speaker subroute label for the account level and device base UI.
        /// </summary>
        /// <param name="speakerPrimaryArray">The speaker primary routing analog array to parse</param>
        /// <param name="bridgedArray">The bridge status array to parse</param>
        /// <param name="names">The speaker module names array to compare the primary array to</param>
        /// <param name="output">The current speaker being iterated</param>
        /// <returns>The built string</returns>
        public static string BuildSpeakerSubNameText(string[] speakerPrimaryArray, bool[] bridgedArray, string[] names, ushort output)
        {
            bool isSourceModuleBridged = false;
            string sourceModuleName = string.Empty;

            // names and bridgedArray are read at the same positions, so they must be at least as
            // long as speakerPrimaryArray up to output.
            for (int i = 0; i < speakerPrimaryArray.Length; i++)
            {
                if (speakerPrimaryArray[i] == i.ToString())
                {
                    sourceModuleName = names[i];
                    isSourceModuleBridged = bridgedArray[i];
                }

                if (i == output)
                {
                    // A "-" or empty name adds no suffix, leaving a trailing space after the
                    // 1-based output number.
                    var defaultSpeakerName = names[i] == "-" || string.IsNullOrEmpty(names[i]) ? string.Empty : "- " + names[i];
                    var sourceSpeakerName = sourceModuleName == "-" || string.IsNullOrEmpty(sourceModuleName) ? string.Empty : "- " + sourceModuleName;

                    if (!bridgedArray[i])
                    {
                        return string.Format("OUT {0} {1}", output + 1, defaultSpeakerName);
                    }
                    else
                    {
                        var bridgedText = isSourceModuleBridged ? "- Bridge " + sourceSpeakerName : defaultSpeakerName;

                        if (speakerPrimaryArray[i] == output.ToString())
                        {
                            bridgedText = bridgedArray[i] ? "- Bridge " + defaultSpeakerName : defaultSpeakerName;
                        }
                        return string.Format("OUT {0} {1}", output + 1, bridgedText);
                    }
                }
            }

            // Returns null when output is not below the array length.
            return null;
        }
    }

}
