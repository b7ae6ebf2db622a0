/*
 * Result of WebSocketRequestSerializer for one message. InformationType and IsSpecialActionEvent
 * are set after JSON conversion, and the rest comes from the message.
 */
using System.Collections.Generic;
using Sellevan.Garsalin.ViewModels.Rest;
using Sellevan.Garsalin.ViewModels.Socket.Fast;
using Sellevan.Garsalin.ViewModels.Socket.Slow;

namespace Sellevan.Garsalin.ViewModels.Socket
{
    public class Payload
    {
        public InformationType InformationType { get; set; }
        public Meter Meters { get; set; }
        public Slow.Slow Slows { get; set; }
        public IEnumerable<Value> Values { get; set; }
        public bool IsSpecialActionEvent { get; set; }
    }
}
