/*
 * Maps amplifier value type tags between three forms: numeric identifier strings, text tags and
 * CLR types. CastIntTypeIdentifierToString turns "10" to "60" into a tag, and GetUnderlyingType
 * turns a tag into a Type; for example "50" gives "FLOATARRAY", which then gives typeof(float[]).
 */
using System;

namespace Sellevan.Garsalin.Helpers
{
    public static class AmplifierTypeCasts
    {
        public static string String = "STRING";
        
        public static string Float = "FLOAT";
        
        public static string Integer = "INT";

        public static string Boolean = "BOOL";

        public static string FloatArray = "FLOATARRAY";
        
        public static string UnsignedInteger = "UINT";
        
        /// <summary>
        /// Matches the literal tag texts case-sensitively, so "int", unknown tags and null all
        /// reach the discard arm and throw ArgumentOutOfRangeException.
        /// </summary>
        public static Type GetUnderlyingType(string type) => type switch
        {
            "STRING" => typeof(string),
            "FLOAT" => typeof(float),
            "INT" => typeof(int),
            "BOOL" => typeof(bool),
            "FLOATARRAY" => typeof(float[]),
            "UINT" => typeof(uint),
            _ => throw new ArgumentOutOfRangeException()
        };
        
        public static string CastIntTypeIdentifierToString(string typeIntIdentifier) => typeIntIdentifier switch
        {
            "10" => "STRING",
            "20" => "FLOAT",
            "30" => "INT",
            "40" => "BOOL",
            "50" => "FLOATARRAY",
            "60" => "UINT",
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
