/*
 * These tests pin the JSON that the request serializer builds and the values the response
 * serializer reads back, and they check that ValueChangedEventManager routes a value id to its
 * typed event. Requests are parsed back into a JObject so assertions can walk property paths,
 * while responses are fed in as literal strings. The assembly attribute stops tests from running
 * in parallel, which matters because the manager's events are static and shared by every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Sellevan.Garsalin;
using Sellevan.Garsalin.Helpers;
using Sellevan.Garsalin.ViewModels.Rest;
using Serilog;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garsalin.Tests
{
    public class SerializerTests
    {
        /// <summary>
        /// A Serilog logger with no sinks writes its events nowhere, so the serializers can log
        /// without test output.
        /// </summary>
        static readonly Serilog.Core.Logger Log = new LoggerConfiguration().CreateLogger();
        /// <summary>
        /// The client id given here must come back as clientId in every serialized request.
        /// </summary>
        readonly RestRequestSerializer _request = new RestRequestSerializer("client-x1", Log);
        readonly RestResponseSerializer _response = new RestResponseSerializer(Log);

        [Fact]
        public void Read_request_names_the_ids_and_marks_single_and_needsEncoding_only_when_given()
        {
            var marked = JObject.Parse(_request.Serialize(ActionType.Read,
                new[] { new Value { Id = "/Device/Config/Hardware/Model/Model" } }, single: true, needsEncoding: true));
            Assert.Equal("client-x1", (string)marked["clientId"]);
            Assert.Equal("ACTION", (string)marked["payload"]["type"]);
            Assert.Equal("READ", (string)marked["payload"]["action"]["type"]);
            var value = marked["payload"]["action"]["values"].Single();
            Assert.Equal("/Device/Config/Hardware/Model/Model", (string)value["id"]);
            Assert.True((bool)value["single"]);
            Assert.True((bool)value["needsEncoding"]);

            // Leaving single and needsEncoding at their defaults should drop both keys from the
            // value.
            var plain = JObject.Parse(_request.Serialize(ActionType.Read, new[] { new Value { Id = "/Device/Config/Name" } }));
            var plainValue = (JObject)plain["payload"]["action"]["values"].Single();
            // The JObject indexer returns C# null only for an absent key, since a JSON null would
            // be a JValue, so these asserts prove the keys are omitted.
            Assert.Null(plainValue["single"]);
            Assert.Null(plainValue["needsEncoding"]);
            Assert.Null(plainValue["data"]);
        }

        [Fact]
        public void Write_request_carries_each_value_with_its_data()
        {
            var json = JObject.Parse(_request.Serialize(ActionType.Write, new[]
            {
                new Value { Id = "/Device/Config/Name", Data = new Data { Type = AmplifierTypeCasts.String, StringValue = "Amp" } },
                new Value { Id = "/Device/Audio/Presets/Live/InputMatrix/InGain-2/Value", Data = new Data { Type = AmplifierTypeCasts.Float, FloatValue = 0.5f } }
            }, single: true, needsEncoding: true));
            Assert.Equal("WRITE", (string)json["payload"]["action"]["type"]);
            var values = json["payload"]["action"]["values"].ToArray();
            Assert.Equal(2, values.Length);
            // The Data type constant is written as its upper-case name, here STRING.
            Assert.Equal("STRING", (string)values[0]["data"]["type"]);
            Assert.Equal("Amp", (string)values[0]["data"]["stringValue"]);
            Assert.Equal(0.5f, (float)values[1]["data"]["floatValue"]);
            // Only the field that matches the data type is written, so a float value has no
            // intValue key.
            Assert.Null(values[1]["data"]["intValue"]);
            // single: true was passed, yet a write value carries no single flag.
            Assert.Null(values[0]["single"]);
        }

        [Theory]
        [InlineData(SpecialCommands.PresetManagement, 50, "presetManagement")]
        [InlineData(SpecialCommands.DeviceManagement, 90, "deviceManagement")]
        public void Special_action_request_is_keyed_by_the_command(SpecialCommands command, int type, string key)
        {
            // Each row pairs a command with its numeric specialAction type and the key that wraps
            // the request, for example PresetManagement with 50 and presetManagement.
            var json = JObject.Parse(_request.Serialize(new BlinkRequest { Type = "BLINK" }, command));
            Assert.Equal("SPECIALACTION", (string)json["payload"]["type"]);
            Assert.Equal(type, (int)json["payload"]["specialAction"]["type"]);
            Assert.Equal("BLINK", (string)json["payload"]["specialAction"][key]["type"]);
        }

        [Fact]
        public void Response_values_get_their_type_name_and_missing_or_broken_answers_are_told_apart()
        {
            // Data types arrive as numeric strings and are turned into names, so 20 becomes FLOAT
            // and 60 becomes UINT; result 10 maps to Result.Success.
            var values = _response.Deserialize(
                "{\"payload\":{\"action\":{\"values\":[{\"id\":\"a\",\"data\":{\"type\":\"20\",\"floatValue\":1.5},\"result\":10}," +
                "{\"id\":\"b\",\"data\":{\"type\":\"60\",\"uintValue\":7}}]}}}").ToList();
            Assert.Equal("FLOAT", values[0].Data.Type);
            Assert.Equal(1.5f, values[0].Data.FloatValue);
            Assert.Equal(Result.Success, values[0].Result);
            Assert.Equal("UINT", values[1].Data.Type);

            // A payload with no action gives null, but a body that is not JSON throws, so callers
            // can tell a missing answer from a broken one.
            Assert.Null(_response.Deserialize("{\"payload\":{}}"));
            Assert.Throws<InvalidOperationException>(() => _response.Deserialize("Unauthorized"));
        }

        [Fact]
        public void Special_action_answer_is_read_under_the_key_asked()
        {
            const string content = "{\"payload\":{\"specialAction\":{\"deviceManagementResponse\":{\"result\":true}}}}";
            Assert.True(_response.Deserialize<BlinkResponse>(content, SpecialCommands.DeviceManagement).Result);
            // The same content read under another key finds nothing and yields null rather than
            // throwing.
            Assert.Null(_response.Deserialize<BlinkResponse>(content, "presetManagement"));
            Assert.Throws<InvalidOperationException>(() => _response.Deserialize<BlinkResponse>("<html>", "x"));
        }
    }

    public class ValueChangedEventManagerTests
    {
        [Fact]
        public void Raises_the_event_that_matches_the_id_with_its_indexes()
        {
            // seen records each handler call in order, so the final assert checks both which
            // events fired and their sequence.
            var seen = new List<string>();
            Action name = () => seen.Add("name");
            Action<ushort> gain = i => seen.Add("gain " + i);
            Action<ushort, ushort> matrix = (o, i) => seen.Add($"matrix {o} {i}");
            Action<Data> snapshot = d => seen.Add("snapshot " + d.IntValue);
            ValueChangedEventManager.GetDeviceNameAsync += name;
            ValueChangedEventManager.GetInGainAsync += gain;
            ValueChangedEventManager.GetChannelMuteAsync += matrix;
            ValueChangedEventManager.GetPresetsSnapshotIdCurrent += snapshot;
            // The finally block unsubscribes even if an invoke throws, so these handlers cannot
            // fire in later tests.
            try
            {
                ValueChangedEventManager.InvokeAssociatedEvent(new Value { Id = "/Device/Config/Name" });
                // Indexes come from the id itself: InGain-6 gives gain 6, and Channel-3 with
                // Mute-5 gives 3 and 5.
                ValueChangedEventManager.InvokeAssociatedEvent(new Value { Id = "/Device/Audio/Presets/Live/InputMatrix/InGain-6/Value" });
                ValueChangedEventManager.InvokeAssociatedEvent(new Value { Id = "/Device/Audio/Presets/Live/InputMatrix/Channels/Channel-3/Mute-5/Value" });
                ValueChangedEventManager.InvokeAssociatedEvent(new Value
                {
                    Id = "/Device/Audio/Presets/Live/ReadOnly/SnapshotSlotId/Current",
                    Data = new Data { Type = "INT", IntValue = 4 }
                });
                // An unknown id and a null value must raise nothing, which the four-entry
                // expectation below confirms.
                ValueChangedEventManager.InvokeAssociatedEvent(new Value { Id = "/Device/Unknown" });
                ValueChangedEventManager.InvokeAssociatedEvent(null);
            }
            finally
            {
                ValueChangedEventManager.GetDeviceNameAsync -= name;
                ValueChangedEventManager.GetInGainAsync -= gain;
                ValueChangedEventManager.GetChannelMuteAsync -= matrix;
                ValueChangedEventManager.GetPresetsSnapshotIdCurrent -= snapshot;
            }
            Assert.Equal(new[] { "name", "gain 6", "matrix 3 5", "snapshot 4" }, seen);
        }
    }
}
