/*
 * Turns one websocket text message into a Payload. The message must hold a JSON array, possibly
 * with extra text before the first '[' or after the last ']'. Deserialize trims both ends, reads
 * the array's first element as the message kind, and converts the second element's payload.
 * status-update uses payload.readings; value-changed uses payload.specialAction, or payload.action
 * when that is absent. Blank input, unknown kinds and any parse error give null, and errors are
 * logged as warnings.
 */
using System;
using Sellevan.Garsalin.ViewModels.Socket;
using Sellevan.Garsalin.ViewModels.Socket.Fast;
using Sellevan.Garsalin.ViewModels.Socket.Slow;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog.Core;
using Slow = Sellevan.Garsalin.ViewModels.Socket.Slow.Slow;

namespace Sellevan.Garsalin
{
    class WebSocketRequestSerializer
    {
        readonly Logger _log;
        
        public WebSocketRequestSerializer(Logger log)
        {
            _log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public Payload Deserialize(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
                return null;

            try
            {
                // The tail is cut before the prefix. For example, 12["value-changed",{...}]
                // followed by a newline becomes ["value-changed",{...}].
                message = PruneJsonArray(message);
                message = CleanMagicNumber(message);

                var infoType = InfoType(message);
                return Parse(message, infoType);
            }
            catch (Exception e)
            {
                _log.Warning(e.Message);
                return null;
            }
        }

        protected virtual string CleanMagicNumber(string message)
        {
            var index = message.IndexOf("[", StringComparison.Ordinal);
            // With no '[' IndexOf returns -1 and Substring throws, which Deserialize catches and
            // turns into null.
            return message.Substring(index);
        }

        protected virtual string PruneJsonArray(string message)
        {
            message = message.Trim();
            // With no ']' the index is -1 and this returns an empty string, which then throws in
            // CleanMagicNumber.
            var index = message.LastIndexOf(']');
            return message.Substring(0, index + 1);
        }

        protected virtual InformationType InfoType(string message)
        {
            var array = JArray.Parse(message);
            var infoToken = array[0];
            // Any text other than the two exact names gives None, and Parse then returns null.
            var value = infoToken.Value<string>();
            return value == "status-update" ? InformationType.StatusUpdate :
                value == "value-changed" ? InformationType.ValueChanged :
                    InformationType.None;
        }

        protected virtual Payload Parse(string message, InformationType infoType)
        {
            if (infoType == InformationType.None)
                return null;

            if (string.IsNullOrEmpty(message))
                return null;
            
            var deserialized = infoType == InformationType.StatusUpdate
                ? ParseStatusUpdate(message)
                : ParseUpdateChanges(message);

            return deserialized;
        }

        Payload ParseStatusUpdate(string message)
        {
            var array = JArray.Parse(message);
            var readingsToken = array[1]["payload"]?["readings"];
            // A message without payload.readings leaves readingsToken null, so ToString throws and
            // Deserialize returns null.
            var readings = JsonConvert.DeserializeObject<Payload>(readingsToken.ToString());
            readings.InformationType = InformationType.StatusUpdate;
            return readings;
        }

        Payload ParseUpdateChanges(string message)
        {
            var array = JArray.Parse(message);
            // A special action wins when both are present, and its presence alone sets
            // IsSpecialActionEvent below.
            var valuesToken = array[1]["payload"]?["specialAction"] ?? array[1]["payload"]?["action"];
            var values = JsonConvert.DeserializeObject<Payload>(valuesToken.ToString());
            if (array[1]["payload"]?["specialAction"] != null)
            {
                values.IsSpecialActionEvent = true;
            }
            values.InformationType = InformationType.ValueChanged;
            return values;
        }
    }
}
