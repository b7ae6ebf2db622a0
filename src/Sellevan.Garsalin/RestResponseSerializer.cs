/*
 * Reads JSON responses laid out like the requests. Deserialize takes payload.action.values as a
 * list of Value and rewrites each Data.Type through
 * AmplifierTypeCasts.CastIntTypeIdentifierToString. The generic overloads take
 * payload.specialAction.<key> and convert it to T; the key comes from either a command's response
 * key or the caller. A missing path yields null. Any other failure is logged and rethrown as
 * InvalidOperationException, with the raw response in the message.
 */
using System;
using System.Collections.Generic;
using Sellevan.Garsalin.ViewModels.Rest;
using Sellevan.Garsalin.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Core;

namespace Sellevan.Garsalin
{
    public class RestResponseSerializer
    {
        readonly Logger _log;

        public RestResponseSerializer(Logger log)
        {
            _log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public virtual IEnumerable<Value> Deserialize(string responseContent)
        {
            try
            {
                var rootObject = JObject.Parse(responseContent);
                // The null-conditional chain gives null when any level is missing. ToString on
                // that null then throws NullReferenceException, which is how a missing path
                // becomes a null result below.
                var valuesToken = rootObject["payload"]?["action"]?["values"];

                var values = JsonConvert.DeserializeObject<IList<Value>>(valuesToken.ToString());
                foreach (var value in values)
                {
                    // Data.Type is overwritten in place. A value whose Data is null throws
                    // NullReferenceException, and then the whole call returns null.
                    value.Data.Type = AmplifierTypeCasts.CastIntTypeIdentifierToString(value.Data.Type);
                }

                return values;
            }
            catch (NullReferenceException e)
            {
                _log.Error(e, "NullReferenceException on RestResponseSerializer.Deserialize()");
                return null;
            }
            catch (Exception e)
            {
                _log.Error(e, "Exception on RestResponseSerializer.Deserialize()");
                // The message carries the full response text; the original exception reaches only
                // the log.
                throw new InvalidOperationException(
                    $"Having problem on deserializing the response: {responseContent}.");
            }
        }

        public virtual T Deserialize<T>(string responseContent, SpecialCommands command) where T : class
        {
            return Deserialize<T>(responseContent, command.GetResponseKeyField());
        }

        public virtual T Deserialize<T>(string responseContent, string customCommand) where T : class
        {
            try
            {
                var rootObject = JObject.Parse(responseContent);
                // customCommand names the property under specialAction. If that property is
                // absent, the NullReferenceException path returns null.
                var specialActionToken = rootObject["payload"]?["specialAction"]?[customCommand];
                var values = JsonConvert.DeserializeObject<T>(specialActionToken.ToString());
                return values;
            }
            catch (NullReferenceException e)
            {
                _log.Error(e, "NullReferenceException on RestResponseSerializer.Deserialize()");
                return default(T);
            }
            catch (Exception e)
            {
                _log.Error(e, "Exception on RestResponseSerializer.Deserialize()");
                throw new InvalidOperationException(
                    $"Having problem on deserializing the response: {responseContent}.");
            }
        }
    }
}
