/*
 * Builds JSON request strings shaped as {"clientId": ..., "payload": {...}}. Serialize sends reads
 * to ReadAction and everything else to WriteAction; both put the given values in
 * payload.action.values, with action.type set to READ or WRITE. The second Serialize overload
 * builds a SPECIALACTION payload whose inner property name comes from the command. Each request
 * string is logged before it is returned.
 */
using System.Collections.Generic;
using Sellevan.Garsalin.ViewModels.Rest;
using Sellevan.Garsalin.Helpers;
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Core;

namespace Sellevan.Garsalin
{
    public class RestRequestSerializer
    {
        readonly Logger _log;

        public RestRequestSerializer(string clientId, Logger log)
        {
            ClientId = clientId;
            _log = log ?? throw new System.ArgumentNullException(nameof(log));
        }

        public string ClientId { get; }

        /// <summary>
        /// Any ActionType other than Read produces a WRITE request, and single and needsEncoding
        /// are then ignored.
        /// </summary>
        public virtual string Serialize(ActionType actionType, IEnumerable<Value> values, bool? single = null, bool needsEncoding = false)
        {
            if (actionType == ActionType.Read)
            {
                return ReadAction(values, single, needsEncoding);
            }

            return WriteAction(values);
        }


        public virtual string Serialize(object specialAction, SpecialCommands command)
        {
            return SpecialAction(specialAction, command);
        }

        string WriteAction(IEnumerable<Value> values)
        {
            var rootObject = new JObject {["clientId"] = ClientId};

            var payload = new JObject {["type"] = "ACTION"};

            var action = new JObject {["type"] = "WRITE"};

            // Each value is converted with JObject.FromObject, so its property names follow
            // Value's own serialization settings. An empty sequence yields "values": [].
            var arrayObjects = new JArray();
            foreach (var value in values)
            {
                var jsonObject = JObject.FromObject(value);
                arrayObjects.Add(jsonObject);
            }
            
            action["values"] = arrayObjects;

            payload["action"] = action;
            rootObject["payload"] = payload;

            var rawRequest = rootObject.ToString();
            _log.Information("Serialized request: {0}", rawRequest);
            return rawRequest;
        }

        string ReadAction(IEnumerable<Value> values, bool? single = null, bool needsEncoding = false)
        {
            var rootObject = new JObject {["clientId"] = ClientId};

            var payload = new JObject {["type"] = "ACTION"};

            var action = new JObject {["type"] = "READ"};

            var arrayObjects = new JArray();
            foreach (var value in values)
            {
                var jsonObject = JObject.FromObject(value);
                // single is added to each value only when the caller passed true or false; null
                // leaves it out. needsEncoding is added only as true. For example, single=false
                // with needsEncoding=false gives each value an extra "single": false.
                if (single.HasValue)
                    jsonObject["single"] = single.Value;
                if (needsEncoding)
                    jsonObject["needsEncoding"] = true;
                arrayObjects.Add(jsonObject);
            }
            
            action["values"] = arrayObjects;

            payload["action"] = action;
            rootObject["payload"] = payload;

            var rawRequest = rootObject.ToString();
            _log.Information("Serialized request: {0}", rawRequest);
            return rawRequest;
        }

        string SpecialAction(object actionObject, SpecialCommands command)
        {
            var rootObject = new JObject {["clientId"] = ClientId};

            var payload = new JObject {["type"] = "SPECIALACTION"};
            // "type" holds the command's integer value, and the action object sits under the
            // command's request key. A command with value 5 and request key "k" therefore yields
            // {"type": 5, "k": {...}}.
            var key = command.GetRequestKeyField();
            var specialAction = new JObject
            {
                ["type"] = (int) command,
                [key] = JObject.FromObject(actionObject)
            };
            
            payload["specialAction"] = specialAction;
            rootObject["payload"] = payload;

            var rawRequest = rootObject.ToString();
            _log.Information("Serialized request: {0}", rawRequest);
            return rawRequest;
        }
    }
}
