/*
 * Attaches a request key and a response key to an enum field. Both stay null when the
 * parameterless constructor is used.
 */
using System;

namespace Sellevan.Garsalin
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumInfoAttribute : Attribute
    {
        public EnumInfoAttribute()
        {
        }

        public EnumInfoAttribute(string requestKey, string responseKey)
        {
            RequestKey = requestKey;
            ResponseKey = responseKey;
        }

        public string RequestKey { get; set; }

        public string ResponseKey { get; set; }
    }
}
